using System;
using System.IO;
using Microsoft.Win32;
using SyviTra.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyviTra.Tests
{
    /// <summary>
    /// Gives each test a fresh farm folder, with the Central Administration URL in the registry as SharePoint setup writes it.
    /// </summary>
    public abstract class FarmTest
    {
        protected const string Token = "<TOKEN>";

        protected FarmTest()
        {
            // The farm folder variable is process-wide, which is why test parallelization is
            // disabled. A new GUID folder for each test keeps one test's license store and files
            // from reaching the next.
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM_DIR", Path.Combine(Path.GetTempPath(), "syvitra-tests", Guid.NewGuid().ToString("N")));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Constants.CentralAdminRegistryKey))
            {
                key.SetValue(Constants.CentralAdministrationURL.ToUpperInvariant(), "http://localhost:8080/");
            }
        }

        /// <summary>
        /// Initializes the license store and adds a trial license, as a product's installer does.
        /// </summary>
        protected static License AddTrial(string productName, int days = 30)
        {
            if (!LicenseCollection.IsInitialized(Token))
            {
                LicenseCollection.Initialize(Token);
            }

            // A false return fails the test here, rather than later as a null from GetLicense.
            Assert.True(LicenseCollection.AddTrailLicense(productName, new Version(2, 0), new Period(days, PeriodUnit.Days), Token));
            return LicenseCollection.GetLicense(productName, Token);
        }
    }
}
