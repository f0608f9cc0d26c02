/*
 * Lets an administrator queue a one-time license refresh timer job. Page_Load scans the content
 * web service's job definitions under elevated privileges. If a job with the one-time name or
 * title is found, it disables the refresh button and shows a status. It also calls
 * LicenseCollection.InitializeJob when no daily job with the expected schedule text is found.
 * btnRefresh_Click repeats the one-time check; if no such job exists, it creates an
 * UpdateLicenseFilesJob scheduled once for now. Errors are traced and shown as a generic localized
 * message.
 */
using System;
using System.Web;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Globalization;
using SyviTra.Common;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;

namespace SyviTra.Pages
{
    public class CcRefreshLicenses : System.Web.UI.Page
    {
        protected EncodedLiteral EncodedLiteral1;
        protected EncodedLiteral EncodedLiteral2;
        protected System.Web.UI.WebControls.Label lblPageDescription;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected System.Web.UI.WebControls.Label lblStatus;
        protected ButtonSection buttonSection;
        protected System.Web.UI.WebControls.Button btnRefresh;
        protected System.Web.UI.WebControls.Button btnClose;

        /// <summary>
        /// LinkDemand requires the immediate caller to hold unmanaged-code permission.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Elevation runs the delegate under the application pool identity, so the farm's
                // job definitions can be read and changed.
                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    SPWebService contentService = SPWebService.ContentService;
                    bool isDailyJobScheduled = false;
                    // With no content service, nothing is checked, the flag stays false and
                    // InitializeJob is still called.
                    if (contentService != null)
                    {
                        // The loop does not stop at the one-time job, so the daily job check still
                        // runs for every definition.
                        foreach (SPJobDefinition jobDefinition in contentService.JobDefinitions)
                        {
                            if (jobDefinition.Name == Constants.OneTimeJobdefinitionName || jobDefinition.Title == Constants.OneTimeJobdefinitionName)
                            {
                                // Each trace write is wrapped in Register and Unregister calls on
                                // the trace provider.
                                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "TimerJob Already exists : " + jobDefinition.Name, typeof(LicenseCollection));
                                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                                btnRefresh.Enabled = false;
                                lblStatus.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "rl_timerjob_Present", System.Globalization.CultureInfo.CurrentCulture);
                            }
                            if (jobDefinition.Title == Constants.TimerServiceName || jobDefinition.Name == Constants.TimerServiceName)
                            {
                                // Detection depends on the schedule's string form. A daily job in
                                // another window, or with other wording, counts as not scheduled.
                                if (!isDailyJobScheduled && jobDefinition.Schedule.ToString().Contains("daily between 00:00:00 and 00:05:59"))
                                {
                                    isDailyJobScheduled = true;
                                }
                            }
                        }
                    }
                    // Page_Load has no postback check, so this runs on every request to the page,
                    // including button clicks.
                    if (!isDailyJobScheduled)
                    {
                        LicenseCollection.InitializeJob();
                    }
                });
            }
            catch (Exception exc)
            {
                // Any exception from the delegate, including from InitializeJob, lands here; the
                // user sees only a generic message and the details go to the trace.
                BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "Exception Occured in Refresh Page : "+exc.ToString(), typeof(LicenseCollection));
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                lblStatus.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownErrorWithDescr", System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        protected void btnClose_Click(object sender, EventArgs e)
        {
           
            Response.Redirect("/_admin/CCAdminPages/ccProductLicenseManager.aspx");
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected void btnRefresh_Click(object sender, EventArgs e)
        {
            // Registered once for the whole handler and unregistered in the finally block.
            BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    SPWebService contentService = SPWebService.ContentService;
                    foreach (SPJobDefinition jobDefinition in contentService.JobDefinitions)
                    {
                        if (jobDefinition.Name == Constants.OneTimeJobdefinitionName || jobDefinition.Title == Constants.OneTimeJobdefinitionName)
                        {
                            BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
                            BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "TimerJob Already exists : " + jobDefinition.Name, typeof(LicenseCollection));
                            BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
                            btnRefresh.Enabled = false;
                            lblStatus.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "rl_timerjob_Present", System.Globalization.CultureInfo.CurrentCulture);
                            // This return leaves only the delegate; the finally block still runs
                            // afterwards.
                            return;
                        }
                    }
                    // The job is built on the content service with no specific server and lock
                    // type None.
                    SyviTra.DataAccess.UpdateLicenseFilesJob job = new SyviTra.DataAccess.UpdateLicenseFilesJob(Constants.OneTimeJobdefinitionName, contentService, null, SPJobLockType.None);
                    BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "OneTime License Job SPWebService : " + contentService.TypeName, typeof(LicenseCollection));
                    //One Time Service
                    SPOneTimeSchedule schedule = new SPOneTimeSchedule(DateTime.Now);
                    // A one-time schedule set to now makes the timer service run the job once, at
                    // its next pickup.
                    job.Schedule = schedule;
                    // Update persists the definition to the farm; without it the job would exist
                    // only in memory.
                    job.Update();
                    BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable, "OneTimeSchedule TimerJob Updated", typeof(LicenseCollection));
                    // Disabling the button blocks a second creation from this response. Later
                    // loads disable it again while the one-time job still exists.
                    btnRefresh.Enabled = false;
                    lblStatus.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "rl_timerjob_Created", System.Globalization.CultureInfo.CurrentCulture);
                });
            }
            catch (Exception exc)
            {
                // Relies on the provider registered at the start of this handler.
                BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Monitorable,exc.ToString(), typeof(LicenseCollection));
                lblStatus.Text = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownErrorWithDescr", System.Globalization.CultureInfo.CurrentCulture);
            }
            finally
          {
                // Unregisters even when the delegate returned early or threw.
                BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
          }
        }
    }
}
