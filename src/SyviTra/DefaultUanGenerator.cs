/*
 * Configures a KeyGenerator subclass for UAN keys and builds their input strings. Both
 * constructors fix the seed and raise the minimum key-part length to 7, while
 * GetDefaultUanParameters returns a four-item list, usable as the ICollection the second
 * constructor takes, built from the count given by LicenseData.FindWfeServerCount, the license's
 * key version and product name, and the farm id.
 */
using System.Collections.Generic;

using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;

using SyviTra.Common;
using SyviTra.DataAccess;

namespace SyviTra
{
    internal class DefaultUanGenerator : KeyGenerator
    {
        #region Constructors

        public DefaultUanGenerator()
        {
            // Changing the seed or the part length changes every key this class produces; 7 splits
            // each part into 3 digits for the weight and 4 for the difference.
            this.Seed = 0x1062;
            this.MinimumKeyPartCharacters = 7;
        }

        public DefaultUanGenerator(ICollection<string> keyParameters)
            : base(keyParameters)
        {
            this.Seed = 0x1062;
            this.MinimumKeyPartCharacters = 7;
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Exposes the base class's protected collection publicly.
        /// </summary>
        public ICollection<string> Parameters
        {
            get
            {
                return base.Parameters;
            }
        }
        #endregion Public Properties
        
        #region Static Internal Method
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static List<string> GetDefaultUanParameters(License license)
        {
            BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
            BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(TraceSeverity.Verbose, "Default Uan Parameters", typeof(LicenseCollection));

            int WFECount = LicenseData.FindWfeServerCount();
            List<string> plkElements = new List<string>();
            // Example: a count of 2 and key version 3.1 give majVer "2+3" and items "2+3+2",
            // "2+3+3" and "2+3+" followed by the product name. KeyGenerator weighs only lowercase
            // letters and digits 1-9, so '+' and uppercase letters add nothing.
            string majVer = WFECount + "+" + license.KeyVersion.Major;
            plkElements.Add(majVer + "+" + WFECount);
            plkElements.Add(majVer + "+" + license.KeyVersion.Major);
            plkElements.Add(majVer + "+" + license.ProductName);
            plkElements.Add(LicenseData.GetFarmId());

            BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(TraceSeverity.Verbose, "plkElements[0] =  " + plkElements[0], typeof(DefaultUanGenerator));
            BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(TraceSeverity.Verbose, "plkElements[1] =  " + plkElements[1], typeof(DefaultUanGenerator));
            BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(TraceSeverity.Verbose, "plkElements[2] =  " + plkElements[2], typeof(DefaultUanGenerator));
            BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(TraceSeverity.Verbose, "plkElements[3] =  " + plkElements[3], typeof(DefaultUanGenerator));

            BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
            return plkElements;
        }
        #endregion Static Internal Method
    }
}
