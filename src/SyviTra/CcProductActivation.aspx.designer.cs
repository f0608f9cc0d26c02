namespace SyviTra.Pages
{
    public partial class CcProductActivation
    {
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral2;

        protected global::System.Web.UI.WebControls.Label lblPageDescription;

        protected global::System.Web.UI.WebControls.Label lblErrorMessage;

        protected global::System.Web.UI.WebControls.Button btnClose;

        protected global::System.Web.UI.WebControls.Button btnActivate;

        protected global::System.Web.UI.WebControls.Label lblOnlineStatus;

        protected global::System.Web.UI.WebControls.Label lblStatusDescription;

        protected global::System.Web.UI.WebControls.HyperLink hlOfflineActivation;

        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral elProductName;

        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral elVersion;

        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral elStatus;
    }
}
