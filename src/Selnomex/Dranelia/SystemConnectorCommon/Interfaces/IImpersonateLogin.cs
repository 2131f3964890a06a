/*
 * Declares starting an external-source session as a named user, given two extra arguments and an
 * existing external session.
 */
using Selnomex.Dranelia.BSInterface;

namespace Selnomex.Dranelia.SystemConnectorCommon.Interfaces
{
    public interface IImpersonateLogin
    {
        AbstractExternalSessionData ImpersonateUser(
            string extSource,
            string userName,
            string userArg1,
            string userArg2,
            AbstractExternalSessionData incomingExternalSession);
    }
}
