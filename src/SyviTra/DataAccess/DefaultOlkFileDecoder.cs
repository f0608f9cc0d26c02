/*
 * Turns a key file's content into a License. Decode rejects empty content, takes the string
 * returned by DecryptContent and hands it, with the ";" delimiter and its escape token, to
 * TryParseStringToLicense, which accepts only exactly ten fields. The string is split first and
 * escape tokens are turned back into semicolons afterwards, so a field value can still carry a
 * literal semicolon. The expiration is counted from the moment of decoding, not from any date held
 * in the file.
 */
using System;
using System.IO;
using SyviTra.Common;

namespace SyviTra
{
    internal class DefaultOlkFileDecoder : KeyFileDecoder
    {
        #region Constants
        /// <summary>
        /// Stamped on every license this decoder produces, whatever the file contains.
        /// </summary>
        private const string GENERATION_ALGORITHM = "01";
        /// <summary>
        /// A file with more or fewer fields than this fails to parse; one unescaped semicolon
        /// inside a value is enough to cause that.
        /// </summary>
        private const int KEY_FILE_ELEMENT_COUNT = 10;
        #endregion
        
        #region Constructor(s)
        public DefaultOlkFileDecoder(byte[] content)
            : base(content)
        {
            this.Delimiter = ";";
            this.EscapeToDelimiter = "_$semicolon$_";
        }
        #endregion
        
        #region Methods
        internal override License Decode()
        {
            // Missing or empty content yields null rather than an exception, so callers must check
            // for null.
            if (this.Content == null || this.Content.Length == 0)
            {
                return null;
            }

            string licenseString = this.DecryptContent();
            License license = null;
            // A parse failure becomes an InvalidDataException carrying a localized message from
            // the global resources.
            if (!TryParseStringToLicense(licenseString, this.Delimiter, this.EscapeToDelimiter, out license))
            {
                throw new InvalidDataException((string)System.Web.HttpContext.GetGlobalResourceObject("SyviTra", "msg_DecodeFailed", System.Globalization.CultureInfo.CurrentCulture));
            }

            return license;
        }
        
        private static bool TryParseStringToLicense(string licenseString, string delimiter, string escapeToDelimiter, out License license)
        {
            if (string.IsNullOrEmpty(licenseString))
            {
                license = null;
                return false;
            }
            License resultLicense = new License();
            // Empty fields are kept as empty strings, so "a;;b" gives three tokens and still
            // counts toward the ten.
            string[] token = licenseString.Split(delimiter.ToCharArray());
            if (token.Length == DefaultOlkFileDecoder.KEY_FILE_ELEMENT_COUNT)
            {
                resultLicense.Uan = token[0].Replace(escapeToDelimiter, delimiter);
                resultLicense.ProductName = token[1].Replace(escapeToDelimiter, delimiter);
                resultLicense.CompanyName = token[2].Replace(escapeToDelimiter, delimiter);
                // An empty version field gives a default Version; a malformed one makes the
                // Version constructor throw, and that exception escapes this Try method.
                resultLicense.KeyVersion = string.IsNullOrEmpty(token[3].Replace(escapeToDelimiter, delimiter)) ? 
                                            new Version() : 
                                            new Version(token[3].Replace(escapeToDelimiter, delimiter));
                resultLicense.Edition = Converter.ConvertIntStringToLicenseEdition(token[4]);
                resultLicense.Plk = token[5].Replace(escapeToDelimiter, delimiter);
                
                int periodNumber;
                // A non-numeric period falls back to 0, which below means the license gets no
                // expiration.
                if (!Int32.TryParse(token[6].Replace(escapeToDelimiter, delimiter), out periodNumber))
                {
                    periodNumber = 0;
                }
                PeriodUnit periodUnit = Converter.ConvertIntStringToPeriodUnit(token[7].Replace(escapeToDelimiter, delimiter));
                resultLicense.OrderId = token[8].Replace(escapeToDelimiter, delimiter);
                resultLicense.UsedKeys = token[9].Replace(escapeToDelimiter, delimiter);
                resultLicense.GenerationAlgorithm = DefaultOlkFileDecoder.GENERATION_ALGORITHM;
                // Example: a period of 30 with its unit gives an expiration 30 units after now; a
                // period of 0 or below leaves Expiration null.
                if (periodNumber > 0)
                {
                    Period period = new Period(periodNumber, periodUnit);
                    resultLicense.Expiration = period.AddToDate(DateTime.Now);
                }
                else
                {
                    resultLicense.Expiration = null;
                }
                license = resultLicense;
                return true;
            }
            else
            {
                license = null;
                return false;
            }
        }
        #endregion
    }
}
