using System;
using Microsoft.SharePoint.Administration;
using BraleTo.SharePoint.Diagnostics;
using System.Security.Permissions;
using Microsoft.SharePoint.Security;

namespace SyviTra.DataAccess
{
    /// <summary>
    /// This is the SPJobDefinition object that will be executed on a timed basis to update the license files
    /// </summary>    
    [CLSCompliant(false)]
    public class UpdateLicenseFilesJob : SPJobDefinition
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public UpdateLicenseFilesJob() : base() { }

        /// <summary>
        /// Constructor that sets the service, the server and the job name
        /// </summary>
        /// <param name="jobName">Name of the job for use by SharePoint</param>
        /// <param name="service">The SharePoint service where the job will be run</param>
        /// <param name="targetType">The SPJobLockTye of the job</param>
        /// <param name="server">The SharePoint server instance where the job will be run on</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public UpdateLicenseFilesJob(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            // Title is the display name shown for the job and is set to the same value as the
            // internal name.
            this.Title = jobName;
        }

        /// <summary>
        /// Constructor that sets the web application and the job name
        /// </summary>
        /// <param name="jobName">Name of the job for use by SharePoint</param>
        /// <param name="webApplication">The SharePoint web application where the job will be associated</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public UpdateLicenseFilesJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            // No server and SPJobLockType.None let the job run on every server of the farm. Each
            // server then writes its own copy, since GetFilePath points to local disk.
            this.Title = jobName;
        }


        /// <summary>
        /// Executes the processing that this timed job does
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void Execute(Guid targetInstanceId)
        {
            // The trace provider is registered and unregistered around each single write rather
            // than held for the whole run.
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(TraceSeverity.Verbose, "Entered Execute of the Update License Files", GetType());
            TraceProvider.UnregisterTraceProvider();

            // Any failure is traced and swallowed, so one bad run does not fail the timer job.
            try
            {
                LicenseCollection licenses = new LicenseCollection();

                // With no licenses nothing is written, and files already on disk stay as they are.
                if (licenses.Count > 0)
                {
                    foreach (License license in licenses)
                    {
                        // Verified status is updated for every license before the files are
                        // written. WriteLicenseData reloads the list items itself, so it sees
                        // these updates.
                        license.UpdateVerifiedStatus(false);
                    }

                    //write the license data fo a file(s)
                    LicenseDataFileIO.WriteLicenseData();
                }     
            }
            catch (Exception ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, GetType());
                TraceProvider.UnregisterTraceProvider();
            }
        }
    }
}
