/*
 * Decodes key-file bytes into a License. Decode returns null for empty content; otherwise it takes
 * the text from the inherited DecryptContent and hands it to TryParseStringToLicense. That method
 * splits the text on the delimiter and maps eleven positional fields onto a License, turning the
 * escape token back into a semicolon. A key whose generation date does not parse, or is older than
 * Constants.MaximumTrialTimeSpan, throws InappropriateKeyFileException. Any other parse failure
 * surfaces from Decode as InvalidDataException.
 */
using System;
using System.Linq;
using System.Web;
using SyviTra.Common;
using System.Globalization;

namespace SyviTra
{
    internal class DefaultHlkFileDecoder : KeyFileDecoder
    {
        #region Member
        private const string GENERATION_ALGORITHM = "03";
        private const int KEY_FILE_ELEMENT_COUNT = 11;
        #endregion Member
        #region CTOR
        public DefaultHlkFileDecoder(byte[] content)
            : base(content)
        {
            // Decode reads these inherited properties, so they must be set before it runs.
            Delimiter = ";";
            EscapeToDelimiter = "_$semicolon$_";
        }
        #endregion CTOR
        #region KeyFileDecoder
        internal override License Decode()
        {
            // Empty content yields null, not an exception, so callers must check for null.
            if (Content == null || Content.Length == 0)
            {
                return null;
            }

            string decodedLicense = DecryptContent();
            License license = null;
            // Empty decrypted text and a wrong field count both end here as false.
            if(!TryParseStringToLicense(decodedLicense, Delimiter, EscapeToDelimiter, out license))
            {
                throw new System.IO.InvalidDataException((string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_DecodeFailed", System.Globalization.CultureInfo.CurrentCulture));
            }
            return license;
        }
        #endregion KeyFileDecoder
        #region Helper
        /// <summary>
        /// This is to parse string to license object.
        /// </summary>
        /// <param name="licenseString">Input license string from a hlk file</param>
        /// <param name="delimiter">Delimiter</param>
        /// <param name="escapeToDelimiter">a string which will be replaced with delimiter.</param>
        /// <param name="license">License object that will be an output of the method if it has been parsed well.</param>
        /// <returns>True if it has been parsed without problem. Otherwise, False.</returns>
        private static bool TryParseStringToLicense(string licenseString, string delimiter, string escapeToDelimiter, out License license)
        {
            if (string.IsNullOrEmpty(licenseString))
            {
                license = null;
                return false;
            }

            License lic = new License();
            // The escape token holds no semicolon, so escaped delimiters survive the split and are
            // restored per field, e.g. "A_$semicolon$_B" becomes "A;B". Empty fields are kept:
            // "a;;b" gives three elements.
            string[] elements = licenseString.Split(delimiter.ToCharArray());

            // Exactly eleven fields are required; a trailing semicolon adds a twelfth and fails
            // the parse.
            if (elements.Length == KEY_FILE_ELEMENT_COUNT)
            {
                DateTime generatedDate;
                // Parsed with the current culture, because no format provider is given.
                if (!DateTime.TryParse(elements[10], out generatedDate))
                {
                    throw new InappropriateKeyFileException((string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_DecodeFailed", System.Globalization.CultureInfo.CurrentCulture));
                }
                // Rejects a key whose generation date plus the maximum trial span already lies in
                // the past.
                if (generatedDate.Add(Constants.MaximumTrialTimeSpan) < DateTime.Now)
                {
                    throw new InappropriateKeyFileException((string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UseOfExpiredKey", System.Globalization.CultureInfo.CurrentCulture));
                }
                lic.Uan = elements[0].Replace(escapeToDelimiter, delimiter);
                lic.Plk = elements[1].Replace(escapeToDelimiter, delimiter);
                lic.CompanyName = elements[2].Replace(escapeToDelimiter, delimiter);
                lic.ProductName = elements[3].Replace(escapeToDelimiter, delimiter);
                // An empty version field gives a default Version; malformed text makes the Version
                // constructor throw, which escapes Decode.
                lic.KeyVersion = string.IsNullOrEmpty(elements[4].Replace(escapeToDelimiter, delimiter)) ? new Version() : new Version(elements[4].Replace(escapeToDelimiter, delimiter));
                lic.Edition = Converter.ConvertIntStringToLicenseEdition(elements[5]);
                int expirationTime;
                if (!int.TryParse(elements[6].Replace(escapeToDelimiter, delimiter), out expirationTime))
                {
                    // Non-numeric text becomes 0, which the check below treats as no expiration.
                    expirationTime = 0; // unlimited
                }
                PeriodUnit periodUnit = Converter.ConvertIntStringToPeriodUnit(elements[7].Replace(escapeToDelimiter, delimiter));
                lic.OrderId = elements[8].Replace(escapeToDelimiter, delimiter);
                lic.UsedKeys = elements[9].Replace(escapeToDelimiter, delimiter);
                lic.GenerationAlgorithm = GENERATION_ALGORITHM;
                // Expiration counts from the moment of decoding, not from the generation date.
                // Zero or negative counts leave it null.
                if (expirationTime > 0)
                {
                    Period period = new Period(expirationTime, periodUnit);
                    lic.Expiration = period.AddToDate(DateTime.Now);
                }
                else
                {
                    lic.Expiration = null;
                }
                license = lic;
                return true;
            }
            license = null;
            return false;
        }
        #endregion Helper
    }
}
