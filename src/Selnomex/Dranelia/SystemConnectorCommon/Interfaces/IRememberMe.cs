/*
 * Declares token handling: GetLoginToken issues a token for a subject with an expiry interval,
 * Login turns a token into an external session and user name, and two methods check reset tokens.
 */
using System;
using Selnomex.Dranelia.BSInterface;
using Selnomex.Dranelia.BSInterface.DTOs;

namespace Selnomex.Dranelia.SystemConnectorCommon.Interfaces
{
    public interface IRememberMe
    {
        string GetLoginToken(
            SubjectDTO subjectDto,
            SubjectExtSourceDTO subjectExtSourceDto,
            TimeSpan expiryInterval);

        bool Login(
            string token,
            out AbstractExternalSessionData externalSession,
            out string userName);

        bool VerifyPasswordResetToken(string tokenStr);

        string GetUsernameFromToken(string tokenStr);
    }
}
