/*
 * Supports offline activation of one license chosen by the query-string id: it shows the product
 * name and version, links to ccUploadLicenseKey.aspx for uploading an activation key, and on
 * request fills txtUan with the number from License.GenerateUan. Page_Load calls
 * ShowLicenseInformation on every request to set _license, and btnGenerateUan_Click, which runs
 * later in the same request, depends on that field. Closing returns to the product details page
 * or, without a valid id, to the license manager.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint.Security;

using SyviTra.Common;

namespace SyviTra.Pages
{
    public partial class CcUniqueActivationNumber : System.Web.UI.Page
    {
        #region Private Data Members

        /// <summary>
        /// Set in ShowLicenseInformation on each request; null when GetLicense finds nothing for
        /// the id.
        /// </summary>
        private License _license;

        #endregion Private Data Members

        #region Private Properties

        /// <summary>
        /// Same parsing as on the activation page: -1 when the id is missing, empty or not an
        /// Int32.
        /// </summary>
        private int SelectedLicenseId
        {
            get
            {
                if (this.Page.Request.QueryString[Constants.QSKeyLicenseId] != null &&
                    !string.IsNullOrEmpty(this.Page.Request.QueryString[Constants.QSKeyLicenseId]))
                {
                    int parsedValue;
                    if (int.TryParse(this.Page.Request.QueryString[Constants.QSKeyLicenseId], out parsedValue))
                    {
                        return parsedValue;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }
        }

        #endregion Private Properties

        #region Protected Methods

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                ShowLicenseInformation();
            }
            catch (Exception ex)
            {
                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(ex, this.GetType());
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();

                // Exceptions from loading are traced and replaced by a generic message.
                this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownErrorWithDescr",
                        System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        protected void btnClose_Click(object sender, EventArgs e)
        {
            // Ids above -1 go back to that license's details; -1 goes to the license manager.
            if (this.SelectedLicenseId > -1)
            {
                // Redirect to the last known location
                Response.Redirect("ccProductDetails.aspx?" + Constants.QSKeyLicenseId + "=" + this.SelectedLicenseId.ToString());
            }
            else
            {
                // Redirect to the last known location
                Response.Redirect("ccProductLicenseManager.aspx");
            }
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected void btnGenerateUan_Click(object sender, EventArgs e)
        {
            try
            {
                // Reloads only when Page_Load found a license, so generation uses a fresh object;
                // if the first lookup failed, _license stays null and nothing is generated.
                if (this._license != null)
                {
                    this._license = LicenseCollection.GetLicense(this.SelectedLicenseId);
                }
                if (this._license != null)
                {
                    // If GenerateUan throws, this handler writes nothing to txtUan and a generic
                    // error is shown instead.
                    this.txtUan.Text = this._license.GenerateUan();
                }
            }
            catch (Exception ex)
            {
                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(ex, this.GetType());
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();

                this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownErrorWithDescr",
                    System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Looks up the id as parsed, -1 included; only a null result counts as not found, which
        /// also disables generation.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        private void ShowLicenseInformation()
        {
            // Get license key from collection using key ID
            this._license = LicenseCollection.GetLicense(this.SelectedLicenseId);

            if (this._license != null)
            {
                this.elProductName.Text = this._license.ProductName;
                // As on the activation page, a product version printing as "0.0" is replaced by
                // the key version.
                if (this._license.ProductVersion.ToString() == new Version().ToString())
                {
                    this.elVersion.Text = this._license.KeyVersion.ToString();
                }
                else
                {
                    this.elVersion.Text = this._license.ProductVersion.ToString();
                }
                // The upload link carries the integer value of LicenseKeyType.Activation as the
                // key type, plus the same license id.
                this.hlLicenseKey.NavigateUrl = "ccUploadLicenseKey.aspx?" + Constants.QSKeyKeyType + "=" + (int)LicenseKeyType.Activation + "&" +
                    Constants.QSKeyLicenseId + "=" + this.SelectedLicenseId.ToString();
            }
            else
            {
                this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_LidNotFound", System.Globalization.CultureInfo.CurrentCulture);
                this.lblErrorMessage.Visible = true;
                this.btnGenerateUan.Enabled = false;
                this.elProductName.Text = "";
                this.elVersion.Text = "";
            }
        }
        #endregion Private methods
    }
}
