/*
 * Declares password login for an external-source subject; it returns a bool and hands back the
 * external session through an out parameter.
 */
using Selnomex.Dranelia.BSInterface;
using Selnomex.Dranelia.BSInterface.DTOs;

namespace Selnomex.Dranelia.SystemConnectorCommon.Interfaces
{
    public interface IPasswordLogin
    {
        bool Login(
            SubjectExtSourceDTO subjectExtSourceDto,
            string password,
            string userArg1,
            string userArg2,
            out AbstractExternalSessionData externalSession);
    }
}
