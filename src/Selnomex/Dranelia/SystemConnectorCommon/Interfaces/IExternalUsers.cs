/*
 * Declares user lookups against a named external source: a search by email, user name and full
 * name, or a fetch by reference.
 */
using Selnomex.Dranelia.BSInterface;
using Selnomex.Dranelia.BSInterface.DTOs;

namespace Selnomex.Dranelia.SystemConnectorCommon.Interfaces
{
    public interface IExternalUsers
    {
        ExternalUserDTO[] FindExternalUsers(LoginContext loginContext, string extSource, string emailAddress, string userName, string fullName, bool showInactiveUsers);

        ExternalUserDTO GetExternalUser(LoginContext loginContext, string extSource, string extRef);
    }
}
