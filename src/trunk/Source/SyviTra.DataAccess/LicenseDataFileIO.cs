/*
 * Copies license records between a SharePoint list and one encrypted file per product.
 * WriteLicenseData walks every item that LicenseData returns and flattens each into one delimited
 * string with ConvertLicenseToString. It then encrypts that string and writes it to the path
 * GetFilePath builds from the decrypted product name. ReadLicenseData does the reverse: it reads
 * the file at that same path, decrypts it and rebuilds a License with TryParseStringToLicense,
 * which reads the seventeen fields by position in the order the writer emits them. GetFilePath is
 * shared by all three entry points and creates the data folder when it is missing, so even a read
 * can create a directory.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Permissions;
using SyviTra.Common;
using System.Web;

namespace SyviTra.DataAccess
{
    internal static class LicenseDataFileIO
    {
        /// <summary>
        /// The LinkDemand for unmanaged code applies to the immediate caller, and every member here
        /// carries it, so a caller must itself hold that permission.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static void WriteLicenseData()
        {
            Microsoft.SharePoint.SPListItemCollection licenseItems = LicenseData.Instance.GetAllLicenseItems();

            foreach (Microsoft.SharePoint.SPListItem licenseItem in licenseItems)
            {
                // The product name column is stored encrypted and has to be decrypted before it
                // can serve as the file name. Two items with the same product name map to one
                // file, and the one written later replaces the earlier.
                string productName = Cryptography.Decrypt(licenseItem[Constants.ListColumnProductName].ToString());
                string path = GetFilePath(productName);
                string contentBeforeEncryption = ConvertLicenseToString(licenseItem, Constants.LicenseFileContentDelimiter, Constants.LicenseFileContentDelimiterEscape);
                string encryptedContent = Cryptography.Encrypt(contentBeforeEncryption);

                // WriteAllText creates the file or overwrites it whole, so the file always holds
                // only the latest snapshot of that item.
                File.WriteAllText(path, encryptedContent);
            }
            
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static License ReadLicenseData(string productName)
        {
            string path = GetFilePath(productName);

            // A missing file is reported by the exception below, not by a null return; a null
            // return means only that the field count did not match.
            if (File.Exists(path))
            {
                string encryptedContent = File.ReadAllText(path);
                string decryptedContent = Cryptography.Decrypt(encryptedContent);
                License license;
                // Decryption must happen before parsing, because the delimiters exist only in the
                // plain text.
                if (!TryParseStringToLicense(decryptedContent, Constants.LicenseFileContentDelimiter, Constants.LicenseFileContentDelimiterEscape, out license))
                {
                    license = null;
                }

                return license;
            }

            throw new FileNotFoundException("Could not find the license file.");

        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static DateTime GetLicenseLastUpdatedTime(string productName)
        {
            string path = GetFilePath(productName);

            // There is no existence check here. For a missing file, FileInfo returns its fixed
            // default time instead of throwing.
            FileInfo fi = new FileInfo(path);
            return fi.LastWriteTime;
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private static string GetFilePath(string productName)
        {
            // The file lives under the SharePoint setup path TEMPLATE\LAYOUTS, in a subfolder
            // named by Constants.SyviTra. For product "Foo" the result is that folder plus
            // "\Foo.lic", with the name used as given.
            string dataPath = Microsoft.SharePoint.Utilities.SPUtility.GetGenericSetupPath(@"TEMPLATE\LAYOUTS") + @"\" + Constants.SyviTra;
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }

            return dataPath + @"\" + productName + @".lic";
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private static string ConvertLicenseToString(Microsoft.SharePoint.SPListItem licenseItem, string delimiter, string escapeToDelimiter)
        {
            // A null item yields an empty string. Parsing that string gives one field, not
            // seventeen, so the read side would return null.
            if (licenseItem == null)
            {
                return string.Empty;
            }

            // The field order below must match the indices 0 to 16 in TryParseStringToLicense.
            // Reordering or inserting a field here shifts every later value into the wrong
            // property.
            StringBuilder sb = new StringBuilder();

            // CompanyName
            sb.Append(licenseItem[Constants.ListColumnCompanyName] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnCompanyName].ToString()).Replace(delimiter, escapeToDelimiter));
            // Every value has each delimiter occurrence replaced by the escape token before it is
            // appended. That keeps a value from creating an extra field and breaking the count of
            // seventeen. A null column becomes an empty field, not a missing one.
            sb.Append(delimiter);

            // Edition
            sb.Append(licenseItem[Constants.ListColumnEdition] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnEdition].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // Expiration
            sb.Append(licenseItem[Constants.ListColumnExpiration] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnExpiration].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // GenerationAlgorithm
            sb.Append(licenseItem[Constants.ListColumnAlgorithm] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnAlgorithm].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // Id
            sb.Append(licenseItem[Constants.ListColumnID] == null ? string.Empty : licenseItem[Constants.ListColumnID].ToString().Replace(delimiter, escapeToDelimiter));
            // The ID column is not stored encrypted, so unlike the other columns it is appended
            // straight from ToString.
            sb.Append(delimiter);

            // IsProductUninstalled
            sb.Append(licenseItem[Constants.ListColumnIsProductUninstalled] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnIsProductUninstalled].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // KeyUploadedDate
            sb.Append(licenseItem[Constants.ListColumnPLKUploadedDate] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnPLKUploadedDate].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // LastVerifiedTimestamp
            sb.Append(licenseItem[Constants.ListColumnLastVerifiedTimestamp] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnLastVerifiedTimestamp].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // OrderId
            sb.Append(licenseItem[Constants.ListColumnOrderId] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnOrderId].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // Plk
            sb.Append(licenseItem[Constants.ListColumnPlk] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnPlk].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // ProductName
            sb.Append(licenseItem[Constants.ListColumnProductName] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnProductName].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // Version
            sb.Append(licenseItem[Constants.ListColumnKeyVersion] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnKeyVersion].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // Remarks
            sb.Append(licenseItem[Constants.ListColumnRemarks] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnRemarks].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // Status
            sb.Append(licenseItem[Constants.ListColumnStatus] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnStatus].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // TrialPeriod
            sb.Append(licenseItem[Constants.ListColumnTrialPeriod] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnTrialPeriod].ToString()).Replace(delimiter, escapeToDelimiter));
            sb.Append(delimiter);

            // Uan
            sb.Append(licenseItem[Constants.ListColumnUan] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnUan].ToString()).Replace(delimiter, escapeToDelimiter));
            // UsedKeys is the last field and gets no trailing delimiter. Sixteen delimiters
            // therefore give exactly seventeen fields.
            sb.Append(delimiter);

            // UsedKeys
            sb.Append(licenseItem[Constants.ListColumnUsedKeys] == null ? string.Empty : Cryptography.Decrypt(licenseItem[Constants.ListColumnUsedKeys].ToString()).Replace(delimiter, escapeToDelimiter));

            return sb.ToString();
        }

        private static bool TryParseStringToLicense(string licenseString, string delimiter, string escapeToDelimiter, out License license)
        {
            const int KEY_FILE_ELEMENT_COUNT = 17;
            // Split breaks on each character of the delimiter, not on the delimiter as a whole
            // string. Escape tokens are turned back into delimiters only after the split, field by
            // field.
            string[] licenseElementStringArray = licenseString.Split(delimiter.ToCharArray());
            License lc = null;

            // Any field count other than seventeen leaves lc null, and the caller then receives a
            // null license.
            if (licenseElementStringArray.Length == KEY_FILE_ELEMENT_COUNT)
            {
                lc = new License();
                int id = 0;
                lc.CompanyName = licenseElementStringArray[0].Replace(escapeToDelimiter, delimiter);
                lc.Edition = Converter.ConvertIntStringToLicenseEdition(licenseElementStringArray[1]);
                // Expiration, KeyUploadedDate and LastVerifiedTimestamp all go through Converter's
                // nullable date conversion. An empty field is passed to that conversion like any
                // other value.
                lc.Expiration = Converter.ConvertUKDateStringToNullableLocalDate(licenseElementStringArray[2].Replace(escapeToDelimiter, delimiter));
                lc.GenerationAlgorithm = licenseElementStringArray[3].Replace(escapeToDelimiter, delimiter);
                // An ID that does not parse as an integer, an empty one included, becomes -1.
                if (!int.TryParse(licenseElementStringArray[4].Replace(escapeToDelimiter, delimiter), out id))
                {
                    id = -1;
                }
                lc.Id = id;
                bool isProductUninstalledBool;
                // bool.TryParse accepts only "True" or "False", ignoring case. Anything else,
                // including an empty field, counts as not uninstalled.
                if (!bool.TryParse(licenseElementStringArray[5].Replace(escapeToDelimiter, delimiter), out isProductUninstalledBool))
                {
                    isProductUninstalledBool = false;
                }
                lc.IsProductUninstalled = isProductUninstalledBool;
                lc.KeyUploadedDate = Converter.ConvertUKDateStringToNullableLocalDate(licenseElementStringArray[6].Replace(escapeToDelimiter, delimiter));
                lc.LastVerifiedTimestamp = Converter.ConvertUKDateStringToNullableLocalDate(licenseElementStringArray[7].Replace(escapeToDelimiter, delimiter));
                lc.OrderId = licenseElementStringArray[8].Replace(escapeToDelimiter, delimiter);
                lc.Plk = licenseElementStringArray[9].Replace(escapeToDelimiter, delimiter);
                lc.ProductName = licenseElementStringArray[10].Replace(escapeToDelimiter, delimiter);
                // The Version constructor throws on an empty or malformed string. That exception
                // is not caught here, so it propagates out of ReadLicenseData.
                lc.KeyVersion = new Version(licenseElementStringArray[11].Replace(escapeToDelimiter, delimiter));
                lc.Remarks = licenseElementStringArray[12].Replace(escapeToDelimiter, delimiter);
                lc.Status = Converter.ConvertIntStringToLicenseStatus(licenseElementStringArray[13].Replace(escapeToDelimiter, delimiter));
                // The trial period is rebuilt from its stored string form by the Period
                // constructor.
                lc.TrialPeriod = new Period(licenseElementStringArray[14].Replace(escapeToDelimiter, delimiter));
                lc.Uan = licenseElementStringArray[15].Replace(escapeToDelimiter, delimiter);
                lc.UsedKeys = licenseElementStringArray[16].Replace(escapeToDelimiter, delimiter);
            }

            license = lc;
            return true;
        }

    }
}
