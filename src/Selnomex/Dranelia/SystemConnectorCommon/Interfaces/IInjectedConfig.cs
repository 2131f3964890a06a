/*
 * Declares receiving configuration text through Init and exposing a config file name.
 */
namespace Selnomex.Dranelia.SystemConnectorCommon.Interfaces
{
    public interface IInjectedConfig
    {
        void Init(string configurationData);

        string ConfigFileName { get; }
    }
}
