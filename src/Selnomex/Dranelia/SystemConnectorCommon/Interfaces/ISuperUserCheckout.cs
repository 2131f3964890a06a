using Selnomex.Dranelia.BSInterface;

namespace Selnomex.Dranelia.SystemConnectorCommon.Interfaces
{
    public interface ISuperUserCheckout
    {
        /// <summary>
        ///     superuser login not allowed to check out job contacts(tasks)
        /// </summary>
        bool UsesSuperUserForCheckout(LoginContext loginContext, string extsource);
    }
}
