using System;
using System.Globalization;

namespace SyviTra.Common
{
    public static class Converter
    {
        /// <summary>
        /// This is to reduce redundancy of code that is trying to convert user input to the datetime with local time zone.
        /// </summary>
        /// <param name="value">User input (culture aware) string value which is supposed to have DateTime value in it.</param>
        /// <returns>converted DateTime value wrapped by Nullable.</returns>
        internal static DateTime? ConvertStringToNullableDateTime(object value)
        {
            DateTime? newDate = null;
            if (value != null)
            {
                DateTime date;
                string dateString = string.Empty;
                try
                {
                    // ToString may throw for some objects; the exception is swallowed so such
                    // input yields null like any unparsable value.
                    dateString = value.ToString();
                }
                catch { }
                // Parses with the current thread culture, so the same text can give different
                // dates, or none, under different cultures.
                if (!string.IsNullOrEmpty(dateString) && DateTime.TryParse(dateString, out date))
                {
                    newDate = date;
                }
            }
            return newDate;
        }
        /// <summary>
        /// Converter which is not supposed to do validation to the incoming string. Because the outgoing value cannot be checked by the caller.
        /// Currently this converts string to License status and License edition.
        /// </summary>
        /// <param name="intString">String that needs to be converted into LicenseStatus</param>
        /// <returns>License Status</returns>
        internal static LicenseStatus ConvertIntStringToLicenseStatus(string intString)
        {
            int result;
            if (int.TryParse(intString, out result))
            {
                // Any parsed integer is cast as is, even one matching no named member; only
                // unparsable or null input falls back to None.
                return (LicenseStatus)result;
            }
            return LicenseStatus.None;
        }
        internal static LicenseEdition ConvertIntStringToLicenseEdition(string intString)
        {
            int result;
            if (int.TryParse(intString, out result))
            {
                return (LicenseEdition)result;
            }
            // Unparsable input falls back to Trial, the most restrictive edition here.
            return LicenseEdition.Trial;
        }
        internal static LicenseKeyType ConvertIntStringToLicenseKeyFileType(string intString)
        {
            int result;
            if (int.TryParse(intString, out result))
            {
                return (LicenseKeyType)result;
            }
            return LicenseKeyType.None;
        }
        internal static PeriodUnit ConvertIntStringToPeriodUnit(string intString)
        {
            int result;
            if (int.TryParse(intString, out result))
            {
                return (PeriodUnit)result;
            }
            // Unparsable input falls back to Days.
            return PeriodUnit.Days;
        }
        internal static int ConvertIntStringToInt(string intString)
        {
            // -1 marks empty or unparsable input, so a literal "-1" cannot be told apart from a
            // failure.
            if (string.IsNullOrEmpty(intString))
                return -1;
            int result;
            if (!int.TryParse(intString, out  result))
            {
                result = -1;
            }
            return result;
        }
        /// <summary>
        /// Converts DateTime to en-GB culture string to have expiration readable string.
        /// </summary>
        /// <param name="localDate">Local time to be converted to UK Culture string</param>
        /// <returns>UK Culture based string</returns>
        internal static string ConvertDateToUKCultureString(DateTime localDate)
        {
            // A fixed culture keeps the output day-before-month whatever the thread culture is.
            CultureInfo ci = CultureInfo.CreateSpecificCulture("en-GB");
            return localDate.ToString(ci);
        }
        /// <summary>
        /// Attempts to convert UK formated date string to LocalTime
        /// </summary>
        internal static DateTime? ConvertUKDateStringToNullableLocalDate(string ukDateString)
        {
            CultureInfo ci = CultureInfo.CreateSpecificCulture("en-GB");
            DateTimeStyles dtStyles = DateTimeStyles.None;
            DateTime dateResult;
            DateTime? localDate = null;
            // Must use the same culture as ConvertDateToUKCultureString, or day and month can swap
            // on the way back.
            if(!DateTime.TryParse(ukDateString, ci, dtStyles,out dateResult))
            {
                return null;
            }
            localDate = dateResult;
            return localDate;
        }
    }
}
