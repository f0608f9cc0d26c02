namespace SyviTra
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Security.Permissions;
    using System.Web;
    using SyviTra.Common;
    using SyviTra.DataAccess;
    using BraleTo.SharePoint.Diagnostics;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Serves as collection of License objects for SyviTra from SharePoint list.
    /// </summary>
    public class LicenseCollection : IList<License>
    {
        /// <summary>
        /// Array containing license items
        /// </summary>
        private List<License> _items;

        /// <summary>
        /// Is data already loaded
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// Delegate that gets license information
        /// </summary>
        internal GetLicenseData GetLicenseDataHandler;

        /// <summary>
        /// Delegate that holds instance to method for getting list of licenses
        /// </summary>
        /// <returns>List of licenses</returns>
        internal delegate SPListItemCollection GetLicenseData();

        /// <summary>
        /// Gets the License at the specified index.
        /// </summary>
        public License this[int index]
        {
            // Every accessor calls LoadData first, so the first use of an instance reads the whole
            // license list. The index is the position in the loaded list, not the list item ID.
            get
            {
                this.LoadData();
                return this._items[index];
            }

            set
            {
                this.LoadData();
                // Only the in-memory list changes. Nothing is written to SharePoint, and the next
                // Refresh discards the change.
                this._items[index] = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseCollection"/> class.
        /// </summary>
        public LicenseCollection()
        {
            // Instances built here read every license through GetAllLicenses on first use.
            this._items = new List<License>();
            this.GetLicenseDataHandler = this.GetAllLicenses;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseCollection"/> class.
        /// </summary>
        /// <param name="getLicenseDataHandler">getLicenseDataHandler delegate instance</param>
        internal LicenseCollection(GetLicenseData getLicenseDataHandler)
        {
            // _items stays null until LoadData replaces it, so members reached before loading must
            // not touch _items directly.
            this.GetLicenseDataHandler = getLicenseDataHandler;
        }

        /// <summary>
        /// Reloads data from source.
        /// </summary>
        /// <returns>
        /// True if succeeded otherwise false.
        /// </returns>
        /// <remarks>
        /// WARNING! Do not call this method if you have made changes in 
        /// the collection which you have not updated to the data source because
        /// all changes should be lost!
        /// </remarks>
        internal bool Refresh()
        {
            try
            {
                // Clearing the flag makes LoadData fetch again and replace _items with a new list,
                // dropping any in-memory changes.
                this._isLoaded = false;
                this.LoadData();
            }
            catch (Exception exception)
            {
                // The exception is traced and rethrown, so this method either returns true or
                // throws.
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(exception, this.GetType());
                TraceProvider.UnregisterTraceProvider();
                throw;
            }

            return true;
        }

        /// <summary>
        /// Returns a System.Collections.ObjectModel.ReadOnlyCollection(Of T) wrapper
        /// for the current collection.
        /// </summary>
        /// <returns> A System.Collections.ObjectModel.ReadOnlyCollection(Of T) wrapper
        /// for the current collection.</returns>
        public IList<License> AsReadOnly()
        {
            this.LoadData();

            // With no licenses this returns null, not an empty wrapper, so callers must check for
            // null.
            if (this._items != null && this._items.Count > 0)
            {
                // The wrapper is a view of the current _items list. In-place changes such as Sort
                // show through it, but a later Refresh assigns a new list that the wrapper does
                // not see.
                return this._items.AsReadOnly();
            }

            return null;
        }

        /// <summary>
        /// Sorts the elements in the entire System.Collections.Generic.List(Of T).
        /// </summary>
        public void Sort()
        {
            this.LoadData();
            // Uses License's default comparison, which must exist or List.Sort throws
            // InvalidOperationException. The order lasts only until the next Refresh.
            this._items.Sort();
        }

        /// <summary>
        /// Sorts the elements in a range of elements in System.Collections.Generic.List(Of
        /// T) using the specified comparer.
        /// </summary>
        /// <param name="index">The zero-based starting index of the range to sort.</param>
        /// <param name="count">The length of the range to sort.</param>
        /// <param name="comparer">The System.Collections.Generic.IComparer(Of T) implementation to use when comparing
        /// elements, or null to use the default comparer System.Collections.Generic.Comparer(Of
        /// T>.Default.</param>
        public void Sort(int index, int count, IComparer<License> comparer)
        {
            this.LoadData();
            this._items.Sort(index, count, comparer);
        }

        /// <summary>
        /// Sorts the elements in the entire System.Collections.Generic.List(Of T) using
        /// the specified comparer.
        /// </summary>
        /// <param name="comparer">The System.Collections.Generic.IComparer(Of T) implementation to use when comparing
        /// elements, or null to use the default comparer System.Collections.Generic.Comparer(Of
        /// T>.Default.</param>
        public void Sort(IComparer<License> comparer)
        {
            this.LoadData();
            this._items.Sort(comparer);
        }

        /// <summary>
        /// Sorts the elements in the entire System.Collections.Generic.List(Of T) using
        /// the specified System.Comparison(Of T).
        /// </summary>
        /// <param name="comparison">The System.Comparison(Of T) to use when comparing elements.</param>
        public void Sort(Comparison<License> comparison)
        {
            this.LoadData();
            this._items.Sort(comparison);
        }

        /// <summary>
        /// Perform Internal vaildation checks before executing AddOrUpdate method
        /// </summary>
        /// <param name="plkFileContent">a byte array with the plk file data</param>
        /// <param name="expectedProductName">Expected Product Name.</param>
        /// <param name="expectedVersion">Expected Product Version.</param>
        /// <param name="token">Token required</param>
        /// <returns>Value indicating wether license should be added or updated. ReturnMessage.AffectedId
        /// is not set.</returns>
        public static ReturnMessage CanAddOrUpdate(byte[] plkFileContent, string expectedProductName, Version expectedVersion, string token)
        {
            // The token is checked before any work. A mismatch throws InvalidTokenException rather
            // than returning a Fail message; every public entry point below follows the same rule.
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            var result = new ReturnMessage();

            // A null decoder means the bytes match no known key file format.
            KeyFileDecoder keyFileDecoder = KeyFileDecoderFactory.CreateFileDecoder(plkFileContent);
            if (keyFileDecoder == null)
            {
                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject(
                    "SyviTra", "msg_FileNotRecognized", CultureInfo.CurrentCulture);
                return result;
            }

            // Activation files get their own message before the general type check below.
            if (keyFileDecoder.KeyFileType == LicenseKeyType.Activation)
            {
                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject(
                    "SyviTra", "msg_TryingToActivate", CultureInfo.CurrentCulture);
                return result;
            }

            // Every other type, Hybrid included, counts as unrecognized here, although the
            // AddOrUpdate overloads accept Hybrid files.
            if (keyFileDecoder.KeyFileType != LicenseKeyType.Product)
            {
                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject(
                    "SyviTra", "msg_FileNotRecognized", CultureInfo.CurrentCulture);
                return result;
            }

            License newLicense;
            try
            {
                // Decoding runs only after the type checks, so a rejected type never reaches
                // Decode.
                newLicense = keyFileDecoder.Decode();
            }
            catch (InvalidDataException)
            {
                // Malformed content maps to msg_DecodeFailed, and any other failure maps to the
                // generic message. Neither exception is traced or rethrown.
                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject(
                    "SyviTra", "msg_DecodeFailed", CultureInfo.CurrentCulture);
                return result;
            }
            catch (Exception)
            {
                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject(
                    "SyviTra", "msg_UnknownErrorWithDescr", CultureInfo.CurrentCulture);
                return result;
            }

            // The name match is case-sensitive, and only the major version must agree. For
            // example, an expected 2.0 accepts a 2.3 key but rejects a 3.0 key.
            if (!newLicense.ProductName.Equals(expectedProductName) ||
                newLicense.KeyVersion.Major != expectedVersion.Major)
            {
                // If user tries to update some other product.
                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject(
                    "SyviTra", "msg_ExpectedVersionMatchFailed", CultureInfo.CurrentCulture);
                return result;
            }

            // Each lookup by name loads a new collection, which reads the whole list.
            License existingLicense = GetLicense(newLicense.ProductName);
            if (existingLicense != null)
            {
                // Only the verdict is returned. Nothing is written, and AffectedId stays unset.
                return existingLicense.CanUpdateWith(newLicense);
            }
            else
            {
                // Add means the key verified and no license of that product exists yet. Nothing is
                // stored here.
                result.Result = LicenseOperation.Add;
                result.Message = (string)HttpContext.GetGlobalResourceObject(
                    "SyviTra", "msg_KeyVerified", CultureInfo.CurrentCulture);
                return result;
            }
        }

        /// <summary>
        /// Add or Update a license, decides if application tries to add new one or update existing one and returns a value indicating the result of operation.
        /// </summary>
        /// <param name="plkFileContent">is byte array with the plk file data</param>
        /// <returns>Value indicating the result of operation.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static ReturnMessage AddOrUpdate(byte[] plkFileContent)
        {
            // The empty name lets the product name in the file choose the license, and major
            // versions are not enforced.
            return AddOrUpdate(plkFileContent, string.Empty, false);
        }

        /// <summary>
        /// Add or Update a license, decides if application tries to add new one or update existing one and returns a value indicating the result of operation.
        /// </summary>
        /// <param name="plkFileContent">is byte array with the plk file data</param>
        /// <param name="token">Token required.</param>
        /// <returns>Value indicating the result of operation.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static ReturnMessage AddOrUpdate(byte[] plkFileContent, string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            return AddOrUpdate(plkFileContent, string.Empty, false);
        }

        /// <summary>
        /// Add or update a license for the given license ID.
        /// </summary>
        /// <param name="plkFileContent">is byte array with the plk file data</param>
        /// <param name="licenseId">ID of license which will be updated.</param>
        /// <param name="enforceSameMajorVersions">major versions are enforced</param>
        /// <returns>Value indicating the result of operation.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static ReturnMessage AddOrUpdate(byte[] plkFileContent, int licenseId, bool enforceSameMajorVersions)
        {
            // Any ID from 0 up counts as given. When that license exists, the update is pinned to
            // its product and major versions are always enforced, whatever the argument says.
            if (licenseId > -1)
            {
                License license = GetLicense(licenseId);
                if (license != null)
                {
                    return AddOrUpdate(plkFileContent, license.ProductName, true);
                }
                else
                {
                    // The ID matched no license, so this behaves as if no ID had been passed.
                    return AddOrUpdate(plkFileContent, string.Empty, enforceSameMajorVersions);
                }
            }
            else
            {
                return AddOrUpdate(plkFileContent, string.Empty, enforceSameMajorVersions);
            }
        }

        /// <summary>
        /// Adds or updates a license from the plk file data.
        /// </summary>
        /// <param name="plkFileContent">is byte array with the plk file data</param>
        /// <param name="licenseName">Is used to determine the expected product name</param>
        /// <param name="enforceSameMajorVersions">major versions are enforced</param>
        /// <returns>Value indicating the result of operation.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private static ReturnMessage AddOrUpdate(byte[] plkFileContent, string licenseName, bool enforceSameMajorVersions)
        {
            // Order: decode, look up the existing license, then branch on file type. Activation
            // fails, Hybrid activates the existing license, Product adds or updates, and anything
            // else fails.
            var result = new ReturnMessage();

            KeyFileDecoder keyFileDecoder = KeyFileDecoderFactory.CreateFileDecoder(plkFileContent);
            if (keyFileDecoder == null)
            {
                // Each trace write is wrapped in its own register and unregister pair.
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug", "SyviTra.LicenseCollection.AddOrUpdate(byte[]): keyFileDecoder was null.", typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();

                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_FileNotRecognized", CultureInfo.CurrentCulture);
                return result;
            }

            License newLicense, license;
            try
            {
                newLicense = keyFileDecoder.Decode();
            }
            catch (InvalidDataException ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug", "SyviTra.LicenseCollection.AddOrUpdate(byte[]): keyFileDecoder.Decode() failed with InvalidDataException: " + ex.ToString(), typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();

                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_DecodeFailed", CultureInfo.CurrentCulture);
                return result;
            }
            catch (Exception ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug", "SyviTra.LicenseCollection.AddOrUpdate(byte[]): keyFileDecoder.Decode() failed with error: " + ex.ToString(), typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();

                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UnknownErrorWithDescr", CultureInfo.CurrentCulture);
                return result;
            }

            // The name comparison ignores case, so a key whose product name differs from
            // licenseName only in case still counts as the same product.
            if (!string.IsNullOrEmpty(licenseName))
            {
                // user tries to update a license, expected plk file contains licenseName.
                if (newLicense.ProductName.ToUpperInvariant() == licenseName.ToUpperInvariant())
                {
                    // Looks up by licenseName, not by the file's spelling, so the stored license
                    // is found even when the cases differ.
                    license = GetLicense(licenseName);
                }
                else
                {
                    // user tries to update some other product.
                    result.Result = LicenseOperation.Fail;
                    result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_TryingToUpdateOtherKey", CultureInfo.CurrentCulture);
                    return result;
                }
            }
            else
            {
                // Without a name, the file's product name must match exactly in case. A different
                // spelling finds nothing and leads to an Add.
                license = GetLicense(newLicense.ProductName);
            }

            // The type checks come after the lookup because the Hybrid branch needs the existing
            // license.
            if (keyFileDecoder.KeyFileType == LicenseKeyType.Activation)
            {
                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_TryingToActivate", CultureInfo.CurrentCulture);
                return result;
            }

            // A Hybrid file activates an existing license with the raw file bytes. Without a
            // matching license there is nothing to activate.
            if (keyFileDecoder.KeyFileType == LicenseKeyType.Hybrid)
            {
                if (license == null)
                {
                    result.Result = LicenseOperation.Fail;
                    result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_LidNotFound", CultureInfo.CurrentCulture);
                    return result;
                }

                // The activation result is returned as is, and the add and update steps below do
                // not run.
                return license.Activate(plkFileContent);
            }

            if (keyFileDecoder.KeyFileType != LicenseKeyType.Product)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug", "SyviTra.LicenseCollection.AddOrUpdate(byte[]): file not recognised, keyFileDecoder.KeyFileType != LicenseKeyType.", typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();

                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_FileNotRecognized", CultureInfo.CurrentCulture);
                return result;
            }

            // The stored license is changed only when CanUpdateWith answers Update. Any other
            // answer is returned without writing.
            if (license != null)
            {
                result = license.CanUpdateWith(newLicense, enforceSameMajorVersions);
                if (result.Result == LicenseOperation.Update)
                {
                    // Only the fields listed here are copied from the file. Others, such as Id and
                    // ProductName, keep their stored values.
                    license.CompanyName = newLicense.CompanyName;
                    license.Edition = newLicense.Edition;
                    license.Expiration = newLicense.Expiration;
                    license.OrderId = newLicense.OrderId;
                    license.Plk = newLicense.Plk;
                    license.KeyVersion = newLicense.KeyVersion;  
                    // A new key resets activation: the status returns to NotActivated and the UAN
                    // is cleared.
                    license.Status = LicenseStatus.NotActivated; 
                    license.UsedKeys = newLicense.UsedKeys;
                    license.Uan = "";
                    license.KeyUploadedDate = DateTime.Now;
                    license.Update();
                }

                return result;
            }
            else
            {
                // Status and upload time are set before Add, so the stored item carries both.
                newLicense.Status = LicenseStatus.NotActivated;
                newLicense.KeyUploadedDate = DateTime.Now;
                // A fresh collection is used only for its Add, which stores the item and sets
                // newLicense.Id to the new item ID.
                LicenseCollection lcollection = new LicenseCollection();
                int newLicenseId = 0;
                lcollection.Add(newLicense, out newLicenseId);
                // Runs after Add, once newLicense.Id holds the new item's ID.
                newLicense.UpdateInstallStatus(true,false);
                // A new license always gets the default trial period here, whatever the key file
                // carried.
                newLicense.UpdateTrialPeriod(Constants.DefaultTrialPeriod, true);

                result.Result = LicenseOperation.Add;
                result.AffectedId = newLicenseId;
                result.Message = (string)HttpContext.GetGlobalResourceObject(
                    "SyviTra", "msg_LicenseAdded", CultureInfo.CurrentCulture);
                return result;
            }
        }

        /// <summary>
        /// Add or Update a license, decides if application tries to add new one or update existing one and returns a value indicating the result of operation.
        /// Basically this function does what AddOrUpdate function does but accepts 2 more parameter for handling trial keys and handling trial and Installed keys e.g when you want to install the product from cache this function is called, will use enforceSameMajorVersions to indicate true, this function understands about
        /// hybrid trial keys as well.
        /// </summary>
        /// <param name="plkFileContent">is bye array with the plk file data</param>
        /// <param name="enforceSameMajorVersions">is used to indicate major versions should be enforced or not, e.g in case when you want to install the product from cache, you will not handle major versions but will just want to replace the current version with version that is being installed.</param>
        /// <param name="token">Token required.</param>
        /// <returns>Value indicating the result of operation.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static ReturnMessage AddOrUpdate(byte[] plkFileContent, bool enforceSameMajorVersions, string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            ////result Message to be returned.
            var result = new ReturnMessage();

            KeyFileDecoder keyFileDecoder = KeyFileDecoderFactory.CreateFileDecoder(plkFileContent);
            if (keyFileDecoder == null)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug", "SyviTra.LicenseCollection.AddOrUpdate(byte[]): keyFileDecoder was null.", typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();

                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_FileNotRecognized", CultureInfo.CurrentCulture);
                return result;
            }

            License newLicense;
            License license;
            try
            {
                newLicense = keyFileDecoder.Decode();
            }
            catch (InvalidDataException ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug", "SyviTra.LicenseCollection.AddOrUpdate(byte[]): keyFileDecoder.Decode() failed with InvalidDataException: " + ex.ToString(), typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();

                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_DecodeFailed", CultureInfo.CurrentCulture);
                return result;
            }
            catch (Exception ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug", "SyviTra.LicenseCollection.AddOrUpdate(byte[]): keyFileDecoder.Decode() failed with error: " + ex.ToString(), typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();

                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject(
                    "SyviTra", "msg_UnknownErrorWithDescr", CultureInfo.CurrentCulture);
                return result;
            }

            // Always looks up by the file's product name with exact case. This overload cannot
            // target a license by ID.
            license = GetLicense(newLicense.ProductName);

            if (keyFileDecoder.KeyFileType == LicenseKeyType.Activation)
            {
                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject(
                    "SyviTra", "msg_TryingToActivate", CultureInfo.CurrentCulture);
                return result;
            }

            if (keyFileDecoder.KeyFileType == LicenseKeyType.Hybrid)
            {
                if (license == null)
                {
                    result.Result = LicenseOperation.Fail;
                    result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_LidNotFound", CultureInfo.CurrentCulture);
                    return result;
                }

                return license.Activate(plkFileContent);
            }

            if (keyFileDecoder.KeyFileType != LicenseKeyType.Product)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug", "SyviTra.LicenseCollection.AddOrUpdate(byte[]): file not recognised, keyFileDecoder.KeyFileType != LicenseKeyType.", typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();

                result.Result = LicenseOperation.Fail;
                result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_FileNotRecognized", CultureInfo.CurrentCulture);
                return result;
            }

            if (license != null)
            {
                // enforceSameMajorVersions goes to CanUpdateWith unchanged. The field copy below
                // matches the private overload.
                result = license.CanUpdateWith(newLicense, enforceSameMajorVersions);
                if (result.Result == LicenseOperation.Update)
                {
                    license.CompanyName = newLicense.CompanyName;
                    license.Edition = newLicense.Edition;
                    license.Expiration = newLicense.Expiration;
                    license.OrderId = newLicense.OrderId;
                    license.Plk = newLicense.Plk;
                    license.KeyVersion = newLicense.KeyVersion;
                    license.Status = LicenseStatus.NotActivated;  
                    license.UsedKeys = newLicense.UsedKeys;
                    license.Uan = "";
                    license.KeyUploadedDate = DateTime.Now;
                    license.Update();
                }

                return result;
            }
            else
            {
                newLicense.Status = LicenseStatus.NotActivated;
                newLicense.KeyUploadedDate = DateTime.Now;

                LicenseCollection lcollection = new LicenseCollection();
                int newLicenseId = 0;
                lcollection.Add(newLicense, out newLicenseId);
                // Unlike the private overload, this path does not call UpdateInstallStatus after
                // adding.
                newLicense.UpdateTrialPeriod(Constants.DefaultTrialPeriod, true);

                result.Result = LicenseOperation.Add;
                result.AffectedId = newLicenseId;
                result.Message = (string)HttpContext.GetGlobalResourceObject(
                    "SyviTra", "msg_LicenseAdded", CultureInfo.CurrentCulture);
                return result;
            }
        }

        /// <summary>
        /// This function is called by external managment api which adds trial keys. 
        /// </summary>
        /// <param name="productName">Name of the product for which trial license is to be added</param>
        /// <param name="keyVersion">Key version required.</param>
        /// <param name="period">Expiry time, this will decide when your license will expire.</param>
        /// <param name="token">Token required.</param>
        /// <returns>Value indicating true in case of success else false</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static bool AddTrailLicense(string productName, Version keyVersion, Period period, string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            // A period longer than MaximumTrialTimeSpan throws InvalidDataException instead of
            // returning false. A period exactly equal to the maximum is accepted.
            if (period.ToTimeSpan() > Constants.MaximumTrialTimeSpan)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug", "SyviTra.LicenseCollection.AddTrailLicense(string, Version, Period): Trial period(" + period.ToString() + ") was more than maximum trial period allowed.", typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();

                throw new InvalidDataException((string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_CannotAddTrial", CultureInfo.CurrentCulture));
            }

            // No existing license is looked up by product name, so each call stores a new item.
            License license = new License();

            license.ProductName = productName;
            license.KeyVersion= keyVersion;
            // Expiration counts from the current time, so the trial always starts at the moment of
            // this call.
            license.Expiration = new System.Nullable<DateTime>(period.AddToDate(DateTime.Now));
            license.TrialPeriod = period;
            license.KeyUploadedDate = DateTime.Now;

            // ProductVersion starts out equal to the key version.
            license.ProductVersion = keyVersion;
            license.Status = LicenseStatus.NotActivated;
            license.Edition = LicenseEdition.Trial;
            license.IsProductUninstalled = false;
            LicenseCollection licenseColl = new LicenseCollection();
            int licenceId = -1;
            
            licenseColl.Add(license, out licenceId);
            if (license.TrialPeriod != null)
            {
                license.UpdateTrialPeriod(license.TrialPeriod, true);
            }
            else
            {
                license.UpdateTrialPeriod(Constants.DefaultTrialPeriod, true);
            }

            // Success is judged by a positive new ID. UpdateTrialPeriod has already run either
            // way.
            if (licenceId > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the License and returns all data of that one particular object/container ID over here is LicenseInformation.
        /// </summary>
        /// <param name="id">License identification.</param>
        /// <returns>License or null</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static License GetLicense(int id)
        {
            // Returns null when no list item has this ID.
            SPListItem item = LicenseData.Instance.GetLicenseItem(id);
            if (item != null)
            {
                return LicenseDataMapper.GetMappedData(item);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the License and returns all data of that one particular object/container ID over here is LicenseInformation.
        /// </summary>
        /// <param name="id">License identification.</param>
        /// <param name="token">Token required.</param>
        /// <returns>License or null</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static License GetLicense(int id, string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            return GetLicense(id);
        }

        /// <summary>
        /// Gets one particular object.
        /// </summary>
        /// <param name="productName">Product name.</param>
        /// <returns>License or null</returns>
        internal static License GetLicense(string productName)
        {
            // Each call builds a new collection and reads the whole list. The match is exact in
            // case, and the first match wins, so any later duplicates are never returned.
            LicenseCollection lc = new LicenseCollection();
            if (lc.Count == 0)
            {
                return null;
            }
            
            foreach (License lic in lc)
            {
                if (lic.ProductName.Equals(productName))
                {
                    return lic;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets one particular object.
        /// </summary>
        /// <param name="productName">Product name.</param>
        /// <param name="token">Token for accessing this method.</param>
        /// <returns>License or null</returns>
        public static License GetLicense(string productName, string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            return GetLicense(productName);
        }

        /// <summary>
        /// Gets the .plk license from cache on the disk.
        /// </summary> 
        /// <param name="productName">Name of the product for which license has to be fetched.</param>  
        /// <param name="token">Token to be used to validate caller.</param>
        /// <returns>License</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static License ReadLicenseFromHive(string productName, string token)
        {
           if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            // Reads the cached file on disk, not the SharePoint list, so the result can differ
            // from GetLicense.
            return LicenseDataFileIO.ReadLicenseData(productName);
        }

        /// <summary>
        /// Gets the .plk license last upadated time.
        /// </summary> 
        /// <param name="productName">Name of the product for which license has to be fetched.</param>  
        /// <param name="token">Token to be used to validate caller.</param>
        /// <returns>Last updated time.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static DateTime GetLicenseLastUpdatedTime(string productName, string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            return LicenseDataFileIO.GetLicenseLastUpdatedTime(productName);
        }

        /// <summary>
        /// Check Whether timer job is running or not.
        /// </summary>
        /// <param name="token">Token required.</param>
        /// <returns>Timer job definition, or null if it is not present.</returns>
         [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
         [CLSCompliant(false)]
        public static SPJobDefinition IsJobRunning(string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(TraceSeverity.Verbose, "Entered   IsTimerServicePresent", typeof(LicenseCollection));
            TraceProvider.UnregisterTraceProvider();

            // ContentService can be null, and then null is returned. Only Name is matched here,
            // while InitializeJob and DeleteJob also match on Title.
            SPWebService webservice = SPWebService.ContentService;
            if (webservice != null)
            {
                foreach (SPJobDefinition jobDef in webservice.JobDefinitions)
                {
                    if (jobDef.Name == Constants.TimerServiceName)
                    {
                        TraceProvider.RegisterTraceProvider();
                        TraceProvider.WriteTrace(TraceSeverity.Verbose, "Debug", "SyviTra.LicenseCollection.IsJobRunning() Got the service   IsTimerServicePresent", typeof(LicenseCollection));
                        TraceProvider.UnregisterTraceProvider();
                        // Returns the job definition itself. It does not show whether the job is
                        // running at that moment.
                        return jobDef;
                    }
                }
            }

             TraceProvider.RegisterTraceProvider();
             TraceProvider.WriteTrace(TraceSeverity.Verbose, "service not present  IsTimerServicePresent", typeof(LicenseCollection));
             TraceProvider.UnregisterTraceProvider();

            return null;    
        }

        /// <summary>
        /// Initialize job for timer.
        /// </summary>
        internal static void InitializeJob()
        {
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(TraceSeverity.Verbose, "Entered  CreateTimerJobdefinition", typeof(LicenseCollection));
            TraceProvider.UnregisterTraceProvider();

            try
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Entered to Create Timer Job", typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();
                SPWebService webservice = SPWebService.ContentService;
                if (webservice != null)
                {
                    // Existing definitions with the same name or title are deleted first, so only
                    // the job created below remains.
                    foreach (SPJobDefinition jobDef in webservice.JobDefinitions)
                    {
                        if (jobDef.Name == Constants.TimerServiceName || jobDef.Title == Constants.TimerServiceName)
                        {
                            TraceProvider.RegisterTraceProvider();
                            TraceProvider.WriteTrace(TraceSeverity.Verbose, "TimerJob Deleted", typeof(LicenseCollection));
                            TraceProvider.UnregisterTraceProvider();
                            jobDef.Delete();
                        }
                    }
                }

                // SPJobLockType.None takes no lock, so the job runs on every server where the
                // content service is provisioned.
                LicenseVerifierJob job = new LicenseVerifierJob(Constants.TimerServiceName, webservice, null, SPJobLockType.None);
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "SPWebService : " + webservice.TypeName, typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();

                // The window runs from 00:00:00 to 00:05:59. The timer service starts the job at
                // some point inside it each day.
                SPDailySchedule schedule = new SPDailySchedule();
                schedule.BeginSecond = 0;
                schedule.EndSecond = 59;
                schedule.BeginMinute = 0;
                schedule.EndMinute = 5;
                schedule.BeginHour = 0;
                schedule.EndHour = 0;  // job runs at 00:00 AM (12:00AM)
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Daily Schedule TimerJob", typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();
                job.Schedule = schedule;
                job.Update();
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "TimerJob Updated", typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();
                
            }
            catch (Exception ex)
            {
                // Failures are traced and swallowed, so Initialize still returns the list ID when
                // the job could not be created.
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();
            }
        }

        /// <summary>
        /// Delete job for timer.
        /// </summary>
        /// <param name="token">Token passed to call this function.</param>
        /// <returns>Operation status</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static bool DeleteJob(string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            try
            {
                SPWebService webservice = SPWebService.ContentService;
                if (webservice != null)
                {
                    // Deletes only the first definition that matches by name or title, then
                    // returns true. Returns false when none matches or ContentService is null.
                    foreach (SPJobDefinition jobDef in webservice.JobDefinitions)
                    {
                        if (jobDef.Name == Constants.TimerServiceName || jobDef.Title == Constants.TimerServiceName)
                        {
                            jobDef.Delete();
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
                throw;
            }           
        }        

        /// <summary>
        /// Initialize and create license store.
        /// </summary>
        /// <param name="token">Token to be used to validate the caller.</param>
        /// <returns>GUID of the list.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static string Initialize(string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(TraceSeverity.Verbose, "Entred  CreateList", typeof(LicenseCollection));

            // The list lives on the web opened from the Central Administration URL stored in the
            // registry.
            string configUrl = SyviTra.Common.General.ReadRegistry(Constants.CentralAdministrationURL);
            TraceProvider.WriteTrace(TraceSeverity.Verbose, "Got the url " + configUrl + "  CreateList", typeof(LicenseCollection));
            SPList licenseList = null;
            string ReturnValue = "";
            using (SPSite site = new SPSite(configUrl))
            {
                using (SPWeb opensite = site.OpenWeb())
                {
                    if (opensite != null)
                    {
                        // Only the URL is carried into the elevated block, which opens its own
                        // SPSite. Objects opened before elevation keep the caller's rights.
                        string UrlofSPWeb = opensite.Url;

                        SPSecurity.RunWithElevatedPrivileges(delegate()
                                {
                                    using (SPSite SiteColInstalled = new SPSite(UrlofSPWeb))
                                    {
                                        using (SPWeb WebSiteOnWhichListIsInst = SiteColInstalled.OpenWeb())
                                        {
                                            if (WebSiteOnWhichListIsInst != null)
                                            {
                                                // Lets list and field changes go through without the
                                                // request's form digest check, for example on GET
                                                // requests.
                                                WebSiteOnWhichListIsInst.AllowUnsafeUpdates = true;
                                                try
                                                {
                                                    TraceProvider.WriteTrace(TraceSeverity.Verbose, "Checking for list  CreateList", typeof(LicenseCollection));
                                                    // The title indexer throws ArgumentException when no
                                                    // list has this title. The catch below relies on
                                                    // that to create the list.
                                                    licenseList = WebSiteOnWhichListIsInst.Lists[Constants.LicenseListName];
                                                    TraceProvider.WriteTrace(TraceSeverity.Verbose, "list present  CreateList", typeof(LicenseCollection));
                                                    // For an existing list, only the columns that are
                                                    // missing get added.
                                                    ReturnValue = licenseList.ID.ToString();
                                                    UpdateAllColumns(ref licenseList);
                                                }
                                                catch (ArgumentException)
                                                {
                                                    Guid listGUID = WebSiteOnWhichListIsInst.Lists.Add(Constants.LicenseListName, "", SPListTemplateType.GenericList);
                                                    licenseList = WebSiteOnWhichListIsInst.Lists[listGUID];
                                                    // Hidden lists do not appear in site navigation or
                                                    // in the site's list of lists.
                                                    licenseList.Hidden = true;
                                                    UpdateAllColumns(ref licenseList);
                                                    licenseList.Update();
                                                    ReturnValue = licenseList.ID.ToString();
                                                }
                                            }
                                            else
                                            {
                                                throw new Exception("Site is null UrlofSPWeb : " + UrlofSPWeb);
                                            }
                                        }
                                    }
                                });
                    }
                }
            }

            // The timer job is recreated on every call, even when the list already existed.
            InitializeJob();
            TraceProvider.UnregisterTraceProvider();
            return ReturnValue;
        }

        /// <summary>
        /// Check if license list is already created.
        /// </summary>
        /// <param name="token">Token required to access this.</param>
        /// <returns>Wether list is there or not.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static bool IsInitialized(string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            SPList licenseList = LicenseData.Instance.GetLicenseList();
            // The list counts as initialized only with every column from GetAllColumnNames. A list
            // missing one column returns false until Initialize adds it.
            if (licenseList != null && CheckAllColumnsPresent(licenseList))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the license list column definitions (name, type, required).
        /// </summary>
        /// <returns>Column definitions.</returns>
        internal static string[,] GetAllColumnNames()
        {
            // Each row is {column name, SPFieldType member name, required flag}. The type must
            // parse as an SPFieldType name and the flag as a Boolean, or UpdateAllColumns throws.
            // A new row is added to the list on the next Initialize, and IsInitialized returns
            // false until then.
            string[,] ListColumnNamesGroups = 
            {
                {
                    Constants.ListColumnAlgorithm, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnCompanyName, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnEdition, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnExpiration, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnLastVerifiedTimestamp, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnOrderId, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnPlk, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnProductName, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnKeyVersion, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnRemarks, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnStatus, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnUsedKeys, Constants.ListColumnTypeMultiline, "false"
                },                
                {
                    Constants.ListColumnIsProductUninstalled, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnUan, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnPLKUploadedDate, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnTrialPeriod, Constants.ListColumnTypeText, "false"
                },
                {
                    Constants.ListColumnProductVersion, Constants.ListColumnTypeText, "false"
                }
            };

            return ListColumnNamesGroups;
        }

        /// <summary>
        /// Check for license manager in use or uninstalled.
        /// </summary>
        /// <param name="token">Token required.</param>
        /// <returns>License manager in use or not.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public static bool IsLicenseManagerInUse(string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            bool isInUse = false;
            SPListItemCollection licenseList = LicenseData.Instance.GetAllLicenseItems();
            foreach (SPListItem item in licenseList)
            {
                // Each item's uninstalled flag is stored encrypted. One item that is not marked
                // uninstalled is enough. An empty stored value decrypts to empty text, which
                // Convert.ToBoolean rejects with FormatException.
                if (!Convert.ToBoolean(
                    Cryptography.Decrypt(
                        item[Constants.ListColumnIsProductUninstalled].ToString()), CultureInfo.InvariantCulture))
                {
                    isInUse = true;
                    break;
                }                
            }

            return isInUse;
        }

        /// <summary>
        /// Verifies the .plk file content byte array
        /// </summary>
        /// <param name="plkFileContent">.plk file content</param>
        /// <param name="expectedProductName">expectedProductName</param>
        /// <param name="expectedVersion">expectedVersion</param>
        /// <param name="token">Token</param>
        /// <returns>true if verification is successful else false</returns>
        public static bool VerifyPlkFile(byte[] plkFileContent, string expectedProductName, Version expectedVersion, string token)
        {
            if (token != Constants.Token)
            {
                throw new InvalidTokenException(Constants.InvalidTokenMessage);
            }

            try
            {
                KeyFileDecoder keyFileDecoder = KeyFileDecoderFactory.CreateFileDecoder(plkFileContent);
                // Only Product key files can pass. Inside the try, every exception becomes false;
                // only the token check above throws.
                if (keyFileDecoder == null || keyFileDecoder.KeyFileType == LicenseKeyType.Activation || keyFileDecoder.KeyFileType != LicenseKeyType.Product)
                {
                    return false;
                }

                License license = keyFileDecoder.Decode();                
                if (license != null)
                {
                    // Same rule as CanAddOrUpdate: the product name must match exactly in case,
                    // and the major versions must be equal.
                    if (!(expectedVersion.Major == license.KeyVersion.Major && expectedProductName.Equals(license.ProductName)))
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Function to update all columns.
        /// </summary>
        /// <param name="licenseList">License list object.</param>
        private static void UpdateAllColumns(ref SPList licenseList)
        {
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(TraceSeverity.Verbose, "Entered UpdateColumns", typeof(LicenseCollection));
            try
            {
                if (licenseList != null)
                {
                    string[,] ArrayOfColumnNames = GetAllColumnNames();

                    TraceProvider.WriteTrace(TraceSeverity.Verbose, "ArrayOfColumnNames Count = : " + ArrayOfColumnNames.GetLength(0), typeof(LicenseCollection));
                    for (int ctr = 0; ctr < ArrayOfColumnNames.GetLength(0); ctr++)
                    {
                        // Only missing fields are added. An existing field keeps its type and
                        // required flag even if its row here has changed.
                        if (!licenseList.Fields.ContainsField(ArrayOfColumnNames[ctr, 0]))
                        {
                            TraceProvider.WriteTrace(TraceSeverity.Verbose, "Field Not present  : " + ArrayOfColumnNames[ctr, 0], typeof(LicenseCollection));
                            licenseList.Fields.Add(
                                ArrayOfColumnNames[ctr, 0],
                                ConvertToSPFieldType(ArrayOfColumnNames[ctr, 1]),
                                Convert.ToBoolean(ArrayOfColumnNames[ctr, 2], CultureInfo.CurrentCulture));
                        }
                    }
                    // One Update commits all added fields. It runs even when nothing was added.
                    licenseList.Update();
                    TraceProvider.WriteTrace(TraceSeverity.Verbose, "Updated columns UpdateColumns", typeof(LicenseCollection));
                }
            }
            catch (Exception ex)
            {
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "Exception : " + ex.ToString(), typeof(LicenseCollection));
                throw;
            }

            TraceProvider.WriteTrace(TraceSeverity.Verbose, "Updated leaving  UpdateColumns", typeof(LicenseCollection));
            TraceProvider.UnregisterTraceProvider();
       }

        /// <summary>
        /// Converts string to SPFieldType.
        /// </summary>
        /// <param name="FieldType">Field type.</param>
        /// <returns>Converted SPFieldType</returns>
        private static SPFieldType ConvertToSPFieldType(string FieldType)
        {
            // Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
            // not an SPFieldType member.
            return (SPFieldType)Enum.Parse(typeof(SPFieldType), FieldType);
        }

        /// <summary>
        /// Check for columns.
        /// </summary>
        /// <param name="licenseList">License list object.</param>
        /// <returns>All columns present or not.</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private static bool CheckAllColumnsPresent(SPList licenseList)
        {
            // A null list or any exception counts as columns missing.
            try
            {
                if (licenseList != null)
                {
                    string[,] ArrayOfColumnNames = GetAllColumnNames();

                    for (int ctr = 0; ctr < ArrayOfColumnNames.GetLength(0); ctr++)
                    {
                        if (!licenseList.Fields.ContainsField(ArrayOfColumnNames[ctr, 0]))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        #region VERY_IMPORTANT_DO_NOT_USE_THIS_DIRECTLY
#pragma warning disable 1591

        /// <summary>
        /// Gets the new index of the License.
        /// </summary>
        /// <param name="item">License object.</param>
        /// <returns>New index</returns>
        public int IndexOf(License item)
        {
            // Matching uses License.Equals, so a License from another collection instance is found
            // only if Equals treats the two as equal.
            this.LoadData();
            return this._items.IndexOf(item);
        }

        /// <summary>
        /// This method does not do what list interface specifies. You cannot use 
        /// this method to insert object to the collection because LicenseCollection
        /// does not handle modifying DB according to changes in collection automatically.
        /// </summary>
        /// <param name="index">Zero based index.</param>
        /// <param name="item">License object.</param>
        /// <seealso cref="Add"/>
        public void Insert(int index, License item)
        {
            this.LoadData();

            // The insert is lost on the next Refresh.
            this._items.Insert(index, item);
        }

        /// <summary>
        /// This method does not do what list interface specifies. You cannot use 
        /// this method to remove object from the collection because LicenseCollection
        /// does not handle modifying DB according to changes in collection automatically.
        /// </summary>
        /// <param name="index">Zero based index.</param>
        /// <seealso cref="Remove"/>
        public void RemoveAt(int index)
        {
            this.LoadData();

            // The removal is lost on the next Refresh.
            this._items.RemoveAt(index);
        }
#pragma warning restore 1591
        #endregion

        #region ICollection Members

        /// <summary>
        /// This method does not do what list interface specifies. You cannot use 
        /// this method to add object to the collection because LicenseCollection
        /// does not handle modifying DB according to changes in collection automatically.
        /// </summary>
        /// <param name="item">License object.</param>
        /// <seealso cref="Insert"/>
        public void Add(License item)
        {
            // Always throws, so adding through IList or ICollection fails. New licenses go through
            // AddOrUpdate or AddTrailLicense.
            throw new NotImplementedException((string)HttpContext.GetGlobalResourceObject("SyviTra", 
                "msg_UseDifferentMethodToAdd", CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Supporting method to register a new license.
        /// </summary>
        /// <param name="item">License object.</param>
        /// <param name="newItemId">Generated Id.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private void Add(License item, out int newItemId)
        {
            // The list item is written first, then its ID is copied to the license, then the
            // license joins _items. No LoadData runs here, so on an unloaded collection the first
            // load replaces _items with the stored list.
            newItemId =
                LicenseData.Instance.AddListItem(item.ToDictionary());
            item.Id = newItemId;

            this._items.Add(item);
        }

        /// <summary>
        /// Removes all elements from the System.Collections.Generic.ICollection(Of T).
        /// </summary>
        public void Clear()
        {
            this.LoadData();
            // Only the in-memory list is emptied. No list items are deleted.
            this._items.Clear();
        }

        /// <summary>
        /// Determines whether the System.Collections.Generic.ICollection(Of T) contains
        /// a specific value.
        /// </summary>
        /// <param name="item">License object.</param>
        /// <returns>
        /// true if item is found in the System.Collections.Generic.ICollection(Of 
        /// T) otherwise false.
        /// </returns>
        public bool Contains(License item)
        {
            this.LoadData();
            return this._items.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the System.Collections.Generic.ICollection(Of T)
        /// to an System.Array, starting at a particular System.Array index.
        /// </summary>
        /// <param name="array">The one-dimensional System.Array that is the destination 
        /// of the elements copied from System.Collections.Generic.ICollection(Of
        /// T). The System.Array must have zero-based indexing. </param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins. </param>
        public void CopyTo(License[] array, int arrayIndex)
        {
            this.LoadData();
            this._items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the System.Collections.Generic.ICollection(Of
        /// T). 
        /// </summary>
        public int Count
        {
            get
            {
                this.LoadData();
                // The null check covers a mapper that returned null; in that case the count is 0.
                if (this._items != null)
                {
                    return this._items.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the System.Collections.Generic.ICollection(Of
        /// T) is read-only. 
        /// </summary>
        public bool IsReadOnly
        {
            // Reports false even though changes made through the collection are not stored.
            get { return false; }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the System.Collections.Generic.ICollection(Of
        /// T).
        /// </summary>
        /// <param name="item">License to remove.</param>
        /// <returns>true if item was successfully removed from the System.Collections.Generic.ICollection(Of
        /// T); otherwise, false. This method also returns false if item is not found
        /// in the original System.Collections.Generic.ICollection(Of T). </returns>
        public bool Remove(License item)
        {
            // On an unloaded collection this returns false without loading.
            if (!_isLoaded)
            {
                return false;
            }

            if (this._items.Remove(item))
            {
                return true;
            }

            // When the item is not in memory, the list is reloaded once and the removal retried.
            // Any in-memory changes are dropped, and a failed reload throws.
            this.Refresh();
            return this._items.Remove(item);
        }
        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A System.Collections.Generic.IEnumerator(Of T)that can be used to iterate through the collection.</returns>
        public IEnumerator<License> GetEnumerator()
        {
            // Always call LoadData before doing anything with internal data.
            this.LoadData();
            // If the mapper returned null, this returns null instead of an empty enumerator.
            if (this._items != null)
            {
                return this._items.GetEnumerator();
            }

            return null;
        }
        #endregion

        #region IEnumerable Members
        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An System.Collections.IEnumerator object that can be used to iterate through
        /// the collection.
        /// </returns>
        System.Collections.IEnumerator
            System.Collections.IEnumerable.GetEnumerator()
        {
            // Always call LoadData before doing anything with internal data.
            this.LoadData();
            return this._items.GetEnumerator();
        }
        #endregion ////IEnumerable Members

        #region Data retrieval
        /// <summary>
        /// Loads data and merges it to data array.
        /// </summary>
        private void LoadData()
        {
            // Loads once per instance, so later changes to the list are not seen until Refresh.
            // The mapped result replaces _items entirely.
            if (!this._isLoaded)
            {
                SPListItemCollection items = this.GetLicenseDataHandler();

                this._items = LicenseDataMapper.GetMappedData(items);

                this._isLoaded = true;
            }
        }

        /// <summary>
        /// Get all licenses fromt the table.
        /// </summary>
        /// <returns>SharePoint item</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private SPListItemCollection GetAllLicenses()
        {
            // Instance method so that the default constructor can bind it to
            // GetLicenseDataHandler.
            return LicenseData.Instance.GetAllLicenseItems();
        }
        #endregion
    }
}
