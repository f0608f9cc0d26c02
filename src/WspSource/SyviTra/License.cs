using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Permissions;
using System.Web;

namespace SyviTra
{
	/// <summary>
	/// Provides encapsulation for a license.
	/// </summary>
	public class License : IComparable<License>
	{
		private int _id;
		private string _orderId;
		private string _productName;
		private SyviTra.Common.LicenseEdition _edition;
		private Version _keyVersion;
		private string _plk;
		private string _uan;
		private DateTime? _expiration;
		private SyviTra.Common.LicenseStatus _status;
		private string _algorithm;
		private string _remarks;
		private string _companyName;
		private DateTime? _lastVerifiedTimestamp;
		private string _usedKeys;
		private bool _isProductUninstalled;
		private DateTime? _keyUploadedDate;
		private Period _trialPeriod;
		private Version _productVersion;

		#region Public properties

		/// <summary>
		/// Gets or sets the unique id of this license.
		/// </summary>
		public int Id
		{
			get { return this._id; }
			set { this._id = value; }
		}
		/// <summary>
		/// Gets or sets the order id for this license.
		/// </summary>
		public string OrderId
		{
			get { return this._orderId; }
			set { this._orderId = value; }
		}
		/// <summary>
		/// Gets or sets the product name for this license.
		/// </summary>
		public string ProductName
		{
			get { return this._productName; }
			set { this._productName = value; }
		}
		/// <summary>
		/// Gets or sets the license edition type.
		/// </summary>
		public SyviTra.Common.LicenseEdition Edition
		{
			get { return this._edition; }
			set { this._edition = value; }
		}
		/// <summary>
		/// Gets or sets the version of this license.
		/// </summary>
		public Version KeyVersion
		{
			get { return this._keyVersion; }
			set { this._keyVersion = value; }
		}
		/// <summary>
		/// Gets or sets the PLK of this license.
		/// </summary>
		public string Plk
		{
			get { return this._plk; }
			set { this._plk = value; }
		}
		/// <summary>
		/// Gets or sets the UAN of this license.
		/// </summary>
		public string Uan
		{
			get { return this._uan; }
			set { this._uan = value; }
		}
		/// <summary>
		/// Gets or sets the expiration date of this license.
		/// </summary>
		public DateTime? Expiration
		{
			get { return this._expiration; }
			set { this._expiration = value; }
		}
		/// <summary>
		/// Gets or sets the licenses activation status for this product.
		/// </summary>
		public SyviTra.Common.LicenseStatus Status
		{
			get { return this._status; }
			set { this._status = value; }
		}
		/// <summary>
		/// Gets or sets the license generation algorithm.
		/// </summary>
		public string GenerationAlgorithm
		{
			get { return this._algorithm; }
			set { this._algorithm = value; }
		}
		/// <summary>
		/// Gets or sets remarks for status changes (such as the reason for an invalid or disabled license). 
		/// </summary>
		public string Remarks
		{
			get { return this._remarks; }
			set { this._remarks = value; }
		}
		/// <summary>
		/// Gets or sets the company name for which this license is assigned.
		/// </summary>
		public string CompanyName
		{
			get { return this._companyName; }
			set { this._companyName = value; }
		}
		/// <summary>
		/// Gets or sets the used keys for this license.
		/// The value is a string containing all the used keys, separated by the Constants.UsedKeysDelimiter character.
		/// </summary>
		public string UsedKeys
		{
			get { return this._usedKeys; }
			set { this._usedKeys = value; }
		}
		/// <summary>
		/// Gets or sets the product information as to whether a product has been uninstalled.
		/// A normal product will have both Status=Activated and IsProductUninstalled=false.
		/// </summary>
		public bool IsProductUninstalled
		{
			get { return this._isProductUninstalled; }
			set { this._isProductUninstalled = value; }
		}
		/// <summary>
		/// Gets or sets the discovered version of product installed in the farm.
		/// </summary>
		public Version ProductVersion
		{
			get { return this._productVersion; }
			set { this._productVersion = value; }
		}

		/// <summary>
		/// Gets or sets the last verified timestamp of this license.
		/// </summary>
		public DateTime? LastVerifiedTimestamp
		{
			get { return this._lastVerifiedTimestamp; }
			set { this._lastVerifiedTimestamp = value; }
		}
		/// <summary>
		/// Gets or sets the date when the current PLK has been imported.
		/// </summary>
		public DateTime? KeyUploadedDate
		{
			get { return this._keyUploadedDate; }
			set { this._keyUploadedDate = value; }
		}
		/// <summary>
		/// Gets or sets the trial period for this license.
		/// </summary>
		public Period TrialPeriod
		{
			get { return this._trialPeriod; }
			set { this._trialPeriod = value; }
		}

		#endregion

		#region Public static fields

		/// <summary>
		/// Defines a comparison method for the license edition.
		/// </summary>
		public static Comparison<License> EditionComparison = delegate(License license1, License license2)
		{
			// Editions are ordered by their enum values. A null license throws.
			return license1.Edition.CompareTo(license2.Edition);
		};

