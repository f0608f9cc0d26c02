/*
 * Runs as a SharePoint timer job that loads the stored licenses and asks each one to refresh its
 * verified status. Any exception during that pass is traced and swallowed, so the job run itself
 * does not fail.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using BraleTo.SharePoint.Diagnostics;

namespace SyviTra
{
    [CLSCompliant(false)]
    public class LicenseVerifierJob : SPJobDefinition
    {
        /// <summary>
        /// Refilled on each Execute call; nothing in this class reads it between runs.
        /// </summary>
        private LicenseCollection _licenses;
        
        /// <summary>
        /// SharePoint needs a parameterless constructor to rebuild persisted job definitions.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public LicenseVerifierJob()
            : base()
        {
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public LicenseVerifierJob(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            this.Title = jobName;
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public LicenseVerifierJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            this.Title = jobName;
        }

        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void Execute(Guid contentDbId)
        {
            // The trace provider is registered and unregistered around each single write, here and
            // in the catch block.
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(TraceSeverity.Verbose, "Entered Execute of the LicenseVerfierJob", this.GetType());
            TraceProvider.UnregisterTraceProvider();

            try
            {
                _licenses = new LicenseCollection();
                if (_licenses.Count > 0)
                {
                    foreach (License license in _licenses)
                    {
                        license.UpdateVerifiedStatus();
                    }
                }
            }
            catch (Exception ex)
            {
                // Nothing is rethrown, so one failing license stops the loop and the licenses
                // after it are not verified in this run.
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, this.GetType());
                TraceProvider.UnregisterTraceProvider();
            }
        }
    }
}
