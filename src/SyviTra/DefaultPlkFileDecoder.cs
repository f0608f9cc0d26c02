using System.IO;
using System;
using System.Globalization;
using System.Web;

namespace SyviTra
{
    /// <summary>
    /// Reads the ten-field key file format. Every license it produces is stamped with
    /// GENERATION_ALGORITHM, whatever the key contains.
    /// </summary>
    class DefaultPlkFileDecoder : KeyFileDecoder
    {
        private const string GENERATION_ALGORITHM = "01";
        private const int KEY_FILE_ELEMENT_COUNT = 10;

        /// <summary>
        /// Initializes a new instance of the DefaultPlkFileDecoder class.
        /// </summary>
        /// <param name="content">The source string which needs to be decoded</param>
        public DefaultPlkFileDecoder(byte[] content)
            : base(content)
        {
            // The escape token stands in for any literal semicolon inside a field. Splitting on
            // the delimiter then yields exactly the expected field count, and each field is
            // unescaped after the split.
            this.Delimiter = ";";
            this.EscapeToDelimiter = "_$semicolon$_";      
        }

        /// <summary>
        /// Decodes the Content and Returns a License object which is an abstract representation of a license
        /// </summary>
        /// <returns></returns>
        internal override License Decode()
        {
            // No content means no license: callers get null here, whereas content that fails to
            // parse throws.
            if (this.Content == null || this.Content.Length == 0)
            {
                return null;
            }

            //decode/decryt the string first
            string licenseStr = this.DecryptContent();

            License lc;
            // A wrong field count returns false and surfaces as InvalidDataException. A bad or
            // expired upload time throws InappropriateKeyFileException from inside the parser
            // instead.
            if (!TryParseStringToLicense(licenseStr, this.Delimiter, this.EscapeToDelimiter, out lc))
            {
                //parse string to License failed
                throw new InvalidDataException((string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_DecodeFailed", CultureInfo.CurrentCulture));
            }

            return lc;
        }

        /// <summary>
        /// Try parse string to License instance
        /// </summary>
        /// <param name="licenseString">the license string</param>
        /// <param name="delimiter">the escape license content delimiter</param>
        /// <param name="escapeToDelimiter">the escape to license content delimiter</param>
        /// <param name="license">the out parameter which contains the license</param>
        /// <returns>whether the string can be parsed as license</returns>
        private static bool TryParseStringToLicense(string licenseString, string delimiter, string escapeToDelimiter, 
            out License license)
        {
            if(string.IsNullOrEmpty(licenseString))
            {
                license = null;
                return false;
            }

            License lc = new License();
            // Split treats each character of the delimiter separately. With the single ";" a
            // well-formed key yields exactly ten fields; any other count is rejected.
            string[] licenseElementStringArray = licenseString.Split(delimiter.ToCharArray());
            if (licenseElementStringArray.Length == KEY_FILE_ELEMENT_COUNT)
            {
                DateTime plkUploadedTime;
                // Field 9 is the upload time, parsed with the current culture's rules.
                if (!DateTime.TryParse(licenseElementStringArray[9], out plkUploadedTime))
                {
                    throw new InappropriateKeyFileException((string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_DecodeFailed", CultureInfo.CurrentCulture));
                }

                // A key older than MaximumTrialTimeSpan, counted from its upload time, is refused.
                // For example, a 30-day span rejects a key uploaded 31 days ago.
                if (plkUploadedTime.Add(Common.Constants.MaximumTrialTimeSpan) < DateTime.Now)
                {
                    throw new InappropriateKeyFileException((string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_UseOfExpiredKey", CultureInfo.CurrentCulture));
                }

                lc.CompanyName = licenseElementStringArray[0].Replace(escapeToDelimiter, delimiter);
                lc.ProductName = licenseElementStringArray[1].Replace(escapeToDelimiter, delimiter);
                string keyVersion = licenseElementStringArray[2].Replace(escapeToDelimiter, delimiter);
                // An empty version field becomes 0.0, while a non-empty malformed one throws from
                // the Version constructor.
                lc.KeyVersion = string.IsNullOrEmpty(keyVersion) ? new Version() : new Version(keyVersion);
                lc.Edition = Common.Converter.ConvertIntStringToLicenseEdition(licenseElementStringArray[3]);

                lc.Plk = licenseElementStringArray[4].Replace(escapeToDelimiter, delimiter);
                int duration;
                // A non-numeric duration counts as 0, which leaves the license without an
                // expiration below.
                if (!int.TryParse(licenseElementStringArray[5].Replace(escapeToDelimiter, delimiter), out duration))
                {
                    duration = 0;
                }
                Common.PeriodUnit periodUnit = Common.Converter.ConvertIntStringToPeriodUnit(licenseElementStringArray[6].Replace(escapeToDelimiter, delimiter));
                lc.OrderId = licenseElementStringArray[7].Replace(escapeToDelimiter, delimiter);
                lc.UsedKeys = licenseElementStringArray[8].Replace(escapeToDelimiter, delimiter);
                                             
                // GenerationAlgorithm: 01          
                lc.GenerationAlgorithm = GENERATION_ALGORITHM;

                //plk expiration
                if (duration > 0)
                {
                    Period duration2 = new Period(duration, periodUnit);
                    // The expiration counts from the moment of decoding, not from the upload time.
                    // For example, 3 months decoded on the 10th ends on the 10th three months
                    // later.
                    lc.Expiration = duration2.AddToDate(DateTime.Now);
                }
                else
                {
                    lc.Expiration = null;
                }

                license = lc;
                return true;
            }

            license = null;
            return false;
        }
        
    }
}
