/*
 * Declares sysadmin login and logout for an external source, with logout given an external session
 * object.
 */
using Selnomex.Dranelia.BSInterface;

namespace Selnomex.Dranelia.SystemConnectorCommon.Interfaces
{
    public interface ISysadminSessionControl
    {
        AbstractExternalSessionData LoginSysadmin(string extSource);

        void LogoutSysadmin(string extSource, AbstractExternalSessionData externalSession);
    }
}
