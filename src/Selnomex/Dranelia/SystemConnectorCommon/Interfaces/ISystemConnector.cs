/*
 * Declares a connector's DTO, logout for a login context, and an int password status for a
 * subject.
 */
using Selnomex.Dranelia.BSInterface;
using Selnomex.Dranelia.BSInterface.DTOs;

namespace Selnomex.Dranelia.SystemConnectorCommon.Interfaces
{
    public interface ISystemConnector
    {
        SystemConnectorDTO DTO { get; }

        void Logout(LoginContext loginContext);

        int CheckPasswordStatus(string subjectRef);
    }
}
