/*
 * Lists the licenses of one view on the start page. Page_Load reads the view id from the query
 * string and binds the repeater to that view's licenses. Any failure becomes a generic message
 * plus a trace entry.
 */
using System;
using System.Web;
using SyviTra.Common;

namespace SyviTra.Pages
{
    /// <summary>
    /// The start page: lists the licenses of the view the query string names.
    /// </summary>
    public class CcProductLicenseManager : System.Web.UI.Page
    {
        #region Controls
        protected System.Web.UI.WebControls.Label lblErrorMessage;
        protected System.Web.UI.WebControls.Repeater rptLicenses;
        #endregion Controls

        #region ControlEvents
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                int view;
                // A missing or non-numeric view id falls back to All; any other number is cast to
                // LicenseViewType without a check.
                if (!int.TryParse(this.Page.Request.QueryString[Constants.QSKeyViewId], out view))
                {
                    view = (int)LicenseViewType.All;
                }

                this.rptLicenses.DataSource = new LicenseView((LicenseViewType)view).Licenses;
                this.rptLicenses.DataBind();
            }
            catch (Exception ex)
            {
                lblErrorMessage.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownErrorWithDescr", System.Globalization.CultureInfo.CurrentCulture);
                // The trace provider is registered only around this one write and is unregistered
                // right after it.
                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(ex, this.GetType());
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
            }
        }
        #endregion ControlEvents
    }
}
