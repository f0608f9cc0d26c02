/*
 * Recomputes a license's status and remark text from its stored status, edition, dates and UAN,
 * then writes Remarks, Status and LastVerifiedTimestamp back onto the same License object.
 * VerifyAndModify branches first on edition, Full against everything else, and then on the current
 * status. IsUanExpired regenerates the UAN and compares it with the stored one, which tells a
 * changed farm apart from a still-valid activation. Status only moves toward Expired or
 * FarmConfigurationChanged, except that a FarmConfigurationChanged license whose UAN matches again
 * returns to Activated.
 */
using System;
using System.Globalization;
using System.Web;
using SyviTra.Common;

namespace SyviTra
{
    internal class DefaultLicenseVerifier : LicenseVerifier
    {
        #region Member Variables
        /// <summary>
        /// Verification mutates this instance instead of returning a new license, so callers see
        /// the changes on the object they passed in.
        /// </summary>
        private License _sourceLicense;
        #endregion
        
        #region Properties
        /// <summary>
        /// Gets or sets the source license of the verification process.
        /// </summary>
        public License SourceLicense
        {
            get { return _sourceLicense; }
            set { _sourceLicense = value; }
        }
        #endregion
        
        #region Constructor(s)
        /// <summary>
        /// Initializes an instance of DefaultLicenseVerifier.
        /// </summary>
        /// <param name="sourceLicense">The license to use as the source in the verification process.</param>
        public DefaultLicenseVerifier(License sourceLicense)
        {
            _sourceLicense = sourceLicense;
        }
        #endregion
        
        #region Methods
        