		/// <summary>
		/// Defines a comparison method for the license status.
		/// </summary>
		public static Comparison<License> StatusComparison = delegate(License license1, License license2)
		{
			// Statuses are ordered by their enum values. A null license throws.
			return license1.Status.CompareTo(license2.Status);
		};

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public License()
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Generates UAN for this license.
		/// </summary>
		/// <returns>The UAN for this license.</returns>
		/// <exception cref="InvalidDataException">Thrown if there is mismatch between the fields.</exception>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public string GenerateUan()
		{
			// The result depends on this license's current field values. Any field changed before
			// this call changes the UAN.
			var generator = KeyGeneratorFactory.CreateUanGenerator(this);
			return generator.GenerateKey();
		}

		/// <summary>
		/// Activates the current license with the given activation file.
		/// </summary>
		/// <param name="olkFileContent">The encrypted content of the activation file.</param>
		/// <returns>This license.</returns>
		/// <exception cref="System.Security.Cryptography.CryptographicException">Thrown if the activation file could not be read correctly.</exception>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public ReturnMessage Activate(byte[] olkFileContent)
		{
			// The decoder is created before any other check, so an unreadable file throws even for
			// a license that has no PLK.
			var decoder = KeyFileDecoderFactory.CreateFileDecoder(olkFileContent);
			ReturnMessage result = new ReturnMessage();

			// The hybrid branch runs before the empty PLK and order id check below, so a hybrid
			// file can fill in a license that has no PLK yet.
			if (decoder.KeyFileType == Common.LicenseKeyType.Hybrid)
			{
				License licenseFromFile = decoder.Decode();
				// Checking database (Status 3).
				string usedKeysTemp = Common.Constants.UsedKeysDelimiter + this._usedKeys + Common.Constants.UsedKeysDelimiter;
				string plkTemp = Common.Constants.UsedKeysDelimiter + licenseFromFile.Plk + Common.Constants.UsedKeysDelimiter;
				if (usedKeysTemp.Contains(plkTemp))
				{
					BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
					BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.Activate(byte[]): Offline key already used (Status 3).", this.GetType());
					BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
					result.Result = Common.LicenseOperation.Fail;
					result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_OfflineKeyAlreadyUsed", System.Globalization.CultureInfo.CurrentCulture);
					return result;
				}
				// Passing true enforces the same major version. Any result other than Update is
				// returned unchanged at the end of the branch, together with its message.
				result = CanUpdateWith(licenseFromFile, true);
				if (result.Result == Common.LicenseOperation.Update)
				{
					string uan = GenerateUan();
					if (uan == licenseFromFile.Uan)
					{
						// Updating database (Status 2).
						DataAccess.LicenseData licenseData = new DataAccess.LicenseData();
						// One timestamp is taken so that the stored upload date and the in-memory
						// one are identical.
						DateTime uploadedDate = DateTime.Now;
						Dictionary<string, object> updatedValues = new Dictionary<string, object>();
						updatedValues.Add(Common.Constants.ListColumnAlgorithm, licenseFromFile.GenerationAlgorithm);
						updatedValues.Add(Common.Constants.ListColumnCompanyName, licenseFromFile.CompanyName);
						updatedValues.Add(Common.Constants.ListColumnEdition, (int)licenseFromFile.Edition);
						updatedValues.Add(Common.Constants.ListColumnExpiration, licenseFromFile.Expiration);
						updatedValues.Add(Common.Constants.ListColumnOrderId, licenseFromFile.OrderId);
						updatedValues.Add(Common.Constants.ListColumnPlk, licenseFromFile.Plk);
						updatedValues.Add(Common.Constants.ListColumnKeyVersion, licenseFromFile.KeyVersion);
						updatedValues.Add(Common.Constants.ListColumnStatus, (int)Common.LicenseStatus.Activated);
						updatedValues.Add(Common.Constants.ListColumnUsedKeys, licenseFromFile.UsedKeys);
						updatedValues.Add(Common.Constants.ListColumnUan, licenseFromFile.Uan);
						updatedValues.Add(Common.Constants.ListColumnPLKUploadedDate, uploadedDate);
						// The in-memory fields are only copied after the database write succeeds,
						// so a failed write leaves this object matching the stored row.
						if (!licenseData.UpdateLicense(this._id, updatedValues))
						{
							result.Result = Common.LicenseOperation.Fail;
							result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_CouldNotActivateNow", System.Globalization.CultureInfo.CurrentCulture);
							return result;
						}

						this._algorithm = licenseFromFile.GenerationAlgorithm;
						this._companyName = licenseFromFile.CompanyName;
						this._edition = licenseFromFile.Edition;
						this._expiration = licenseFromFile.Expiration;
						this._orderId = licenseFromFile.OrderId;
						this._plk = licenseFromFile.Plk;
						this._keyVersion = licenseFromFile.KeyVersion;
						this._status = Common.LicenseStatus.Activated;
						this._usedKeys = licenseFromFile.UsedKeys;
						this._uan = licenseFromFile.Uan;
						this._keyUploadedDate = uploadedDate;
						// KeyVersion has already been taken from the file here. A null KeyVersion
						// throws on ToString.
						result.Message = String.Format(System.Globalization.CultureInfo.CurrentCulture, (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_ProductActivated",
							System.Globalization.CultureInfo.CurrentCulture), this._productName, this._keyVersion.ToString());
						result.Result = Common.LicenseOperation.Update;
					}
					else
					{
						BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
						BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.Activate(byte[]): Could not verify UAN. Activation failed.", this.GetType());
						BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
						result.Result = Common.LicenseOperation.Fail;
						result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_VerificationFailedToActivate", System.Globalization.CultureInfo.CurrentCulture);
						return result;
					}
				}
				// Reached with the CanUpdateWith result unchanged when the update was not allowed.
				return result;
			}
			

			// If this is targeted towards a major version, then there may not be any PLK at all.
			if (String.IsNullOrEmpty(this._plk) || String.IsNullOrEmpty(this._orderId))
			{
				BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
				BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.Activate(byte[]): PLK or Order Id is null.", this.GetType());
				BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
				result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_CannotActivateKeyEmpty", System.Globalization.CultureInfo.CurrentCulture);
				result.Result = Common.LicenseOperation.Fail;
				return result;
			}
			// Results returned before this point carry AffectedId only when CanUpdateWith filled
			// it in.
			result.AffectedId = this._id;

			if (decoder.KeyFileType == Common.LicenseKeyType.Activation)
			{
				License licenseFromFile = decoder.Decode();

				// Checking database (Status 4).
				string usedKeysTemp = Common.Constants.UsedKeysDelimiter + this._usedKeys + Common.Constants.UsedKeysDelimiter;
				string plkTemp = Common.Constants.UsedKeysDelimiter + licenseFromFile.Plk + Common.Constants.UsedKeysDelimiter;
				if (usedKeysTemp.Contains(plkTemp))
				{
					BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
					BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.Activate(byte[]): Offline key already used (Status 4).", this.GetType());
					BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
					result.Result = Common.LicenseOperation.Fail;
					result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_OfflineKeyAlreadyUsed", System.Globalization.CultureInfo.CurrentCulture);
					return result;
				}

				// Checking UAN.
				string uan = GenerateUan();
				// The file must carry the same company, product, key version, edition and order id
				// as this license, and a PLK different from the current one. Version's == operator
				// compares by value, so two equal versions from different sources match.
				if (uan == licenseFromFile.Uan
					&& this._plk != licenseFromFile.Plk
					&& this._companyName == licenseFromFile.CompanyName
					&& this._productName == licenseFromFile.ProductName
					&& this._keyVersion == licenseFromFile.KeyVersion
					&& this._edition == licenseFromFile.Edition
					&& this._orderId == licenseFromFile.OrderId)
				{
					// Updating database with Status = 2
					DataAccess.LicenseData licenseData = new DataAccess.LicenseData();
					Dictionary<string, object> updatedValues = new Dictionary<string, object>();
					updatedValues.Add(Common.Constants.ListColumnPlk, licenseFromFile.Plk);
					updatedValues.Add(Common.Constants.ListColumnUan, licenseFromFile.Uan);
					updatedValues.Add(Common.Constants.ListColumnStatus, (int)Common.LicenseStatus.Activated);
					updatedValues.Add(Common.Constants.ListColumnUsedKeys, licenseFromFile.UsedKeys);
					updatedValues.Add(Common.Constants.ListColumnRemarks, String.Empty);
					// Only PLK, UAN, status, used keys and remarks are written. The other identity
					// fields were already required to be equal above.
					if (licenseData.UpdateLicense(this._id, updatedValues))
					{
						this._status = Common.LicenseStatus.Activated;
						this._plk = licenseFromFile.Plk;
						this._usedKeys = licenseFromFile.UsedKeys;
						this._remarks = String.Empty;
						result.Result = Common.LicenseOperation.Update;
						result.Message = String.Format(System.Globalization.CultureInfo.CurrentCulture, (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_ProductActivated",
							System.Globalization.CultureInfo.CurrentCulture), this._productName, this._keyVersion.ToString());
					}
					else
					{
						BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
						BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.Activate(byte[]): UpdateLicense() failed.", this.GetType());
						BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
						result.Result = Common.LicenseOperation.Fail;
						result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_CouldNotActivateNow", System.Globalization.CultureInfo.CurrentCulture);
					}
					return result;
				}
				BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
				BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.Activate(byte[]): Parameter verification failed.", this.GetType());
				BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
				result.Result = Common.LicenseOperation.Fail;
				result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_VerificationFailedToActivate", System.Globalization.CultureInfo.CurrentCulture);
				return result;
			}

			BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
			BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.Activate(byte[]): Invalid activation file.", this.GetType());
			BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
			result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_InvalidActivationFile", System.Globalization.CultureInfo.CurrentCulture);
			result.Result = Common.LicenseOperation.Fail;
			return result;
		}

