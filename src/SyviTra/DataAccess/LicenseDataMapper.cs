/*
 * Turns items of a SharePoint list, whose columns other than the ID hold encrypted text, into
 * License objects. Each column is read through ReadValue, which decrypts it, and the text is then
 * parsed into the property's type by Converter, Version, bool.TryParse or Period. The collection
 * overload maps the items one by one in enumeration order and gives an empty list for null.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using SyviTra.Common;

namespace SyviTra.DataAccess
{
    /// <summary>
    /// Maps the encrypted items of the license list to License objects.
    /// </summary>
    internal static class LicenseDataMapper
    {
        #region Methods
        /// <summary>
        /// Maps a license list item to a License.
        /// </summary>
        /// <param name="item">The list item.</param>
        /// <returns>The license the item holds.</returns>
        internal static License GetMappedData(SPListItem item)
        {
            License license = new License();
            // The ID column is not decrypted: it is unboxed straight to int, so it must hold an
            // int.
            license.Id = (int)item[Constants.ListColumnID];
            license.ProductName = ReadValue(item, Constants.ListColumnProductName);
            license.Edition = Converter.ConvertIntStringToLicenseEdition(ReadValue(item, Constants.ListColumnEdition));
            license.KeyVersion = ReadVersion(item, Constants.ListColumnKeyVersion);
            license.Plk = ReadValue(item, Constants.ListColumnPlk);
            license.Uan = ReadValue(item, Constants.ListColumnUan);
            license.Expiration = Converter.ConvertUKDateStringToNullableLocalDate(ReadValue(item, Constants.ListColumnExpiration));
            license.Status = Converter.ConvertIntStringToLicenseStatus(ReadValue(item, Constants.ListColumnStatus));
            license.GenerationAlgorithm = ReadValue(item, Constants.ListColumnAlgorithm);
            license.Remarks = ReadValue(item, Constants.ListColumnRemarks);
            license.CompanyName = ReadValue(item, Constants.ListColumnCompanyName);
            license.LastVerifiedTimestamp = Converter.ConvertUKDateStringToNullableLocalDate(ReadValue(item, Constants.ListColumnLastVerifiedTimestamp));
            license.OrderId = ReadValue(item, Constants.ListColumnOrderId);
            license.UsedKeys = ReadValue(item, Constants.ListColumnUsedKeys);
            bool isProductUninstalled;
            // TryParse leaves false for empty or unparsable text, so a missing column reads as a
            // product that is not uninstalled.
            bool.TryParse(ReadValue(item, Constants.ListColumnIsProductUninstalled), out isProductUninstalled);
            license.IsProductUninstalled = isProductUninstalled;
            license.KeyUploadedDate = Converter.ConvertUKDateStringToNullableLocalDate(ReadValue(item, Constants.ListColumnPLKUploadedDate));
            string trialPeriod = ReadValue(item, Constants.ListColumnTrialPeriod);
            // An empty column gives no trial period; any other text must have the "30 Days" form
            // that Period(string) splits on the space.
            license.TrialPeriod = string.IsNullOrEmpty(trialPeriod) ? null : new Period(trialPeriod);
            license.ProductVersion = ReadVersion(item, Constants.ListColumnProductVersion);
            return license;
        }

        /// <summary>
        /// Maps license list items to Licenses.
        /// </summary>
        /// <param name="items">The list items, or null.</param>
        /// <returns>The licenses the items hold; empty for null.</returns>
        internal static List<License> GetMappedData(SPListItemCollection items)
        {
            List<License> licenses = new List<License>();
            if (items != null)
            {
                foreach (SPListItem item in items)
                {
                    licenses.Add(GetMappedData(item));
                }
            }

            return licenses;
        }

        private static string ReadValue(SPListItem item, string field)
        {
            // A null column gives empty text without calling Decrypt; any other value is converted
            // to its string and then decrypted.
            return item[field] == null ? string.Empty : Cryptography.Decrypt(item[field].ToString());
        }

        private static Version ReadVersion(SPListItem item, string field)
        {
            string version = ReadValue(item, field);
            // Empty text gives new Version(), that is 0.0; other text is parsed by Version, which
            // throws on text such as "abc".
            return string.IsNullOrEmpty(version) ? new Version() : new Version(version);
        }
        #endregion
    }
}