        internal override void VerifyAndModify()
        {
            // Branches that set no message leave Remarks with this initial value, replacing any
            // earlier remark.
            string message = "";
            // Working copy of the status; only the writes at the end publish it, so an exception
            // from a resource lookup leaves the license unchanged.
            LicenseStatus licenseStatus = _sourceLicense.Status;
            
            // Any edition other than Full, including None, goes to the second switch with the
            // trial rules.
            if (_sourceLicense.Edition == LicenseEdition.Full)
            {
                //#####FULL EDITION START#####
                switch (_sourceLicense.Status)
                {
                    //Expired
                    case LicenseStatus.Expired:
                        message = (string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                        "msg_remarks_LicenseExpired",
                                                        CultureInfo.CurrentCulture);
                        break;
                    //Activated
                    case LicenseStatus.Activated:
                        LicenseStatus uanStatus;
                        string uanMessage;
                        // A regenerated UAN that differs from the stored one means the farm
                        // changed; only a match lets the expiration check run.
                        uanStatus = IsUanExpired(_sourceLicense, out uanMessage);
                        //check if the license has UAN expired
                        if (uanStatus == LicenseStatus.Activated)
                        {
                            //Check if the Validity has expired
                            if (_sourceLicense.Expiration != null &&  _sourceLicense.Expiration < DateTime.Now)
                            {
                                // Reached only when Expiration is set and already past; a null
                                // Expiration means no time limit. Example: an expiration one day
                                // ago gives Expired, while null keeps Activated.
                                licenseStatus = LicenseStatus.Expired;
                                message = (string)HttpContext.
                                                GetGlobalResourceObject("SyviTra",
                                                "msg_remarks_LicenseExpired",
                                                CultureInfo.CurrentCulture);
                            }
                            else
                            {
                                //no changes for the status and message
                            }
                        }
                        else
                        {
                            // The stored Uan is left as it is, so the next verification compares
                            // against the same value again.
                            licenseStatus = LicenseStatus.FarmConfigurationChanged;
                            message = (string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                                "msg_remarks_FarmConfigChanged",
                                                                CultureInfo.CurrentCulture);
                        }
                        break;
                    //Not Activated
                    case LicenseStatus.NotActivated:
                        //Check the KeyUploadedDate and TrialPeriod - for grace period
                        if (_sourceLicense.KeyUploadedDate != null)
                        {
                            // Grace period: the license stays NotActivated until the date
                            // TrialPeriod.AddToDate gives for the upload time is earlier than now.
                            DateTime uploadTime = _sourceLicense.KeyUploadedDate.Value;
                            if (_sourceLicense.TrialPeriod.AddToDate(uploadTime) < DateTime.Now)
                            {
                                //Grace period expired therefore mark as Expired
                                licenseStatus = LicenseStatus.Expired;
                                message = (string)HttpContext.
                                                GetGlobalResourceObject("SyviTra",
                                                "msg_remarks_LicenseExpired",
                                                CultureInfo.CurrentCulture);
                            }
                            else
                            {
                                //No change to the status and message
                            }
                        }
                        else
                        {
                            // Without an upload date the grace period cannot be measured, so the
                            // license is treated as expired with the invalid-data remark.
                            licenseStatus = LicenseStatus.Expired;
                            message = (string)HttpContext.
                                            GetGlobalResourceObject("SyviTra",
                                            "msg_remarks_InvalidData",
                                            CultureInfo.CurrentCulture);
                        }
                        break;
                    //Online Activation Failed - treating this as inactive license
                    case LicenseStatus.OnlineActivationFailed:
                        // This remark survives only while the grace period lasts; the branches
                        // below overwrite it when the license expires or has no upload date.
                        message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_remarks_OnlineActivationFailed", CultureInfo.CurrentCulture);
                        if (_sourceLicense.KeyUploadedDate != null)
                        {
                            DateTime uploadTime = _sourceLicense.KeyUploadedDate.Value;
                            if (_sourceLicense.TrialPeriod.AddToDate(uploadTime) < DateTime.Now)
                            {
                                licenseStatus = LicenseStatus.Expired;
                                message = (string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                                        "msg_remarks_LicenseExpired",
                                                                        CultureInfo.CurrentCulture);
                            }
                            else
                            {
                                //No changes 
                            }
                        }
                        else
                        {
                            licenseStatus = LicenseStatus.Expired;
                            message = (string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                                        "msg_remarks_InvalidData",
                                                                        CultureInfo.CurrentCulture);
                        }
                        break;
                    //Farm Cofiguration Changed
                    case LicenseStatus.FarmConfigurationChanged:
                        // This value is replaced at once, because IsUanExpired always assigns its
                        // out parameter: the farm-changed text on a mismatch, an empty string on a
                        // match.
                        message = (string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                        "msg_remarks_FarmConfigChanged",
                                                        CultureInfo.CurrentCulture);
                        LicenseStatus status = IsUanExpired(_sourceLicense, out message);
                        // A matching UAN means the farm is back to the activated configuration, so
                        // the license returns to Activated unless its expiration has passed. On a
                        // mismatch the status stays FarmConfigurationChanged with the message from
                        // IsUanExpired.
                        if (status == LicenseStatus.Activated)
                        {
                            if (_sourceLicense.Expiration != null &&  _sourceLicense.Expiration < DateTime.Now)
                            {
                                licenseStatus = LicenseStatus.Expired;
                                message = (string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                                         "msg_remarks_LicenseExpired",
                                                                         CultureInfo.CurrentCulture);

                            }
                            else
                            {
                                licenseStatus = LicenseStatus.Activated;
                                message = (string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                                         "msg_remarks_Acivated",
                                                                         CultureInfo.CurrentCulture);
                            }
                        }
                        break;
                    // None, NotFound and any other status cannot be verified for a full license
                    // and are forced to Expired.
                    default:
                        licenseStatus = LicenseStatus.Expired;
                        message = (string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                        "msg_remarks_InvalidData",
                                                        CultureInfo.CurrentCulture);
                        break;                    
                }
                //#####FULL EDITION END#####
            }
            else
            {
                switch (_sourceLicense.Status)
                {
                    case LicenseStatus.Expired:
                        message = (string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                        "msg_remarks_LicenseExpired",
                                                        CultureInfo.CurrentCulture);
                        break;
                    case LicenseStatus.NotActivated:
                        // Lifted comparison: with a null Expiration the test is false, so a trial
                        // license without an end date stays NotActivated. Example: an expiration
                        // of yesterday gives Expired; one of tomorrow leaves the status as it was.
                        if(_sourceLicense.Expiration < DateTime.Now)
                        {
                            licenseStatus = LicenseStatus.Expired;
                            message = (string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                            "msg_remarks_LicenseExpired",
                                                            CultureInfo.CurrentCulture);                            
                        }
                        break;
                    // Trial licenses keep their status here but get the invalid-data remark, so
                    // Activated, OnlineActivationFailed, FarmConfigurationChanged and the rest are
                    // flagged without being changed.
                    default:
                        //Activated state should not occur in Trial Edition
                        licenseStatus = _sourceLicense.Status;
                        message =(string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                        "msg_remarks_InvalidData",
                                                        CultureInfo.CurrentCulture);
                        break;
                }
            }
            // These writes run on every path, so each call stamps LastVerifiedTimestamp even when
            // the status stays the same.
            _sourceLicense.Remarks = message;
            _sourceLicense.Status = licenseStatus;
            _sourceLicense.LastVerifiedTimestamp = DateTime.Now;
        }
        
        /// <summary>
        /// Checks if the Unique Activation Number of a license is expired.
        /// </summary>
        /// <param name="license"></param>
        /// <returns></returns>
        static LicenseStatus IsUanExpired(License license, out string message)
        {
            // Callers get this empty message unless the farm-changed case is hit.
            message = "";
            // Other statuses skip the UAN check and are returned as they are, leaving the caller's
            // own status rules to decide them.
            if (license.Status == LicenseStatus.Activated || license.Status == LicenseStatus.FarmConfigurationChanged)
            {
                //We generate the UAN with the current configuration and 
                //compare the value with the stored value
                string currentUan = license.GenerateUan();
                // Ordinary string inequality is ordinal, so any difference, including letter case,
                // counts as a farm change.
                if (currentUan != license.Uan)
                {
                    message = (string)HttpContext.GetGlobalResourceObject("SyviTra",
                                                                        "msg_remarks_FarmConfigChanged",
                                                                        CultureInfo.CurrentCulture);
                    return LicenseStatus.FarmConfigurationChanged;
                }
                else
                {
                    return LicenseStatus.Activated;
                }
            }
            else
            {
                // Returning the input status unchanged means a caller comparing against Activated
                // treats every other status as not activated.
                return license.Status;
            }
        }
        #endregion
    }
}