		/// <summary>
		/// Online activates the current license with the activation server by submitting order id and UAN.
		/// </summary>
		/// <returns>True if the license has been activated, false otherwise.</returns>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public bool Activate()
		{
			if (String.IsNullOrEmpty(this._plk) || String.IsNullOrEmpty(this._orderId))
			{
				BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
				BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.Activate(): PLK or Order Id is null. Activation failed.", this.GetType());
				BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
				return false;
			}

			// The UAN is generated locally and sent with the order id. It is stored only if the
			// server reports success.
			string uan = GenerateUan();
			RalveVia.LicenseActivation activationProxy = new SyviTra.RalveVia.LicenseActivation();
			activationProxy.Url = Common.General.GetWebServiceProperties();

			// Exceptions from the web service call propagate. Nothing is written to the database
			// before this point.
			string xmlOutput = activationProxy.ActivateLicense(this._orderId, uan);

			// Parse the result.
			string message = String.Empty;
			bool successful = false;
			ParseResultsFromWebservice(xmlOutput, out successful, out message);

			if (successful)
			{
				DataAccess.LicenseData licenseData = new DataAccess.LicenseData();
				Dictionary<string, object> updatedValues = new Dictionary<string, object>();
				updatedValues.Add(Common.Constants.ListColumnUan, uan);
				updatedValues.Add(Common.Constants.ListColumnStatus, (int)Common.LicenseStatus.Activated);
				updatedValues.Add(Common.Constants.ListColumnRemarks, String.Empty);
				if (licenseData.UpdateLicense(this._id, updatedValues))
				{
					this._uan = uan;
					this._status = Common.LicenseStatus.Activated;
					this._remarks = String.Empty;
					return true;
				}
				// Activation succeeded on the server but could not be recorded locally.
				return false;
			}
			else
			{
				DataAccess.LicenseData licenseData = new DataAccess.LicenseData();
				Dictionary<string, object> updatedValues = new Dictionary<string, object>();
				updatedValues.Add(Common.Constants.ListColumnStatus, (int)Common.LicenseStatus.OnlineActivationFailed);
				updatedValues.Add(Common.Constants.ListColumnRemarks, message);
				// On failure the server's message is kept as the remarks. False is returned
				// whether or not this write succeeds.
				if (licenseData.UpdateLicense(this._id, updatedValues))
				{
					this._status = Common.LicenseStatus.OnlineActivationFailed;
					this._remarks = message;
				}
				BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
				BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.CanActivate(byte[]): Offline key already used.", this.GetType());
				BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
				return false;
			}
		}

