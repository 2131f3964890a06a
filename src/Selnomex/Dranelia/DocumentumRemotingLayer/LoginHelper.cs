using Documentum.Interop.DFC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
namespace Selnomex.Dranelia.DocumentumRemotingLayer
{
    /// <summary>
    /// Handles login / authentication
    /// </summary>
    public static class LoginHelper
    {
        static readonly log4net.ILog log =
         log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Verifies a set of credentials
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="docbaseName"></param>
        /// <returns></returns>
        public static DmContext Authenticate(string username, string password,
            string docbaseName, string domain)
        {
            IDfLoginInfo loginInfo = null;
            IDfSession dfSess = null;
            DmContext ucontext = null;
            try
            {
                // DmContext is created first so the finally block can release the fetched session
                // through it.
                ucontext = new DmContext();
                IDfSessionManager sessMgr = ucontext.SessMgr;

                loginInfo = DmContext.ClientX.getLoginInfo();
                loginInfo.setUser(username);
                loginInfo.setPassword(password);
                loginInfo.setDomain(domain);
                // An identity already registered for this docbase is cleared first, because a
                // session manager keeps one identity per repository.
                if (sessMgr.hasIdentity(docbaseName))
                {
                    sessMgr.clearIdentity(docbaseName);
                }

                sessMgr.setIdentity(docbaseName, loginInfo);
                // authenticate checks the credentials against the repository and throws when they
                // are rejected, which lands in the catch and yields null.
                sessMgr.authenticate(docbaseName);

                ucontext.DocbaseName = docbaseName;
                ucontext.UserOSname = username;

                //Use newly cached session to determine actual user's name
                dfSess = ucontext.SessMgr.getSession(docbaseName);
                //Username property will be set on authentication
                //if Login ticket was used Username will be the name of the owner of the ticket
                ucontext.Username = dfSess.getUserByOSName(username, domain).getUserName();
                // At this point User is authenticated to the docbase. Don't release SessMgr,
                // because when the session manger is released it will invalidate the user's session.                
                return ucontext;
            }
            catch (Exception e)
            {                
                StringBuilder buf = new StringBuilder(32);
                buf.Append("Failed to login the user: ")
                        .Append(e.Message);
                log.Info(buf.ToString(), e);
                return null;
            }
            finally
            {
                // Only the session borrowed to look up the user name is released; the session
                // manager stays alive so the cached login survives.
                if (dfSess != null)
                {
                    log.Debug("Session released (auth)" + dfSess.getSessionId());
                    ucontext.Release(dfSess);
                }                

                if (loginInfo != null)
                {
                    // The login info is a COM object created here, so its reference is released
                    // even on failure.
                    Marshal.ReleaseComObject(loginInfo);
                }                
            }
        }
        /// <summary>
        /// Get a list of docbases from that
        /// docbase that the Content Server is executing
        /// </summary>
        /// <returns>String[]</returns>
        public static string[] GetDocbaseNames()
        {
            IDfDocbaseMap docbaseMap = null;
            try
            {
                //Not a session manager call, but a documentum rule that a client
                //must use its own database call
                IDfClient dfClient = DmContext.LocalClient;

                docbaseMap = dfClient.getDocbaseMap();
                int docbaseCount = docbaseMap.getDocbaseCount();
                var docbases = new List<string>();
                for (int i = 0; i < docbaseCount; i++)
                {
                    docbases.Add(docbaseMap.getDocbaseName(i));
                }
                docbases.Sort();
                log.Info("Loaded the following docbases: " + string.Join(",", docbases.ToArray()));
                return docbases.ToArray();
            }
            catch (Exception e)
            {
                log.Error("Error obtaining docbase list", e);
                return new string[] { };
            }
            finally
            {
                if (docbaseMap != null)
                {
                    // Only the docbase map is released; the shared local client is left alone.
                    Marshal.ReleaseComObject(docbaseMap);
                }
                //Do not release session manager, this will release all connections
            }
        }

        /// <summary>
        /// Logs in as the superuser, asks for a login ticket for the named user, then builds a new
        /// session manager using that ticket as the user's password.
        /// </summary>
        public static IDfSessionManager createTicketForUser(
            string superUser, string superUserPassword, string repoName,
            string username)
        {
            IDfSessionManager superSessMgr = createSessionManager();
            IDfSession superSes = null;
            try
            {
                addIdentity(superSessMgr, superUser, superUserPassword, repoName);
                superSes = superSessMgr.getSession(repoName);

                string ticket = superSes.getLoginTicketForUser(username);
                Console.WriteLine("User ticket obtained for user " + username);

                IDfSessionManager userSessionMgr = createSessionManager();
                addIdentity(userSessionMgr, username, ticket, repoName);
                IDfSession donotuse = null;
                try
                {
                    // One session is opened only to prove the ticket works; it is released in
                    // finally while the manager is returned.
                    donotuse = userSessionMgr.getSession(repoName);
                    return userSessionMgr;
                }
                catch (Exception e)
                {
                    log.Error("Unable to get session from login ticket for user " + username, e);
                    // A null return means either ticket generation or the ticket login failed;
                    // callers cannot tell which.
                    return null;
                }
                finally
                {
                    if (userSessionMgr != null && donotuse != null)
                    {
                        userSessionMgr.release(donotuse);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Unable to generate login ticket for user " + username, e);
                return null;
            }
            finally
            {
                if (superSessMgr != null && superSes != null)
                {
                    // The superuser session goes back to its session manager, which is then
                    // released: only the user's session manager is returned.
                    superSessMgr.release(superSes);
                }
                if (superSessMgr != null)
                {
                    Marshal.ReleaseComObject(superSessMgr);
                }
            }
        }

        private static IDfSessionManager createSessionManager()
        {
            IDfClientX clientx = new DfClientX();
            IDfClient dfClient = clientx.getLocalClient();
            return dfClient.newSessionManager();
        }
        private static void addIdentity(IDfSessionManager sm, string username, string password, string repoName)
        {
            // Each call creates its own DfClientX rather than using the shared DmContext.ClientX.
            IDfClientX clientx = new DfClientX();
            IDfLoginInfo li = clientx.getLoginInfo();
            li.setUser(username);
            li.setPassword(password);
            // Clearing before setting keeps one identity per repository and replaces any earlier
            // credentials.
            if (sm.hasIdentity(repoName))
            {
                sm.clearIdentity(repoName);
            }
            sm.setIdentity(repoName, li);
        }
    }
}
