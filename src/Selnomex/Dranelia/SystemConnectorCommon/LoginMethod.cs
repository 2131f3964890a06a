/*
 * Declares an enum with no named members, so even its default value, 0, has no name.
 */
namespace Selnomex.Dranelia.SystemConnectorCommon
{
    public enum LoginMethod
    {
    }
}