		/// <summary>
		/// Determines whether this license can be activated with the information provided in an activation file.
		/// </summary>
		/// <param name="olkFileContent">The encrypted content of the activation file.</param>
		/// <returns>True if the license can be activated, false  if the information in the file indicates otherwise.</returns>
		/// <exception cref="System.Security.Cryptography.CryptographicException">Thrown if the activation file could not be read correctly.</exception>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public ReturnMessage CanActivate(byte[] olkFileContent)
		{

			// This mirrors the activation-file branch of Activate(byte[]) without writing
			// anything. Hybrid files are not handled here and are reported as invalid. There is no
			// empty PLK or order id check.
			var decoder = KeyFileDecoderFactory.CreateFileDecoder(olkFileContent);
			ReturnMessage result = new ReturnMessage();
			result.AffectedId = this._id;

			if (decoder.KeyFileType == Common.LicenseKeyType.Activation)
			{
				License licenseFromFile = decoder.Decode();

				// Checking database.
				string usedKeysTemp = Common.Constants.UsedKeysDelimiter + this._usedKeys + Common.Constants.UsedKeysDelimiter;
				string plkTemp = Common.Constants.UsedKeysDelimiter + licenseFromFile.Plk + Common.Constants.UsedKeysDelimiter;
				if (usedKeysTemp.Contains(plkTemp))
				{
					BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
					BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.CanActivate(byte[]): Offline key already used.", this.GetType());
					BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
					result.Result = Common.LicenseOperation.Fail;
					result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_OfflineKeyAlreadyUsed", System.Globalization.CultureInfo.CurrentCulture);
					return result;
				}

				// Checking UAN.
				string uan = GenerateUan();
				if (uan == licenseFromFile.Uan
					&& this._plk != licenseFromFile.Plk
					&& this._companyName == licenseFromFile.CompanyName
					&& this._productName == licenseFromFile.ProductName 
					&& this._keyVersion == licenseFromFile.KeyVersion
					&& this._edition == licenseFromFile.Edition
					&& this._orderId == licenseFromFile.OrderId)
				{
					result.Result = Common.LicenseOperation.Update;
					result.Message = String.Format(System.Globalization.CultureInfo.CurrentCulture, (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_ProductCanBeActivated",
							System.Globalization.CultureInfo.CurrentCulture), this._productName, this._keyVersion.ToString());
				}
				else
				{
					BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
					BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.CanActivate(byte[]): Could not verify the parameters. Activation failed.", this.GetType());
					BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
					result.Result = Common.LicenseOperation.Fail;
					result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_VerificationFailedToActivate", System.Globalization.CultureInfo.CurrentCulture);
				}
				return result;
			}

			BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
			BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.CanActivate(byte[]): Not a valid offline key file.", this.GetType());
			BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
			result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_InvalidActivationFile", System.Globalization.CultureInfo.CurrentCulture);
			result.Result = Common.LicenseOperation.Fail;
			return result;
		}

