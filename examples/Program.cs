// Example: plays the part of SharePoint's setup and timer service, and of a product that calls the licence API.
using System;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using SyviTra;
using SyviTra.Common;

namespace SyviTra.Example
{
    public static class Program
    {
        private const string Token = "<TOKEN>";

        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "init":
                    // SharePoint setup writes the Central Administration URL here.
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0\WSS\"))
                    {
                        key.SetValue("CENTRALADMINISTRATIONURL", "http://127.0.0.1:8080/");
                    }

                    Console.WriteLine("License list: " + LicenseCollection.Initialize(Token));
                    return 0;
                case "trial":
                    // A product's installer adds its trial licence.
                    LicenseCollection.AddTrailLicense(args[1], new Version(args[2]), new Period(int.Parse(args[3]), PeriodUnit.Days), Token);
                    License license = LicenseCollection.GetLicense(args[1], Token);
                    Console.WriteLine("License {0}: {1} {2}, {3} {4}, expires {5}", license.Id, license.ProductName, license.KeyVersion, license.Edition, license.Status, license.Expiration);
                    return 0;
                case "timer":
                    // SharePoint's timer service runs the jobs that fall due and deletes one-time jobs after they run.
                    foreach (SPJobDefinition job in SPWebService.ContentService.JobDefinitions)
                    {
                        job.Execute(Guid.Empty);
                        Console.WriteLine("Ran {0} ({1}, {2})", job.Name, job.GetType().Name, job.Schedule);
                        if (job.Schedule is SPOneTimeSchedule)
                        {
                            job.Delete();
                        }
                    }

                    return 0;
                default:
                    Console.WriteLine("usage: SyviTra.Example.exe init | trial PRODUCT VERSION DAYS | timer");
                    return 1;
            }
        }
    }
}
