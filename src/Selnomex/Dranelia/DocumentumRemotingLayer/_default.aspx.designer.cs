namespace Selnomex.Dranelia.DocumentumRemotingLayer
{
    public partial class _default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label lblVersion;

        protected global::System.Web.UI.WebControls.Label lbl_Localdocbases;

        protected global::System.Web.UI.WebControls.Label lbl_LoginCacheCount;
    }
}