		/// <summary>
		/// Converts the license to a dictionary.
		/// </summary>
		/// <returns>The dictionary containing all the properties (in small caps initial format) and their appropriate values.</returns>
		public Dictionary<string, object> ToDictionary()
		{
			// Since all properties are nullable (except edition and status), do not give them a default value here.
			// Let the database operations take care of them.
			return new Dictionary<string, object>()
			{
				{ Common.Constants.ListColumnProductName, this._productName },
				{ Common.Constants.ListColumnEdition, (int)this._edition },
				{ Common.Constants.ListColumnKeyVersion, this._keyVersion },
				{ Common.Constants.ListColumnPlk, this._plk },
				{ Common.Constants.ListColumnExpiration, this._expiration },
				{ Common.Constants.ListColumnStatus, (int)this._status },
				{ Common.Constants.ListColumnAlgorithm, this._algorithm },
				{ Common.Constants.ListColumnRemarks, this._remarks },
				{ Common.Constants.ListColumnCompanyName, this._companyName },
				{ Common.Constants.ListColumnLastVerifiedTimestamp, this._lastVerifiedTimestamp.HasValue ? this._lastVerifiedTimestamp.Value : DateTime.Now },
				{ Common.Constants.ListColumnOrderId, this._orderId },
				{ Common.Constants.ListColumnUsedKeys, this._usedKeys },
				{ Common.Constants.ListColumnIsProductUninstalled, this._isProductUninstalled },
				// Intentionally do not set Uan. Set it only when generated.
				{ Common.Constants.ListColumnPLKUploadedDate, this._keyUploadedDate },
				{ Common.Constants.ListColumnProductVersion, this._productVersion }
			};
		}

		/// <summary>
		/// Updates the verification status and last verified timestamp of this license with the encapsulated License (recommended).
		/// The encapsulated license contains this license's data.
		/// </summary>
		/// <exception cref="InvalidDataException">Thrown if there is mismatch between the fields.</exception>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public void UpdateVerifiedStatus()
		{
			// This overload always resynchronizes the license files.
			LicenseVerifier verifier = LicenseVerifierFactory.CreateLicenseVerifier(this);
			verifier.VerifyAndModify();
			// Do this after updating the PLK.
			UpdateLastVerifiedTimestamp(true);
		}

		/// <summary>
		/// Updates the verification status and last verified timestamp of this license with the encapsulated License (recommended).
		/// The encapsulated license contains this license's data.
		/// </summary>
		/// <param name="synchronizeLicenseFiles">True if the license files should be also resync'ed with the database. False will time and effort.</param>
		/// <exception cref="InvalidDataException">Thrown if there is mismatch between the fields.</exception>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public void UpdateVerifiedStatus(bool synchronizeLicenseFiles)
		{
			LicenseVerifier verifier = LicenseVerifierFactory.CreateLicenseVerifier(this);
			verifier.VerifyAndModify();
			// Do this after updating the PLK.
			UpdateLastVerifiedTimestamp(synchronizeLicenseFiles);
		}

