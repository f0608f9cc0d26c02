/*
 * Shows the product name, version and activation state of one license picked by an id in the query
 * string, and offers online activation. Every request, postbacks included, runs Page_Load, which
 * calls ShowLicenseInformation to load the license into _license through
 * LicenseCollection.GetLicense and set the labels, the activate button and the offline activation
 * link. btnActivate_Click runs later in the same request and acts on that loaded license. For a
 * license still awaiting activation, CheckInternetAvailability probes the licensing service to
 * choose between enabling online activation and linking to ccUniqueActivationNumber.aspx. Failures
 * are traced through TraceProvider and shown in lblErrorMessage.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using SyviTra.Common;
using Microsoft.SharePoint.Security;

namespace SyviTra.Pages
{
    public partial class CcProductActivation : System.Web.UI.Page
    {
        #region Private Data Members

        /// <summary>
        /// License loaded by ShowLicenseInformation on each request; the page object is rebuilt per
        /// request, so this is not kept across postbacks. It stays null when the id is -1 or lower
        /// or GetLicense returns null.
        /// </summary>
        private License _license;

        #endregion Private Data Members

        #region Private Properties

        /// <summary>
        /// Parsed from the query string on every read. Returns -1 when the key is missing, empty or
        /// not a valid Int32: "abc" and "99999999999", which overflows, both give -1, while "-5"
        /// parses and comes back as -5.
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
                // ASP.NET raises Load before postback click events, so btnActivate_Click sees
                // whatever _license this call set.
                ShowLicenseInformation();
                // Set after loading but applied at render time, so messages written by
                // ShowLicenseInformation also appear red; a successful activation later switches
                // the color to green.
                this.lblErrorMessage.ForeColor = System.Drawing.Color.Red;
            }
            catch (Exception ex)
            {
                // Each trace in this page is wrapped in register, write and unregister calls.
                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(ex, this.GetType());
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();

                this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownErrorWithDescr",
                    System.Globalization.CultureInfo.CurrentCulture);
                // After a load failure the activate button is disabled; the close button still
                // works.
                this.btnActivate.Enabled = false;
            }
        }

        /// <summary>
        /// Returns to the details page with the id as parsed, so a missing or invalid id is passed
        /// on as -1.
        /// </summary>
        protected void btnClose_Click(object sender, EventArgs e)
        {
            // Redirect to the last known location
            Response.Redirect("ccProductDetails.aspx?" + Constants.QSKeyLicenseId + "=" + this.SelectedLicenseId.ToString());
        }

        /// <summary>
        /// Works on the license loaded by Page_Load in this request and checks its status again
        /// instead of relying on how the button was rendered before the postback.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected void btnActivate_Click(object sender, EventArgs e)
        {
            try
            {
                if (this._license != null)
                {
                    // Only a license that is not yet activated, or whose earlier online attempt
                    // failed, is sent to Activate; any other status only produces a message.
                    if (this._license.Status == LicenseStatus.NotActivated || this._license.Status == LicenseStatus.OnlineActivationFailed)
                    {
                        // A false result means activation was refused; exceptions thrown by
                        // Activate are handled by the catch blocks below.
                        if (this._license.Activate())
                        {
                            this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_ActivationSuccessfull",
                                System.Globalization.CultureInfo.CurrentCulture);
                            // Green replaces the red that Page_Load set earlier in this request.
                            this.lblErrorMessage.ForeColor = System.Drawing.Color.Green;
                            this.lblErrorMessage.Visible = true;
                            this.lblOnlineStatus.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_Acivated",
                                System.Globalization.CultureInfo.CurrentCulture);
                            // Matches the display ShowLicenseInformation gives an activated
                            // license: no offline link, button disabled.
                            this.lblStatusDescription.Visible = false;
                            this.hlOfflineActivation.Visible = false;
                            this.btnActivate.Enabled = false;
                        }
                        else
                        {
                            this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_ActivationFailed",
                                System.Globalization.CultureInfo.CurrentCulture);
                            this.lblErrorMessage.Visible = true;
                            // The button stays enabled under a Retry label; clicking it posts
                            // back, Page_Load reloads the license and this handler tries again.
                            this.btnActivate.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_Retry",
                                System.Globalization.CultureInfo.CurrentCulture);
                        }
                    }
                    else
                    {
                        if (this._license.Status == LicenseStatus.Activated)
                        {
                            this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_AlreadyActivated",
                                System.Globalization.CultureInfo.CurrentCulture);
                        }
                        else if (this._license.Status == LicenseStatus.Expired)
                        {
                            this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_LicenseExpired",
                                System.Globalization.CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            // Every remaining status ends here, including NotFound: the message
                            // says activation is not possible now and the button offers a retry.
                            this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_CantActivateNow",
                                System.Globalization.CultureInfo.CurrentCulture);
                            this.btnActivate.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_Retry",
                                System.Globalization.CultureInfo.CurrentCulture);
                        }
                        this.lblErrorMessage.Visible = true;
                    }
                }
                else
                {
                    // _license is null when the id was -1 or lower or GetLicense found nothing
                    // during Page_Load.
                    this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownError",
                        System.Globalization.CultureInfo.CurrentCulture);
                    this.lblErrorMessage.Visible = true;
                    this.btnActivate.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_Retry",
                        System.Globalization.CultureInfo.CurrentCulture);
                }
            }
            catch (ImproperResponseException imprEx)
            {
                // The exception's own message is shown as is and then traced. This catch has to
                // precede the general one, since C# rejects a specific catch placed after a catch
                // of Exception.
                this.lblErrorMessage.Text = imprEx.Message;
                this.lblErrorMessage.Visible = true;
                this.btnActivate.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_Retry",
                        System.Globalization.CultureInfo.CurrentCulture);

                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(imprEx, this.GetType());
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
            }
            catch (Exception ex)
            {
                // Any other failure is handled the same way, with its message shown directly to
                // the user.
                this.lblErrorMessage.Text = ex.Message;
                this.lblErrorMessage.Visible = true;
                this.btnActivate.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_Retry",
                        System.Globalization.CultureInfo.CurrentCulture);

                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(ex, this.GetType());
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
            }
        }

        #endregion Protected Methods

        #region Private Methods
        
        /// <summary>
        /// Checks run in a fixed order and the first that applies decides the display: invalid id,
        /// missing or NotFound license, empty Plk or OrderId, then the license status.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        private void ShowLicenseInformation()
        {
            if (this.SelectedLicenseId > -1)
            {
                // Get license key from collection using key ID
                this._license = LicenseCollection.GetLicense(this.SelectedLicenseId);

                if (this._license != null && this._license.Status != LicenseStatus.NotFound)
                {
                    this.elProductName.Text = this._license.ProductName;
                    // A product version that prints as new Version() does, "0.0", counts as unset
                    // and the key version is shown instead; e.g. ProductVersion 0.0 with
                    // KeyVersion 2.1 shows "2.1", while 0.0.0 prints differently and is shown as
                    // it is.
                    if (this._license.ProductVersion.ToString() == new Version().ToString())
                    {
                        this.elVersion.Text = this._license.KeyVersion.ToString();
                    }
                    else
                    {
                        this.elVersion.Text = this._license.ProductVersion.ToString();
                    }

                    // Without both a Plk and an OrderId the button is disabled and the method
                    // returns before the status branches, which leaves lblStatusDescription and
                    // hlOfflineActivation as the markup set them.
                    if (string.IsNullOrEmpty(this._license.Plk) || string.IsNullOrEmpty(this._license.OrderId))
                    {
                        this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_CannotActivateKeyEmpty",
                        System.Globalization.CultureInfo.CurrentCulture);
                        this.btnActivate.Enabled = false;
                        this.lblOnlineStatus.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_CannotActivate",
                            System.Globalization.CultureInfo.CurrentCulture);
                        return;
                    }

                    // Show activation status and activation button if key is valid
                    if (this._license.Status == LicenseStatus.NotActivated || this._license.Status == LicenseStatus.OnlineActivationFailed)
                    {
                        // Online activation is offered only when the licensing service answers, so
                        // each such page load waits on a network request.
                        if (this.CheckInternetAvailability())
                        {
                            this.lblOnlineStatus.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_NotActivated",
                               System.Globalization.CultureInfo.CurrentCulture);
                            this.lblOnlineStatus.Font.Bold = false;
                            this.lblOnlineStatus.ForeColor = System.Drawing.Color.Gray;
                            this.lblStatusDescription.Visible = false;
                            this.hlOfflineActivation.Visible = false;
                            this.btnActivate.Enabled = true;
                        }
                        else
                        {
                            // Service unreachable: the status text explains the failure and the
                            // link leads to ccUniqueActivationNumber.aspx with the same license id
                            // for offline activation.
                            this.lblOnlineStatus.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_ActivationFailed",
                               System.Globalization.CultureInfo.CurrentCulture);
                            this.lblStatusDescription.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_ActivationFailedDescription",
                               System.Globalization.CultureInfo.CurrentCulture);
                            this.hlOfflineActivation.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_ActivateOffline",
                               System.Globalization.CultureInfo.CurrentCulture);
                            this.hlOfflineActivation.ToolTip = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_tooltip_ActivateOffline",
                               System.Globalization.CultureInfo.CurrentCulture);
                            this.hlOfflineActivation.NavigateUrl = "ccUniqueActivationNumber.aspx?" + Constants.QSKeyLicenseId + "=" + this.SelectedLicenseId.ToString();
                            this.btnActivate.Enabled = false;
                        }
                    }
                    else if (this._license.Status == LicenseStatus.Activated)
                    {
                        // Show license activated status
                        this.lblOnlineStatus.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_Acivated",
                           System.Globalization.CultureInfo.CurrentCulture);
                        this.lblStatusDescription.Visible = false;
                        this.hlOfflineActivation.Visible = false;
                        this.btnActivate.Enabled = false;
                    }
                    else
                    {
                        // Show license expired status
                        this.lblOnlineStatus.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "pa_text_Expired",
                               System.Globalization.CultureInfo.CurrentCulture);
                        // This else takes every status other than NotActivated,
                        // OnlineActivationFailed and Activated, not just Expired; NotFound never
                        // gets here because it was sent to the not-found branch.
                        this.lblStatusDescription.Visible = false;
                        this.hlOfflineActivation.Visible = false;

                        this.btnActivate.Enabled = false;
                    }
                }
                else
                {
                    // A valid id but no usable license: fields are blanked and the activate button
                    // is left as rendered; if clicked, btnActivate_Click reports an unknown error
                    // for null or a cannot-activate-now message for NotFound.
                    this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_LidNotFound",
                        System.Globalization.CultureInfo.CurrentCulture);
                    this.lblErrorMessage.Visible = true;
                    this.elProductName.Text = "";
                    this.elVersion.Text = "";
                    this.lblOnlineStatus.Text = "";
                    this.lblStatusDescription.Text = "";
                }
            }
            else
            {
                // Same display for an id of -1 or lower; GetLicense is not called and _license
                // stays null.
                this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_LidNotFound",
                    System.Globalization.CultureInfo.CurrentCulture);
                this.lblErrorMessage.Visible = true;
                this.elProductName.Text = "";
                this.elVersion.Text = "";
                this.lblOnlineStatus.Text = "";
                this.lblStatusDescription.Text = "";
            }
        }

        /// <summary>
        /// Reports whether the licensing web service URL answers. Only a response returned by
        /// GetResponse counts as available; any failure there, such as an unreachable host, a
        /// timeout or an HTTP error status, which HttpWebRequest raises as a WebException, gives
        /// false.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        private bool CheckInternetAvailability()
        {
            // The outer try covers building the Uri and the request: a malformed or relative URL
            // from General.GetWebServiceProperties throws here, is shown as an error and traced,
            // and the method then returns false.
            try
            {
                // Pass URL of the licensing server active web service to check for server availability and net status.
                Uri testUri = new Uri(General.GetWebServiceProperties());

                // Create a web request to the url
                System.Net.WebRequest webRequest = System.Net.WebRequest.Create(testUri);

                try
                {
                    // Get the response back from the response
                    System.Net.WebResponse webResponse = webRequest.GetResponse();
                    // Closing releases the connection; the response body is never read.
                    webResponse.Close();
                    webRequest = null;
                    return true;
                }
                // These is no internet connection or the urlToCheck could not be found
                catch
                {
                    webRequest = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownErrorWithDescr",
                    System.Globalization.CultureInfo.CurrentCulture);
                this.lblErrorMessage.Visible = true;

                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(ex, this.GetType());
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
            }
            return false;
        }
        #endregion Private methods
    }
}
