using System;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;

namespace Selnomex.Dranelia.DocumentumRemotingLayer
{
    public class Global : System.Web.HttpApplication
    {
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Reflection reaches the non-public FileChangesMonitor of HttpRuntime and stops its
        /// subdirectory monitoring, so file changes under the site's subfolders do not recycle the
        /// application domain.
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            // Get System.Web.FileChangesMonitor
            PropertyInfo propInfo = typeof(HttpRuntime).GetProperty("FileChangesMonitor",
                BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            // The property, field and method names are internal to System.Web. Mono's System.Web
            // has no FileChangesMonitor, and nothing to stop then.
            if (propInfo != null)
            {
                object obj = propInfo.GetValue(null, null);

                // Get DirectoriesMonitor
                FieldInfo fieldInfo = obj.GetType().GetField("_dirMonSubdirs",
                    BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.NonPublic);
                object dirObj = fieldInfo.GetValue(obj);

                // Call StopMonitoring
                MethodInfo methodInfo = dirObj.GetType().GetMethod("StopMonitoring",
                     BindingFlags.NonPublic | BindingFlags.Instance);
                // StopMonitoring takes no arguments, so an empty argument array is passed.
                methodInfo.Invoke(dirObj, new object[] { } );
            }
            log.Info("Application_Start");
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            // Code that runs when a new session is started
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // Code that runs at the beginning of every request
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            // Code that runs when an authentication request is received
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            // Code that runs when an unhandled error occurs
        }

        protected void Session_End(object sender, EventArgs e)
        {
            // Code that runs when a session ends. 
            // Note: The Session_End event is raised only when the sessionstate mode
            // is set to InProc in the Web.config file. If session mode is set to StateServer 
            // or SQLServer, the event is not raised.
        }

        protected void Application_End(object sender, EventArgs e)
        {
            //  Code that runs on application shutdown
            log.Info("Application_End");
        }
    }
}
