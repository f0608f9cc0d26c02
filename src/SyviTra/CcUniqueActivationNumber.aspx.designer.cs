namespace SyviTra.Pages
{
    public partial class CcUniqueActivationNumber
    {
        protected global::System.Web.UI.WebControls.Label lblErrorMessage;

        protected global::System.Web.UI.WebControls.HyperLink hlLicenseKey;

        protected global::System.Web.UI.WebControls.Button btnClose;

        protected global::System.Web.UI.WebControls.Button btnGenerateUan;

        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral elProductName;

        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral elVersion;

        protected global::System.Web.UI.WebControls.TextBox txtUan;
    }
}
