using Selnomex.Dranelia.BSInterface;

namespace Selnomex.Dranelia.SystemConnectorCommon.Interfaces
{
    /// <summary>
    /// Optional connector contract that keeps an outside session alive apart from the web session
    /// lifetime.
    /// </summary>
    public interface IKeepAliveExternalSession
    {
        /// <summary>
        ///     Give the external session a lifecycle independendt of web session time
        ///     Purpose: A request that is forwarded to an external system + bonus DRANELIA service operation can take longer service time than the Webserver session timeout.
        ///     In this case valid sessions seems be to hijacked.
        ///     allow dranelia to update an external session
        /// </summary>
        void SessionKeepAlive(LoginContext loginContext);
    }
}
