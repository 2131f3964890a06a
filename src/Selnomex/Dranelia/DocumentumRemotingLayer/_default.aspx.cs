/*
 * Code-behind for a status page that, for requests from the local machine, fills labels with
 * LoginHelper's docbase names, DocumentumThunk's cached login count and the assembly version. Any
 * other caller gets a 403 plain-text reply.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Reflection;

namespace Selnomex.Dranelia.DocumentumRemotingLayer
{
    public partial class _default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.IsLocal)
            {
                lbl_Localdocbases.Text = String.Join(",", LoginHelper.GetDocbaseNames());
                lbl_LoginCacheCount.Text = DocumentumThunk.GetCachedLoginCount().ToString();

                lblVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            }
            else
            {
                // Response.End stops the page here, so nothing else is rendered for remote
                // callers.
                Response.StatusCode = 403;
                Response.ContentType = "text/plain";
                Response.Write("This page is only available on the computer the remoting layer is installed on ");
                Response.End();
            }
        }
    }
}
