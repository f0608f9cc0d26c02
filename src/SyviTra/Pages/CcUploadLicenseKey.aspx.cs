/*
 * Handles uploading a license key file. The query string supplies the expected key type and the
 * target license id (-1 when absent or non-numeric). On upload, the posted bytes go to
 * KeyFileDecoderFactory. The result is routed by the decoder's key type and the expected type.
 * Hybrid keys activate the selected license or are added as new. Product keys go through
 * LicenseCollection.AddOrUpdate and lead to the activation page. Activation keys activate the
 * selected license. Each failure puts a localized message in lblErrorMessage and writes a trace;
 * cancel returns to a page chosen by the expected type.
 */
using System;
using System.Web;
using System.IO;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Globalization;
using System.Drawing;
using SyviTra.Common;

namespace SyviTra.Pages
{
    public class CcUploadLicenseKey : System.Web.UI.Page
    {
        #region Controls
        protected EncodedLiteral EncodedLiteral2;
        protected System.Web.UI.WebControls.Label lblPageDescription;
        protected System.Web.UI.WebControls.Label lblErrorMessage;
        protected System.Web.UI.WebControls.ValidationSummary ValSummary;
        protected System.Web.UI.HtmlControls.HtmlInputFile inputFile;
        #endregion Controls
        #region ControlProperties
        /// <summary>
        /// Missing or empty query value gives None; non-numeric text also gives None. Any integer
        /// is cast straight to the enum, even one with no defined member.
        /// </summary>
        private LicenseKeyType KeyFileType
        {
            get
            {
                if (this.Page.Request.QueryString[Constants.QSKeyKeyType] != null && !string.IsNullOrEmpty(this.Page.Request.QueryString[Constants.QSKeyKeyType]))
                {
                    return Converter.ConvertIntStringToLicenseKeyFileType(this.Page.Request.QueryString[Constants.QSKeyKeyType]);
                }
                return LicenseKeyType.None;
            }
        }
        /// <summary>
        /// Returns -1 as the "no license" value, which callers test with "&gt; -1". For example
        /// "12" gives 12; "abc" or no value gives -1.
        /// </summary>
        private int SelectedLicenseId
        {
            get
            {
                if (this.Page.Request.QueryString[Constants.QSKeyLicenseId] != null && !string.IsNullOrEmpty(this.Page.Request.QueryString[Constants.QSKeyLicenseId]))
                {
                    int licenseId;
                    if (int.TryParse(this.Page.Request.QueryString[Constants.QSKeyLicenseId], out licenseId))
                    {
                        return licenseId;
                    }
                    return -1;
                }
                return -1;
            }
        }
        #endregion ControlProperties
        #region ControlEvents
        /// <summary>
        /// Same unmanaged-code LinkDemand as the upload handler.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Set on every load, so any message written later in the request shows in red.
                lblErrorMessage.ForeColor = Color.Red;
                // Chooses the page text from the expected key type before any upload is handled.
                SetDescription();
            }
            catch (Exception ex)
            {
                // Covers only failures in the load steps above.
                lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownErrorWithDescr", System.Globalization.CultureInfo.CurrentCulture);
                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(ex, this.GetType());
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
            }
        }
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected void btnUpload_Click(object sender, EventArgs e)
        {
            try
            {
                // When no file was posted, the handler ends without any message.
                if (inputFile.PostedFile != null && inputFile.PostedFile.InputStream != null)
                {
                    HttpPostedFile file = inputFile.PostedFile;
                    // The buffer is sized to the declared content length; an empty upload gives a
                    // zero-length array.
                    byte[] fileContent = new byte[file.ContentLength];
                    file.InputStream.Read(fileContent, 0, file.ContentLength);
                    KeyFileDecoder decoder = null;
                    try
                    {
                        // Only InvalidDataException is handled here; any other factory exception
                        // reaches the outer catch and shows the generic message.
                        decoder = KeyFileDecoderFactory.CreateFileDecoder(fileContent);
                    }
                    catch (System.IO.InvalidDataException ide)
                    {
                        lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_InvalidFile", System.Globalization.CultureInfo.CurrentCulture);
                        BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                        BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(ide, this.GetType());
                        BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                        return;
                    }
                    // A null decoder is reported to the user as an empty file.
                    if (decoder == null)
                    {
                        lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_EmptyFile", System.Globalization.CultureInfo.CurrentCulture);
                        BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                        BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "Debug", "SyviTra: KeyFileDecoder was null.", this.GetType());
                        BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                        return;
                    }
                    // Hybrid is tested first, so a hybrid file is accepted whatever key type the
                    // query string expects.
                    if (decoder.KeyFileType == LicenseKeyType.Hybrid)
                    {
                        License affectedLicense = null;
                        // With no id in the query string the lookup is skipped, and the key is
                        // added as a new license below.
                        if (this.SelectedLicenseId > -1)
                        {
                            // An id that matches no license also leaves this null, so that case
                            // takes the add path rather than showing an error.
                            affectedLicense = LicenseCollection.GetLicense(this.SelectedLicenseId);
                        }
                        if (affectedLicense != null)
                        {
                            // Activation receives the raw uploaded bytes, not the decoded license.
                            ReturnMessage rMessage = affectedLicense.Activate(fileContent);
                            if (rMessage.Result == LicenseOperation.Fail)
                            {
                                lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_ActivationFailed", System.Globalization.CultureInfo.CurrentCulture);
                                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "Debug", "SyviTra: Hybrid key activation failed with message: " + rMessage.Message + ".", this.GetType());
                                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                                return;
                            }
                            // Passing false ends the response without aborting the thread, so code
                            // after the redirect still runs. That is why nothing follows it in
                            // this branch.
                            Response.Redirect("ccProductLicenseManager.aspx", false);
                        }
                        else
                        {   // if there's no license id, the customer selected the hybrid key from <New> level.
                            // A hybrid key with no target license goes through the bytes-only
                            // AddOrUpdate overload.
                            ReturnMessage rMessage = LicenseCollection.AddOrUpdate(fileContent);
                            if (rMessage.Result != LicenseOperation.Fail)
                            {
                                Response.Redirect("ccProductLicenseManager.aspx", false);
                            }
                            else
                            {
                                lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UploadFailed", System.Globalization.CultureInfo.CurrentCulture);
                                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "Debug", "SyviTra: Upload key failed with message: " + rMessage.Message + ".", this.GetType());
                                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                                return;
                            }
                        }
                    }
                    else if (this.KeyFileType == LicenseKeyType.Product ||
                        (this.KeyFileType == LicenseKeyType.Activation && decoder.KeyFileType == LicenseKeyType.Product))
                    {
                        // This branch is entered when the expected type is Product, or when
                        // Activation was expected but a product file arrived. For example, Product
                        // expected with an activation file is refused here with
                        // msg_TryingToActivate.
                        if (decoder.KeyFileType != LicenseKeyType.Product)
                        {
                            lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_TryingToActivate", System.Globalization.CultureInfo.CurrentCulture);
                            BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                            BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "Debug", "SyviTra: KeyFileDecoder was null.", this.GetType());
                            BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                            return;
                        }
                        try
                        {
                            // The selected id may be -1 when none was given in the query string.
                            ReturnMessage rMessage = LicenseCollection.AddOrUpdate(fileContent, this.SelectedLicenseId, true);
                            if (rMessage.Result != LicenseOperation.Fail)
                            {
                                // The affected id from the result is passed on, so the activation
                                // page works on the license that was just added or updated.
                                Response.Redirect("ccProductActivation.aspx?" + Constants.QSKeyLicenseId + "=" + rMessage.AffectedId, false);
                            }
                            else
                            {
                                // The result's own message is shown when it has one; otherwise the
                                // generic upload-failed text is used.
                                lblErrorMessage.Text = string.IsNullOrEmpty(rMessage.Message) ? (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UploadFailed", System.Globalization.CultureInfo.CurrentCulture) : rMessage.Message;
                                lblErrorMessage.ForeColor = Color.Red;
                                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "Debug", "SyviTra: AddOrUpdate failed with message / Error Code : " + rMessage.Message + ".", this.GetType());
                                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catches failures from AddOrUpdate or the redirect; because nothing
                            // follows this block, no return is needed.
                            lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownErrorWithDescr", System.Globalization.CultureInfo.CurrentCulture);
                            BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                            BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(ex, this.GetType());
                            BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                        }
                    }
                    else if (this.KeyFileType == LicenseKeyType.Activation &&
                        decoder.KeyFileType == LicenseKeyType.Activation)
                    {
                        // The lookup runs even when the id is -1; a null result is reported as
                        // license id not found.
                        License affectedLicense = LicenseCollection.GetLicense(this.SelectedLicenseId);
                        if (affectedLicense != null)
                        {
                            // Same activation call as the hybrid path, made against the license
                            // named in the query string.
                            ReturnMessage rMessage = affectedLicense.Activate(fileContent);
                            if (rMessage.Result == LicenseOperation.Fail)
                            {
                                lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_ActivationFailed", System.Globalization.CultureInfo.CurrentCulture);
                                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "Debug", "SyviTra: Online Activation failed for product, " + affectedLicense.ProductName + " with message: " + rMessage.Message + ".", this.GetType());
                                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                                return;
                            }
                            Response.Redirect("ccProductLicenseManager.aspx", false);
                        }
                        else
                        {
                            // Reached when the query id is missing, non-numeric or unknown.
                            lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_LidNotFound", System.Globalization.CultureInfo.CurrentCulture);
                            BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                            BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "Debug", "SyviTra: A license with id, " + this.SelectedLicenseId + " was not found.", this.GetType());
                            BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                            return;
                        }
                    }
                    else
                    {
                        // Catches every other combination, e.g. no expected type with a product
                        // file, or an expected UniqueActivationNumber with any non-hybrid file.
                        lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_FileNotRecognized", System.Globalization.CultureInfo.CurrentCulture);
                        BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                        BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "Debug", "SyviTra: Key file was not recognized. KeyFileType in QS: " + KeyFileType.ToString() + "; Decoder Type: " + decoder.KeyFileType.ToString() + ".", this.GetType());
                        BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any uncaught failure in the upload flow ends with the generic message; details
                // go only to the trace.
                lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownErrorWithDescr", System.Globalization.CultureInfo.CurrentCulture);
                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(ex, this.GetType());
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
            }
        }
        /// <summary>
        /// This redirect uses the default overload, which ends the response; the returns after it
        /// stop the switch.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            switch (this.KeyFileType)
            {
                case LicenseKeyType.Product:
                case LicenseKeyType.Hybrid:
                    Response.Redirect("ccProductLicenseManager.aspx");
                    return;
                case LicenseKeyType.Activation:
                    // With a valid id the user returns to that license's details page; without
                    // one, to the license manager.
                    if (this.SelectedLicenseId > -1)
                    {
                        Response.Redirect("ccProductDetails.aspx?" + Constants.QSKeyLicenseId + "=" + this.SelectedLicenseId);
                    }
                    else
                    {
                        Response.Redirect("ccProductLicenseManager.aspx");
                    }
                    return;
                // This type only appears on cancel; the upload handler sends it to the
                // not-recognized branch unless the file is hybrid.
                case LicenseKeyType.UniqueActivationNumber:
                    if (this.SelectedLicenseId > -1)
                    {
                        Response.Redirect("ccUniqueActivationNumber.aspx?" + Constants.QSKeyLicenseId + "=" + this.SelectedLicenseId);
                    }
                    else
                    {
                        Response.Redirect("ccProductLicenseManager.aspx");
                    }
                    return;
                // Covers None and any integer value with no defined enum member.
                default:
                    Response.Redirect("ccProductLicenseManager.aspx");
                    return;
            }
        }
        #endregion ControlEvents
        #region Helper
        /// <summary>
        /// Returns null when nothing was posted; otherwise a buffer of the declared length filled
        /// by one read.
        /// </summary>
        private byte[] GetPostedFileContent()
        {
            if (inputFile.PostedFile != null && inputFile.PostedFile.InputStream != null)
            {
                HttpPostedFile file = inputFile.PostedFile;
                byte[] fileContent = new byte[file.ContentLength];
                file.InputStream.Read(fileContent, 0, file.ContentLength);
                return fileContent;
            }
            return null;
        }
        /// <summary>
        /// Product gets the product-key text; every other type, including None, gets the
        /// activation-key text.
        /// </summary>
        private void SetDescription()
        {
            if (KeyFileType == LicenseKeyType.Product)
            {
                lblPageDescription.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "ul_text_description_ProductKey", System.Globalization.CultureInfo.CurrentCulture);
            }
            else
            {
                lblPageDescription.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "ul_text_description_ActivationKey", System.Globalization.CultureInfo.CurrentCulture);
            }
        }
        #endregion Helper
    }
}
