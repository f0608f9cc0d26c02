/*
 * Runs LicenseVerifierJob and UpdateLicenseFilesJob in the test process with Execute(Guid.Empty).
 * It checks their effects on the store, on the license files read back with ReadLicenseFromHive,
 * and on the queued one-time job, which QueuedFileJobs finds by name. The last test calls
 * UpdateVerifiedStatus directly to cover expiry, the 30-day grace after a key upload, and matching
 * the UAN against the farm.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Administration;
using SyviTra.Common;
using SyviTra.DataAccess;
using Xunit;

namespace SyviTra.Tests
{
    public class TimerJobTests : FarmTest
    {
        private static SPJobDefinition[] QueuedFileJobs()
        {
            return SPWebService.ContentService.JobDefinitions.Where(job => job.Name == Constants.OneTimeJobdefinitionName).ToArray();
        }

        [Fact]
        public void VerifierJobSavesTheVerifiedStatusAndQueuesTheFilesJob()
        {
            License license = AddTrial("OrgChart");
            // An expiration of yesterday should become Expired. The remarks value shows that the
            // verifier clears Remarks.
            license.Expiration = DateTime.Now.AddDays(-1);
            license.Remarks = "before";
            license.Update(false);
            DateTime started = DateTime.Now;
            // Adding and saving the trial has already queued one files job.
            Assert.Single(QueuedFileJobs());

            new LicenseVerifierJob().Execute(Guid.Empty);

            License read = LicenseCollection.GetLicense(license.Id, Token);
            Assert.Equal(LicenseStatus.Expired, read.Status);
            Assert.Equal(string.Empty, read.Remarks);
            Assert.InRange(read.LastVerifiedTimestamp.Value, started.AddSeconds(-1), DateTime.Now);
            SPJobDefinition queued = Assert.Single(QueuedFileJobs());
            Assert.IsType<UpdateLicenseFilesJob>(queued);
            // Exactly one job remains, scheduled after started, so the verifier's job replaced the
            // earlier one rather than adding a second.
            Assert.InRange(((SPOneTimeSchedule)queued.Schedule).Time, started, DateTime.Now);
        }

        [Fact]
        public void FilesJobWritesALicenseFileAProduct()
        {
            License license = AddTrial("OrgChart");
            license.CompanyName = "Contoso, Ltd.";
            license.Update(false);
            // The queued job is deleted first, so the Empty check shows that running the files job
            // leaves none queued.
            QueuedFileJobs().Single().Delete();

            new UpdateLicenseFilesJob().Execute(Guid.Empty);

            Assert.Empty(QueuedFileJobs());
            // The license file is found by product name and carries the saved fields, including
            // CompanyName.
            License fromFile = LicenseCollection.ReadLicenseFromHive("OrgChart", Token);
            Assert.Equal(license.Id, fromFile.Id);
            Assert.Equal("Contoso, Ltd.", fromFile.CompanyName);
            Assert.Equal(LicenseEdition.Trial, fromFile.Edition);
            Assert.Equal(LicenseStatus.NotActivated, fromFile.Status);
            Assert.Equal(new Version(2, 0), fromFile.KeyVersion);
            Assert.Equal("30 Days", fromFile.TrialPeriod.ToString());
            Assert.NotNull(fromFile.LastVerifiedTimestamp);
            Assert.InRange(LicenseCollection.GetLicenseLastUpdatedTime("OrgChart", Token), DateTime.Now.AddMinutes(-1), DateTime.Now);
            // A product with no license file throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => LicenseCollection.ReadLicenseFromHive("Sitemap", Token));
        }

        [Fact]
        public void DailyJobCanBeFoundAndDeleted()
        {
            LicenseCollection.Initialize(Token);

            // IsJobRunning returns the daily job, or null once it is gone. DeleteJob returns true
            // when it removes the job and false when there is none.
            Assert.IsType<LicenseVerifierJob>(LicenseCollection.IsJobRunning(Token));
            Assert.True(LicenseCollection.DeleteJob(Token));
            Assert.False(LicenseCollection.DeleteJob(Token));
            Assert.Null(LicenseCollection.IsJobRunning(Token));
        }

        [Fact]
        public void VerifierAppliesTheExpiryGraceAndFarmRules()
        {
            // Adds a trial under its own product name, applies the setup, saves it, runs
            // UpdateVerifiedStatus on a fresh read and then reads the status back from the store.
            Func<string, Action<License>, LicenseStatus> verify = (productName, setUp) =>
            {
                License license = AddTrial(productName);
                setUp(license);
                license.Update(false);
                LicenseCollection.GetLicense(license.Id, Token).UpdateVerifiedStatus(false);
                return LicenseCollection.GetLicense(license.Id, Token).Status;
            };
            Action<License> full = license => license.Edition = LicenseEdition.Full;

            Assert.Equal(LicenseStatus.Expired, verify("TrialPast", l => l.Expiration = DateTime.Now.AddMinutes(-1)));
            Assert.Equal(LicenseStatus.NotActivated, verify("TrialWithin", l => { }));
            // A full license has a 30-day grace from KeyUploadedDate: 31 days ago expires and 29
            // days ago stays NotActivated. With no upload date it expires.
            Assert.Equal(LicenseStatus.Expired, verify("FullGracePast", l => { full(l); l.KeyUploadedDate = DateTime.Now.AddDays(-31); }));
            Assert.Equal(LicenseStatus.NotActivated, verify("FullGraceWithin", l => { full(l); l.KeyUploadedDate = DateTime.Now.AddDays(-29); }));
            Assert.Equal(LicenseStatus.Expired, verify("FailedGracePast", l => { full(l); l.Status = LicenseStatus.OnlineActivationFailed; l.KeyUploadedDate = DateTime.Now.AddDays(-31); }));
            Assert.Equal(LicenseStatus.OnlineActivationFailed, verify("FailedGraceWithin", l => { full(l); l.Status = LicenseStatus.OnlineActivationFailed; }));
            Assert.Equal(LicenseStatus.Expired, verify("FullNoUpload", l => { full(l); l.KeyUploadedDate = null; }));
            // An activated license whose UAN does not match this farm becomes
            // FarmConfigurationChanged. A matching UAN keeps Activated or restores it.
            Assert.Equal(LicenseStatus.FarmConfigurationChanged, verify("ActivatedOtherFarm", l => { full(l); l.Status = LicenseStatus.Activated; l.Uan = "0-0-0-0"; }));
            Assert.Equal(LicenseStatus.Activated, verify("ActivatedSameFarm", l => { full(l); l.Status = LicenseStatus.Activated; l.Uan = l.GenerateUan(); }));
            Assert.Equal(LicenseStatus.Activated, verify("FarmRestored", l => { full(l); l.Status = LicenseStatus.FarmConfigurationChanged; l.Uan = l.GenerateUan(); }));
            // A past expiration gives Expired even when the UAN matches.
            Assert.Equal(LicenseStatus.Expired, verify("ActivatedPast", l => { full(l); l.Status = LicenseStatus.Activated; l.Uan = l.GenerateUan(); l.Expiration = DateTime.Now.AddMinutes(-1); }));
        }
    }
}
