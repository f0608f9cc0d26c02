/*
 * Exercises the SharePoint-backed license store. Initialize creates a hidden list holding every
 * column from GetAllColumnNames and one daily LicenseVerifierJob. Trials are added and read back
 * through the encrypted list, and views filter the licenses by edition, status and install state.
 * The License update methods are checked by reading the changes back from the store. Counts such
 * as Single and 3 rely on each test starting from the fresh farm folder that FarmTest sets.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SyviTra.Common;
using Xunit;

namespace SyviTra.Tests
{
    public class LicenseStoreTests : FarmTest
    {
        [Fact]
        public void InitializeCreatesTheHiddenListAndTheDailyJob()
        {
            // A wrong token throws, and the next assert shows that the store is still not
            // initialized after it.
            Assert.Throws<InvalidTokenException>(() => LicenseCollection.Initialize("wrong"));
            Assert.False(LicenseCollection.IsInitialized(Token));

            string listId = LicenseCollection.Initialize(Token);

            Assert.True(LicenseCollection.IsInitialized(Token));
            // Initialize can be called again: the second call returns the same list id rather than
            // creating a second list.
            Assert.Equal(listId, LicenseCollection.Initialize(Token));
            SPList list = new SPSite("http://localhost:8080/").OpenWeb().Lists[Constants.LicenseListName];
            Assert.True(list.Hidden);
            Assert.Equal(listId, list.ID.ToString());
            // The array holds one row per column, and [i, 0] is the field name looked up on the
            // list.
            string[,] columns = LicenseCollection.GetAllColumnNames();
            for (int i = 0; i < columns.GetLength(0); i++)
            {
                Assert.True(list.Fields.ContainsField(columns[i, 0]), columns[i, 0]);
            }

            // Exactly one job carries the timer service name.
            SPJobDefinition job = Assert.Single(SPWebService.ContentService.JobDefinitions, j => j.Name == Constants.TimerServiceName);
            Assert.IsType<LicenseVerifierJob>(job);
            Assert.Equal("daily between 00:00:00 and 00:05:59", job.Schedule.ToString());
        }

        [Fact]
        public void AddTrailLicenseAddsANotActivatedTrial()
        {
            License license = AddTrial("OrgChart", 10);

            Assert.Equal(LicenseEdition.Trial, license.Edition);
            Assert.Equal(LicenseStatus.NotActivated, license.Status);
            Assert.False(license.IsProductUninstalled);
            Assert.Equal(new Version(2, 0), license.KeyVersion);
            // Expiration is set from the current time plus 10 days. The one-minute window allows
            // for the time the call takes.
            Assert.Equal("10 Days", license.TrialPeriod.ToString());
            Assert.InRange(license.Expiration.Value, DateTime.Now.AddDays(10).AddMinutes(-1), DateTime.Now.AddDays(10));
            // Both 61 days and one year are over the allowed trial length. In UpdatesAreReadBack,
            // two months pass and three months throw.
            Assert.Throws<InvalidDataException>(() => LicenseCollection.AddTrailLicense("Long", new Version(1, 0), new Period(61, PeriodUnit.Days), Token));
            Assert.Throws<InvalidDataException>(() => LicenseCollection.AddTrailLicense("Long", new Version(1, 0), new Period(1, PeriodUnit.Years), Token));
        }

        [Fact]
        public void GetLicenseReadsBackWhatTheEncryptedListHolds()
        {
            License added = AddTrial("OrgChart");

            License byId = LicenseCollection.GetLicense(added.Id, Token);

            Assert.Equal("OrgChart", byId.ProductName);
            Assert.Equal(added.Id, byId.Id);
            Assert.Equal(added.Expiration, byId.Expiration);
            // An unknown product gives null rather than an exception.
            Assert.Null(LicenseCollection.GetLicense("Missing", Token));
            SPListItem item = new SPSite("http://localhost:8080/").OpenWeb().Lists[Constants.LicenseListName].Items.GetItemById(added.Id);
            // The raw list field holds the encrypted name, and Cryptography.Decrypt turns it back
            // into the product name.
            Assert.NotEqual("OrgChart", item[Constants.ListColumnProductName]);
            Assert.Equal("OrgChart", Cryptography.Decrypt((string)item[Constants.ListColumnProductName]));
        }

        [Fact]
        public void LicenseViewsFilterTheLicenses()
        {
            // The setup leaves three licenses: an installed, not-activated trial; an activated
            // full license; and an expired trial marked as uninstalled by
            // UpdateInstallStatus(true, ...).
            AddTrial("TrialInstalled");
            License full = AddTrial("FullActivated");
            full.Edition = LicenseEdition.Full;
            full.Status = LicenseStatus.Activated;
            full.Update(false);
            License expired = AddTrial("TrialExpired");
            expired.Status = LicenseStatus.Expired;
            expired.Update(false);
            expired.UpdateInstallStatus(true, false);

            // The names are sorted before joining, so the expected strings do not depend on the
            // order of the list.
            Func<LicenseViewType, string> names = view => string.Join(",", new LicenseView(view).Licenses.Select(l => l.ProductName).OrderBy(n => n));
            Assert.Equal("TrialExpired,TrialInstalled", names(LicenseViewType.TrialEdition));
            Assert.Equal("FullActivated", names(LicenseViewType.FullEdition));
            Assert.Equal("FullActivated", names(LicenseViewType.Activated));
            Assert.Equal("TrialInstalled", names(LicenseViewType.NotActivated));
            Assert.Equal("TrialExpired", names(LicenseViewType.Expired));
            Assert.Equal("FullActivated,TrialInstalled", names(LicenseViewType.Installed));
            Assert.Equal("TrialExpired", names(LicenseViewType.NotInstalled));
            // The parameterless view returns all three licenses.
            Assert.Equal(3, new LicenseView().Licenses.Count);
            // Setting View after construction replaces the view passed to the constructor.
            Assert.Equal("TrialExpired", new LicenseView(LicenseViewType.FullEdition) { View = LicenseViewType.Expired }.Licenses.Single().ProductName);
        }

        [Fact]
        public void LicenseManagerIsInUseWhileAProductIsInstalled()
        {
            LicenseCollection.Initialize(Token);
            // An initialized store with no licenses does not count as in use. Adding a trial makes
            // it in use, and uninstalling that only license clears it again.
            Assert.False(LicenseCollection.IsLicenseManagerInUse(Token));

            License license = AddTrial("OrgChart");
            Assert.True(LicenseCollection.IsLicenseManagerInUse(Token));

            license.UpdateInstallStatus(true, false);
            Assert.False(LicenseCollection.IsLicenseManagerInUse(Token));
        }

        [Fact]
        public void RemoveAndClearWorkOnTheLoadedCollection()
        {
            AddTrial("OrgChart");
            // A new LicenseCollection loads the licenses already stored. Remove returns false for
            // a License it does not hold and true for one of its own items.
            LicenseCollection licenses = new LicenseCollection();
            Assert.Single(licenses);
            Assert.False(licenses.Remove(new License()));
            Assert.True(licenses.Remove(licenses[0]));
            Assert.Empty(licenses);

            LicenseCollection cleared = new LicenseCollection();
            cleared.Clear();
            Assert.Empty(cleared);
        }

        [Fact]
        public void GenerateUanDependsOnTheProductAndTheFarm()
        {
            License license = AddTrial("OrgChart");

            string uan = license.GenerateUan();

            // A UAN is four upper-case hex groups joined by hyphens.
            Assert.Matches("^[0-9A-F]+-[0-9A-F]+-[0-9A-F]+-[0-9A-F]+$", uan);
            // A fresh read of the same license gives the same UAN. Another product gives a
            // different one.
            Assert.Equal(uan, LicenseCollection.GetLicense(license.Id, Token).GenerateUan());
            Assert.NotEqual(uan, AddTrial("Sitemap").GenerateUan());
            // Pointing the farm folder somewhere new changes the UAN of the same license, so the
            // UAN depends on the farm as well as the product.
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM_DIR", Path.Combine(Path.GetTempPath(), "syvitra-tests", Guid.NewGuid().ToString("N")));
            Assert.NotEqual(uan, license.GenerateUan());
        }

        [Fact]
        public void UpdatesAreReadBack()
        {
            License license = AddTrial("OrgChart");
            license.Edition = LicenseEdition.Full;
            license.Update(false);

            // Each update method returns true when it saves. UpdateInstallStatus(true, ...) sets
            // IsProductUninstalled on the object itself.
            Assert.True(license.UpdateProductVersion(new Version(2, 1), false));
            Assert.True(license.UpdateInstallStatus(true, false));
            Assert.True(license.IsProductUninstalled);
            // UpdateTrialVersion sets the edition back to Trial, as the Trial read back below
            // shows after Full was saved.
            Assert.True(license.UpdateTrialVersion(false));
            Assert.True(license.UpdateTrialPeriod(new Period(2, PeriodUnit.Months), false));
            Assert.Throws<InvalidDataException>(() => license.UpdateTrialPeriod(new Period(3, PeriodUnit.Months), false));

            License read = LicenseCollection.GetLicense(license.Id, Token);
            Assert.Equal(new Version(2, 1), read.ProductVersion);
            Assert.True(read.IsProductUninstalled);
            Assert.Equal(LicenseEdition.Trial, read.Edition);
            Assert.Equal("2 Months", read.TrialPeriod.ToString());

            read.Status = LicenseStatus.Expired;
            read.Update(false);
            // OverwriteTrialInformation replaces the key version, sets an expired license back to
            // NotActivated and restarts the expiration from now.
            Assert.True(read.OverwriteTrialInformation(new Version(3, 0), new Period(90, PeriodUnit.Days), false));
            read = LicenseCollection.GetLicense(license.Id, Token);
            Assert.Equal(new Version(3, 0), read.KeyVersion);
            Assert.Equal(LicenseStatus.NotActivated, read.Status);
            Assert.Equal("30 Days", read.TrialPeriod.ToString());
            Assert.InRange(read.Expiration.Value, DateTime.Now.AddDays(30).AddMinutes(-1), DateTime.Now.AddDays(30));

            // The test expects a key that was saved into UsedKeys to stay refused after a later
            // value has been saved.
            read.UsedKeys = "first";
            read.Update(false);
            read.UsedKeys = "second";
            read.Update(false);
            Assert.Equal(LicenseOperation.Fail, LicenseCollection.GetLicense(license.Id, Token).CanUpdateWith(new License { ProductName = "OrgChart", Plk = "first" }).Result);
        }
    }
}
