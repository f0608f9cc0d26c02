using System;

namespace SyviTra.Common
{
    /// <summary>
    /// Static class for holding the constants.
    /// </summary>
    public static class Constants
    {

        #region LicensePropertiesConstants
        /// <summary>
        /// list column Type(Text,Note,Boolean etc) for Edition
        /// </summary>
        internal static string TypeListColumnEdition { get { return "Text"; } }
        #endregion

        #region QueryStringKeys
        /// <summary>
        /// QueryString Key "CentralAdministrationURL" -> For License Details Page
        /// </summary>
        internal static string CentralAdministrationURL { get { return "CentralAdministrationURL"; } }
        /// <summary>
        /// list column Type(Text,Note,Boolean etc) for Status
        /// </summary>
        internal static string StatusFieldType { get { return "Text"; } }
        /// <summary>
        /// QueryString Key "Id" -> For License Details Page
        /// </summary>
        internal static string QSKeyLicenseId { get { return "lid"; } }
        /// <summary>
        /// QueryString Key "KeyType" -> For License Details Page
        /// </summary>
        internal static string QSKeyKeyType { get { return "type"; } }
        /// <summary>
        /// QueryString Key "ViewId" -> For License Details Page
        /// </summary>
        internal static string QSKeyViewId { get { return "view"; } }
        #endregion

        #region ListViewColumnValues
        /// <summary>
        /// list column "ProductName"
        /// </summary>
        internal static string ListColumnProductName { get { return "Field1"; } }
        /// <summary>
        /// list column Type(Text,Note,Boolean etc) for ProductName
        /// </summary>
        internal static string TypeListColumnProductName { get { return "Text"; } }
        /// <summary>
        /// list column "Edition"
        /// </summary>
        internal static string ListColumnEdition { get { return "Field2"; } }
        /// <summary>
        /// list column "KeyVersion"
        /// </summary>
        internal static string ListColumnKeyVersion { get { return "Field3"; } }
        /// <summary>
        /// list column "PLK"
        /// </summary>
        internal static string ListColumnPlk { get { return "Field4"; } }
        /// <summary>
        /// list column "UAN"
        /// </summary>
        internal static string ListColumnUan { get { return "Field5"; } }
        /// <summary>
        /// list column "Expiration"
        /// </summary>
        internal static string ListColumnExpiration { get { return "Field6"; } }
        /// <summary>
        /// list column "Status"
        /// </summary>
        internal static string ListColumnStatus { get { return "Field7"; } }
        /// <summary>
        /// list column "Algorithm"
        /// </summary>
        internal static string ListColumnAlgorithm { get { return "Field8"; } }
        /// <summary>
        /// list column "Remarks"
        /// </summary>
        internal static string ListColumnRemarks { get { return "Field9"; } }
        /// <summary>
        /// list column "CompanyName"
        /// </summary>
        internal static string ListColumnCompanyName { get { return "Field10"; } }
        /// <summary>
        /// list column "LastVerifiedTimestamp"
        /// </summary>
        internal static string ListColumnLastVerifiedTimestamp { get { return "Field11"; } }
        /// <summary>
        /// list column "OrderId"
        /// </summary>
        internal static string ListColumnOrderId { get { return "Field12"; } }
        /// <summary>
        /// list column "UsedKeys"
        /// </summary>
        internal static string ListColumnUsedKeys { get { return "Field13"; } }
        /// <summary>
        /// list column "IsProductUninstalled"
        /// </summary>
        internal static string ListColumnIsProductUninstalled { get { return "Field14"; } }
        /// <summary>
        /// list column "PLKUploadedDate"
        /// </summary>
        internal static string ListColumnPLKUploadedDate { get { return "Field15"; } }
        /// <summary>
        /// list column "Trial Period"
        /// </summary>
        internal static string ListColumnTrialPeriod { get { return "Field16"; } }
        /// <summary>
        /// list column "ProductVersion"
        /// </summary>
        internal static string ListColumnProductVersion { get { return "Field17"; } }
        /// <summary>
        /// list column "ID"
        /// </summary>
        internal static string ListColumnID { get { return "ID"; } }
        #endregion

