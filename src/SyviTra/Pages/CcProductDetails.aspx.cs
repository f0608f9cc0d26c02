/*
 * Shows one license, chosen by the license id in the query string. Page_Load parses the id and
 * looks the license up. If the id is missing, is not a number or finds no license, the page shows
 * a not-found message and stops. Otherwise it fills the read-only fields and points the three
 * links at the activation and upload pages, each carrying the same id.
 */
using System;
using System.Web;
using Microsoft.SharePoint.WebControls;
using SyviTra.Common;

namespace SyviTra.Pages
{
    /// <summary>
    /// Shows a license, with links to activate it online or offline and to upload its activation key.
    /// </summary>
    public class CcProductDetails : System.Web.UI.Page
    {
        #region Controls
        protected System.Web.UI.WebControls.Label lblErrorMessage;
        protected EncodedLiteral elProductName;
        protected EncodedLiteral elVersion;
        protected EncodedLiteral elEdition;
        protected EncodedLiteral elStatus;
        protected EncodedLiteral elExpiration;
        protected System.Web.UI.WebControls.HyperLink hlActivate;
        protected System.Web.UI.WebControls.HyperLink hlOfflineActivation;
        protected System.Web.UI.WebControls.HyperLink hlUploadKey;
        #endregion Controls

        #region ControlEvents
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            int licenseId;
            // A failed parse skips the lookup, so a bad id and an unknown id end in the same
            // message.
            License license = int.TryParse(this.Page.Request.QueryString[Constants.QSKeyLicenseId], out licenseId) ? LicenseCollection.GetLicense(licenseId) : null;
            if (license == null)
            {
                lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_LidNotFound", System.Globalization.CultureInfo.CurrentCulture);
                return;
            }

            this.elProductName.Text = license.ProductName;
            this.elVersion.Text = license.KeyVersion.ToString();
            this.elEdition.Text = license.Edition.ToString();
            this.elStatus.Text = license.Status.ToString();
            this.elExpiration.Text = license.Expiration.ToString();
            string query = Constants.QSKeyLicenseId + "=" + licenseId;
            this.hlActivate.NavigateUrl = "ccProductActivation.aspx?" + query;
            this.hlOfflineActivation.NavigateUrl = "ccUniqueActivationNumber.aspx?" + query;
            // The upload page also gets the Activation key type, written as its integer value, so
            // it expects an activation key for this license.
            this.hlUploadKey.NavigateUrl = "ccUploadLicenseKey.aspx?" + Constants.QSKeyKeyType + "=" + (int)LicenseKeyType.Activation + "&" + query;
        }
        #endregion ControlEvents
    }
}