		/// <summary>
		/// Updates the version of this license.
		/// </summary>
		/// <param name="version">The version of this product installed in the farm.</param>
		/// <param name="synchronizeLicenses">True if the license files should be also resync'ed with the database. False will time and effort.</param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public bool UpdateProductVersion(Version version, bool synchronizeLicenses)
		{
			DataAccess.LicenseData licenseData = new DataAccess.LicenseData();
			Dictionary<string, object> updatedValues = new Dictionary<string, object>();
			// Deliberately not updating Remarks so that we are not overwriting any other potential important information.
			updatedValues.Add(Common.Constants.ListColumnProductVersion, version);
			// The in-memory field changes only after the database write succeeds.
			if (licenseData.UpdateLicense(this._id, updatedValues, synchronizeLicenses))
			{
				this._productVersion = version;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates the install status of this license.
		/// </summary>
		/// <param name="isUninstalled">True if the product has been uninstalled, false otherwise.</param>
		/// <param name="synchronizeLicenses">True if the license files should be also resync'ed with the database. False will time and effort.</param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public bool UpdateInstallStatus(bool isUninstalled, bool synchronizeLicenses)
		{
			DataAccess.LicenseData licenseData = new DataAccess.LicenseData();
			Dictionary<string, object> updatedValues = new Dictionary<string, object>();
			// Deliberately not updating Remarks so that we are not overwriting any other potential important information.
			updatedValues.Add(Common.Constants.ListColumnIsProductUninstalled, isUninstalled);
			if (licenseData.UpdateLicense(this._id, updatedValues, synchronizeLicenses))
			{
				this._isProductUninstalled = isUninstalled;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates the edition of this license to trial.
		/// </summary>
		/// <param name="synchronizeLicenses">True if the license files should be also resync'ed with the database. False will time and effort.</param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public bool UpdateTrialVersion(bool synchronizeLicenses)
		{
			DataAccess.LicenseData licenseData = new DataAccess.LicenseData();
			Dictionary<string, object> updatedValues = new Dictionary<string, object>();
			// Deliberately not updating Remarks so that we are not overwriting any other potential important information.
			updatedValues.Add(Common.Constants.ListColumnEdition, (int)Common.LicenseEdition.Trial);
			if (licenseData.UpdateLicense(this._id, updatedValues, synchronizeLicenses))
			{
				this._edition = Common.LicenseEdition.Trial;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updated the trial license details.
		/// </summary>
		/// <param name="productVersion">The version of installed in the farm.</param>
		/// <param name="TrialPeriod">The trial period.</param>
		/// <param name="synchronizeLicenses">True if the license files should be also resync'ed with the database. False will time and effort.</param>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public bool OverwriteTrialInformation(Version productVersion, Period TrialPeriod, bool synchronizeLicenses)
		{
			// An oversized period is silently replaced by the default here, whereas
			// UpdateTrialPeriod throws. A null period throws on ToTimeSpan.
			if (TrialPeriod.ToTimeSpan() > Common.Constants.MaximumTrialTimeSpan)
			// If it throws, then something is wrong anyways.
			{
				TrialPeriod = Common.Constants.DefaultTrialPeriod;
			}

			DataAccess.LicenseData licenseData = new DataAccess.LicenseData();
			Dictionary<string, object> updatedValues = new Dictionary<string, object>();
			updatedValues.Add(Common.Constants.ListColumnKeyVersion, productVersion);
			updatedValues.Add(Common.Constants.ListColumnStatus, (int)Common.LicenseStatus.NotActivated);
			updatedValues.Add(Common.Constants.ListColumnEdition, (int)Common.LicenseEdition.Trial);
			updatedValues.Add(Common.Constants.ListColumnTrialPeriod, TrialPeriod);
			updatedValues.Add(Common.Constants.ListColumnPLKUploadedDate, DateTime.Now);
			updatedValues.Add(Common.Constants.ListColumnExpiration, TrialPeriod.AddToDate(DateTime.Now));
			// With the PLK cleared, Activate() and the activation-file path of Activate(byte[])
			// fail on the empty-PLK check. Only a hybrid file can then activate this license.
			updatedValues.Add(Common.Constants.ListColumnPlk, String.Empty);
			if (licenseData.UpdateLicense(this._id, updatedValues, synchronizeLicenses))
			{
				this._status = Common.LicenseStatus.NotActivated;
				this._edition = Common.LicenseEdition.Trial;
				this._trialPeriod = TrialPeriod;
				// Each DateTime.Now call reads the clock afresh, so the in-memory expiration and
				// upload date can differ slightly from the values stored above.
				this._expiration = TrialPeriod.AddToDate(DateTime.Now);
				this._keyVersion = productVersion;
				this._keyUploadedDate = DateTime.Now;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates the trial period for this license.
		/// </summary>
		/// <param name="trialPeriod">The new trial period value.</param>
		/// <param name="synchronizeLicenses">True if the license files should be also resync'ed with the database. False will time and effort.</param>
		/// <returns>True if it updated</returns>
		/// <exception cref="InvalidDataException">Thrown if the trial period value is too high.</exception>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		public bool UpdateTrialPeriod(Period trialPeriod, bool synchronizeLicenses)
		{
			// The comparison is strict, so a period exactly equal to the maximum is accepted.
			if (trialPeriod.ToTimeSpan() > Common.Constants.MaximumTrialTimeSpan)
			{
				throw new InvalidDataException((string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_CannotAddTrial",
					System.Globalization.CultureInfo.CurrentCulture));
			}

			DataAccess.LicenseData licenseData = new DataAccess.LicenseData();
			Dictionary<string, object> updatedValues = new Dictionary<string, object>();
			// Deliberately not updating Remarks so that we are not overwriting any other potential important information.
			updatedValues.Add(Common.Constants.ListColumnTrialPeriod, trialPeriod);
			if (licenseData.UpdateLicense(this._id, updatedValues, synchronizeLicenses))
			{
				this._trialPeriod = trialPeriod;
				return true;
			}
			BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
			BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.UpdateTrialPeriod(Period, bool): Failed to update license info.", this.GetType());
			BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
			return false;
		}

		/// <summary>
		/// Updates this license in the SharePoint 2010 Lists.
		/// </summary>
		/// <returns>True if the operation is successful, false otherwise.</returns>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		internal bool Update()
		{
			// This overload always resynchronizes the license files.
			return Update(true);
		}

		/// <summary>
		/// Updates this license in the SharePoint 2010 Lists.
		/// </summary>
		/// <param name="synchronizeLicenseFiles">True if the license files should be also resync'ed with the database. False will time and effort.</param>
		/// <returns>True if the operation is successful, false otherwise.</returns>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		internal bool Update(bool synchronizeLicenseFiles)
		{
			// Product name, product version, trial period, install status and last verified
			// timestamp are not written here. They have their own update methods.
			DataAccess.LicenseData licenseData = new DataAccess.LicenseData();
			Dictionary<string, object> updatedValues = new Dictionary<string, object>();
			updatedValues.Add(Common.Constants.ListColumnEdition, (int)this._edition);
			updatedValues.Add(Common.Constants.ListColumnKeyVersion, this._keyVersion);
			updatedValues.Add(Common.Constants.ListColumnCompanyName, this._companyName);
			updatedValues.Add(Common.Constants.ListColumnPlk, this._plk);
			updatedValues.Add(Common.Constants.ListColumnExpiration, this._expiration);
			updatedValues.Add(Common.Constants.ListColumnStatus, (int)this._status);
			updatedValues.Add(Common.Constants.ListColumnRemarks, this._remarks);
			updatedValues.Add(Common.Constants.ListColumnOrderId, this._orderId);
			updatedValues.Add(Common.Constants.ListColumnUan, this._uan);
			updatedValues.Add(Common.Constants.ListColumnUsedKeys, this._usedKeys);
			updatedValues.Add(Common.Constants.ListColumnPLKUploadedDate, this._keyUploadedDate);
			return licenseData.UpdateLicense(this._id, updatedValues, synchronizeLicenseFiles);
		}

		internal ReturnMessage CanUpdateWith(License newLicense)
		{
			// The default of false allows a move to a lower version.
			return CanUpdateWith(newLicense, false);
		}

		// Specifying false (default) to enforceSameMajorVersions currently results in version downgrade when the activation is moved from a newer version to an older version.
		//
		// Details: Sometimes, a user may install a new version on the target machine, activate it, then install an older version on the target machine and activate it.
		// In these cases, we want to make sure that downgrading the version is possible, therefore the default false value.
		// Before calling this, User Interface code should enforce a same version or a higher version.
		//
		// If true, this method ensures that major versions are same and then checks for other things.
		/// <summary>
		/// Determines whether the provided EULL update is applicable for this license.
		/// </summary>
		/// <param name="newLicense">The new license to upload.</param>
		/// <param name="enforceSameMajorVersions">Whether to enforce major version update or not</param>
		/// <returns>An indicator of whether the update is possible or not.</returns>
		internal ReturnMessage CanUpdateWith(License newLicense, bool enforceSameMajorVersions)
		{
			ReturnMessage result = new ReturnMessage();
			result.AffectedId = this._id;

			// Product names are compared without regard to case. A null product name on either
			// license throws.
			if (this._productName.ToUpperInvariant() == newLicense.ProductName.ToUpperInvariant())
			{
				string usedKeysTemp = Common.Constants.UsedKeysDelimiter + this._usedKeys + Common.Constants.UsedKeysDelimiter;
				string plkTemp = Common.Constants.UsedKeysDelimiter + newLicense.Plk + Common.Constants.UsedKeysDelimiter;
				// A key equal to the current PLK is rejected even when it is not in the used-keys
				// list.
				if (usedKeysTemp.Contains(plkTemp) || this._plk == newLicense.Plk)
				{
					BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
					BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.CanUpdateWith(License, bool): Trying to upload a used key.", this.GetType());
					BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
					result.Result = Common.LicenseOperation.Fail;
					result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_KeyIsUsed", System.Globalization.CultureInfo.CurrentCulture);
					return result;
				}

				// Lower versions cannot be uploaded, period.
				// Note that if the edition is trial, a higher version may update over it.
				// After the trial ends (i.e. status is DeactivatedByTrial), another license can be uploaded.
				if (newLicense.KeyVersion.Major < this._keyVersion.Major)
				{
					// Either a trial is installed, or activation has been revoked. Accept new licenses of higher/same versions.
					if (this._edition == Common.LicenseEdition.Trial ||
						this._status != Common.LicenseStatus.Activated)
					{
						if (newLicense.Edition == Common.LicenseEdition.Full)
						{
							// Inside this branch the majors always differ, so with
							// enforceSameMajorVersions set this always fails. Only the false
							// default reaches the downgrade result.
							if (enforceSameMajorVersions && this._keyVersion.Major != newLicense.KeyVersion.Major)
							{
								BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
								BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.CanUpdateWith(Period, bool): Major versions are not same (Status 1).", this.GetType());
								BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
								result.Result = Common.LicenseOperation.Fail;
								result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_DifferentMajorVersionCannotUpdate", System.Globalization.CultureInfo.CurrentCulture);
								return result;
							}
							else
							{
								result.Result = Common.LicenseOperation.Update;
								result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_TrialCanBeUpgraded", System.Globalization.CultureInfo.CurrentCulture);
								return result;
							}
						}
					}
					BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
					BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.CanUpdateWith(Period, bool): Trying to update a higher version.", this.GetType());
					BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
					result.Result = Common.LicenseOperation.Fail;
					result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_HigherVersionPresent", System.Globalization.CultureInfo.CurrentCulture);
					return result;
				}
				// A trial never replaces a full edition, whatever the versions.
				if (this._edition == Common.LicenseEdition.Full &&
						newLicense.Edition == Common.LicenseEdition.Trial)
				{
					BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
					BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.CanUpdateWith(Period, bool): Trying to upload a trial version on a full version.", this.GetType());
					BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
					result.Result = Common.LicenseOperation.Fail;
					result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_FullVersionPresent", System.Globalization.CultureInfo.CurrentCulture);
					return result;
				}
				if (enforceSameMajorVersions && this._keyVersion.Major != newLicense.KeyVersion.Major)
				{
					BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
					BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.CanUpdateWith(Period, bool): Major versions are not same (Status 2).", this.GetType());
					BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
					result.Result = Common.LicenseOperation.Fail;
					result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_DifferentMajorVersionCannotUpdate", System.Globalization.CultureInfo.CurrentCulture);
					return result;
				}
				// Version equality compares every component, so 3.2 against 3.2 gives
				// msg_SameVersionCanUpdate. Any other version that got this far gives
				// msg_CanUpgrade, including 3.1 over 3.2.
				if (this._keyVersion == newLicense.KeyVersion)
				{
					result.Result = Common.LicenseOperation.Update;
					result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_SameVersionCanUpdate", System.Globalization.CultureInfo.CurrentCulture);
					return result;
				}
				result.Result = Common.LicenseOperation.Update;
				result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_CanUpgrade", System.Globalization.CultureInfo.CurrentCulture);
				return result;
			}
			BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
			BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.CanUpdateWith(Period, bool): Product name could not be compared.", this.GetType());
			BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
			result.Result = Common.LicenseOperation.Fail;
			result.Message = (string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_KeyComparisonFailed", System.Globalization.CultureInfo.CurrentCulture);
			return result;
		}
		#endregion

		#region IComparable Members

		public int CompareTo(License other)
		{
			// This sorts by product name using the string's culture-sensitive, case-sensitive
			// comparison. A null product name or a null other throws.
			return this._productName.CompareTo(other.ProductName);
		}

		#endregion

		#region Internal methods

		private static void ParseResultsFromWebservice(string webServiceOutput, out bool result, out string message)
		{
			System.Xml.XmlDocument xmlOutput = new System.Xml.XmlDocument();
			// With no resolver, external entities or DTDs referenced in the response are not
			// fetched.
			xmlOutput.XmlResolver = null;
			xmlOutput.LoadXml(webServiceOutput);
			System.Xml.XmlNode resultNode = xmlOutput.SelectSingleNode(Common.Constants.ResultXPath);
			System.Xml.XmlNode messageNode = xmlOutput.SelectSingleNode(Common.Constants.MessageXPath);

			message = "";
			result = false;
			// A missing result node leaves result false without throwing, so the caller takes its
			// failure path.
			if (resultNode != null && resultNode.InnerText != null)
			{
				// The result and message texts arrive encrypted and are decrypted before use.
				// bool.TryParse accepts True or False in any case, with surrounding whitespace.
				string resultStr = Common.Cryptography.Decrypt(resultNode.InnerText);
				if (!bool.TryParse(resultStr, out result))
				{
					BraleTo.SharePoint.Diagnostics.TraceProvider.RegisterTraceProvider();
					BraleTo.SharePoint.Diagnostics.TraceProvider.WriteTrace(Microsoft.SharePoint.Administration.TraceSeverity.Verbose, "Debug", "SyviTra.License.ParseResultsFromWebservice(ParseResultsFromWebservice, out bool, out string): Could not parse the web service result.", typeof(License));
					BraleTo.SharePoint.Diagnostics.TraceProvider.UnregisterTraceProvider();
					// A result that decrypts to something other than a boolean throws. Activate()
					// does not catch this, so the exception reaches its caller.
					throw new ImproperResponseException((string)HttpContext.GetGlobalResourceObject("SyviTra", "msg_NoResponse",
						System.Globalization.CultureInfo.CurrentCulture));
				}
			}

			if (messageNode != null && messageNode.InnerText != null)
			{
				message = Common.Cryptography.Decrypt(messageNode.InnerText);
			}
		}

		/// <summary>
		/// Updates the last verified timestamp of this license.
		/// </summary>
		/// <returns>True on success, false otherwise.</returns>
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
		private bool UpdateLastVerifiedTimestamp(bool synchronizeLicenseFiles)
		{
			DataAccess.LicenseData licenseData = new DataAccess.LicenseData();
			// One timestamp is used so the stored value and the in-memory value match.
			DateTime timestamp = DateTime.Now;
			Dictionary<string, object> updatedValues = new Dictionary<string, object>();
			// Status and remarks are rewritten together with the timestamp. Whatever values this
			// object holds after verification are therefore stored.
			updatedValues.Add(Common.Constants.ListColumnStatus, (int)this._status);
			updatedValues.Add(Common.Constants.ListColumnRemarks, this._remarks);
			updatedValues.Add(Common.Constants.ListColumnLastVerifiedTimestamp, timestamp);
			if (licenseData.UpdateLicense(this._id, updatedValues, synchronizeLicenseFiles))
			{
				this._lastVerifiedTimestamp = timestamp;
				return true;
			}
			return false;
		}
		#endregion
	}
}