        #region ConfigConstants
        /// <summary>
        /// EventID -> SyviTra
        /// </summary>
        internal static string SyviTra { get { return "SyviTra"; } }
        /// <summary>
        /// Name of the Timer Service
        /// </summary>
        internal static string TimerServiceName { get { return "Contoso License Manager"; } }
        /// <summary>
        /// Name of the OneTimeJobdefinition
        /// </summary>
        internal static string OneTimeJobdefinitionName { get { return "OneTimeJobdefinition"; } }
        /// <summary>
        /// Name of the License List
        /// </summary>
        internal static string LicenseListName { get { return "LA92F2B691BA44f6827915D9F82DF683"; } }
        /// <summary>
        /// Check.Gif location
        /// </summary>
        internal static string CheckImageUrl { get { return "/_layouts/images/CNSAPP16.GIF"; } }
        /// <summary>
        /// SOAP Message of the Activation Web Service
        /// </summary>
        internal static string MessageXPath { get { return "ActivationResult/Message"; } }
        /// <summary>
        /// Relative XPath read together with MessageXPath from the activation response. Both assume
        /// a Result and a Message child under an ActivationResult element, so renaming either
        /// element in the response breaks both lookups.
        /// </summary>
        internal static string ResultXPath { get { return "ActivationResult/Result"; } }
        /// <summary>
        /// RegistryKey of the Central Administration URL
        /// </summary>
        internal static string CentralAdminRegistryKey { get { return @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\12.0\WSS\"; } }
        /// <summary>
        /// delimiter for the UsedKeys 
        /// </summary>
        internal static string UsedKeysDelimiter { get { return ","; } }
        /// <summary>
        /// Column type of Text 
        /// </summary>
        internal static string ListColumnTypeText { get { return "Text"; } }
        /// <summary>
        /// Column type of Multiline Text 
        /// </summary>
        internal static string ListColumnTypeMultiline { get { return "Note"; } }
        /// <summary>
        /// Column type of DateTime
        /// </summary>
        internal static string ListColumnTypeDateTime { get { return "DateTime"; } }
        /// <summary>
        /// Column type of Boolean
        /// </summary>
        internal static string ListColumnTypeBoolean { get { return "Boolean"; } }
        /// <summary>
        /// Key of the WebService URL config file entry
        /// </summary>
        internal static string WebServiceUrlConfigEntryName { get { return "ccActUrl"; } }
        /// <summary>
        /// Maximum lincense TimeSpan
        /// </summary>
        internal static TimeSpan MaximumTrialTimeSpan { get { return new TimeSpan(60, 0, 0, 0); } }
        /// <summary>
        /// projet internal DateTime Format ;for sorting DateTimes
        /// </summary>
        internal static string InternalDateTimeFormat { get { return "dd-MMM-yyyy"; } }
        /// <summary>
        /// License file delimiter
        /// </summary>
        internal static string LicenseFileContentDelimiter { get { return ","; } }
        /// <summary>
        /// License file delimiter replacer
        /// </summary>
        internal static string LicenseFileContentDelimiterEscape { get { return "[!@#ccEscape#@!]"; } }
        /// <summary>
        /// Farm Server Role names
        /// </summary>
        internal static string WebFrontEndWebServiceTypename { get { return "Windows SharePoint Services Web Application"; } }
        /// <summary>
        /// Default Evaluation Period of the License.
        /// </summary>
        internal static Period DefaultTrialPeriod { get { return new Period(30, PeriodUnit.Days); } }
        #endregion

        #region IWorksConstants
        /// <summary>
        /// Token Value
        /// </summary>
        internal static string Token { get { return "<TOKEN>"; } }
        /// <summary>
        /// Invalid Token Message
        /// </summary>
        internal static string InvalidTokenMessage { get { return "Cannot perform the operation. Token verfication failed."; } }
        #endregion
    }
}
