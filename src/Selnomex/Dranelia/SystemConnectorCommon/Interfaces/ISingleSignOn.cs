/*
 * Declares authentication that builds user login details from an HTTP context and login method.
 */
using System.Web;
using Selnomex.Dranelia.SystemConnectorCommon.DTOs;

namespace Selnomex.Dranelia.SystemConnectorCommon.Interfaces
{
    public interface ISingleSignOn
    {
        UserLoginDetails Authenticate(
            HttpContextBase context,
            LoginMethod loginMethod);
    }
}
