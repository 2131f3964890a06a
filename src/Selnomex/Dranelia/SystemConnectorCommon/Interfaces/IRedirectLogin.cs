/*
 * Declares, per login method and HTTP context, an SSO login URL and a post-login redirect URL.
 */
using System;
using System.Web;

namespace Selnomex.Dranelia.SystemConnectorCommon.Interfaces
{
    public interface IRedirectLogin
    {
        Uri GetSsoLoginUrl(HttpContextBase context, LoginMethod loginMethod);

        string GetPostLoginRedirectUrl(HttpContextBase context, LoginMethod loginMethod);
    }
}
