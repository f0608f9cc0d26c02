/*
 * Builds a filtered set of licenses from the license list. The constructor picks one private
 * filter method by view type and hands it as a GetLicenseData delegate to a LicenseCollection.
 * Each filter reads every license item, decrypts one column with Cryptography.Decrypt, converts
 * the result, collects the IDs of matching items and then fetches just those items by ID. Items
 * whose decrypted value is null or empty are left out of every filtered view but still appear in
 * the All view. Changing View rebuilds the collection through the same constructor logic.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using SyviTra.DataAccess;
using SyviTra.Common;

namespace SyviTra
{
    /// <summary>
    /// Represents a set of licenses installed to the farm based on the specified
    /// LicenseViewType.
    /// </summary>
    public class LicenseView
    {
        #region Member Variables
        /// <summary>
        /// Kept in step with _licenses by the constructor and the View setter.
        /// </summary>
        private LicenseViewType _view;
        /// <summary>
        /// Every branch of the constructor's switch assigns it, so it is never null after
        /// construction.
        /// </summary>
        private LicenseCollection _licenses;
        #endregion

        #region Properties
        /// <summary>
        /// Gets an IList&lt;License&gt; collection containing all the licenses in the view.
        /// </summary>
        public IList<License> Licenses
        {
            get
            {
                // Callers get a read-only view of the collection, so they cannot add or remove
                // licenses through this property.
                return _licenses.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets or sets the view type to be displayed.
        /// </summary>
        public LicenseViewType View
        {
            get
            {
                return _view;
            }
            set
            {
                _view = value;
                // Builds a throwaway view for the new type and keeps only its collection, so the
                // choice of filter lives in the constructor alone.
                _licenses = new LicenseView(value)._licenses;
            }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initialize an instance of LicenseView using default values.
        /// </summary>
        public LicenseView()
            : this(LicenseViewType.All)
        {
        }

        /// <summary>
        /// Initialize an instance of LicenseView using the specified LicenseViewType.
        /// </summary>
        /// <param name="view"></param>
        public LicenseView(LicenseViewType view)
        {
            _view = view;
            // Each case pairs a view type with its filter; All and any value outside the enum fall
            // to the default, which returns every item unfiltered.
            switch (view)
            {
                case LicenseViewType.TrialEdition:
                    // Only the method is passed, not the items, so when the filter actually runs
                    // is decided by LicenseCollection.
                    _licenses = new LicenseCollection(new LicenseCollection.GetLicenseData(GetTrialEditionLicenseItems));
                    break;
                case LicenseViewType.FullEdition:
                    _licenses = new LicenseCollection(new LicenseCollection.GetLicenseData(GetFullEditionLicenseItems));
                    break;
                case LicenseViewType.Activated:
                    _licenses = new LicenseCollection(new LicenseCollection.GetLicenseData(GetActivatedLicenseItems));
                    break;
                case LicenseViewType.NotActivated:
                    _licenses = new LicenseCollection(new LicenseCollection.GetLicenseData(GetNotActivatedLicenseItems));
                    break;
                case LicenseViewType.Expired:
                    _licenses = new LicenseCollection(new LicenseCollection.GetLicenseData(GetExpiredLicenseItems));
                    break;
                case LicenseViewType.Installed:
                    _licenses = new LicenseCollection(new LicenseCollection.GetLicenseData(GetInstalledLicenseItems));
                    break;
                case LicenseViewType.NotInstalled:
                    _licenses = new LicenseCollection(new LicenseCollection.GetLicenseData(GetNotInstalledLicenseItems));
                    break;
                default:
                    _licenses = new LicenseCollection(new LicenseCollection.GetLicenseData(GetAllLicenseItems));
                    break;
            }            
        }
        #endregion

        #region Methods
        /// <summary>
        /// Pattern shared by the filters below: load all items, decode one column per item, keep
        /// the IDs of matches, then load only those IDs. When nothing matches, an empty ID list is
        /// passed on to GetItems.
        /// </summary>
        private SPListItemCollection GetTrialEditionLicenseItems()
        {
            SPListItemCollection items = LicenseData.Instance.GetAllLicenseItems();
            List<int> filteredItems = new List<int>();
            foreach (SPListItem item in items)
            {
                // A missing column value becomes an empty string before decryption, so Decrypt is
                // never called with null here.
                string itemValue = item[Constants.ListColumnEdition] == null ? "" : item[Constants.ListColumnEdition].ToString();
                string value = Cryptography.Decrypt(itemValue);
                if (!string.IsNullOrEmpty(value))
                {
                    // Only a decoded edition equal to Trial is kept; items decoding to None or
                    // Full are dropped.
                    LicenseEdition edition = Converter.ConvertIntStringToLicenseEdition(value);
                    if (edition == LicenseEdition.Trial)
                    {
                        // The ID column is cast straight to int; these IDs are what GetItems
                        // resolves back to items.
                        filteredItems.Add((int)item[Constants.ListColumnID]);
                    }
                }
            }
            return LicenseData.Instance.GetItems(filteredItems);           
        }

        private SPListItemCollection GetFullEditionLicenseItems()
        {
            SPListItemCollection items = LicenseData.Instance.GetAllLicenseItems();
            List<int> filteredItems = new List<int>();
            foreach (SPListItem item in items)
            {
                string itemValue = item[Constants.ListColumnEdition] == null ? "" : item[Constants.ListColumnEdition].ToString();
                string value = Cryptography.Decrypt(itemValue);
                if (!string.IsNullOrEmpty(value))
                {
                    LicenseEdition edition = Converter.ConvertIntStringToLicenseEdition(value);
                    // Mirror of the trial filter, with Full as the only accepted edition.
                    if (edition == LicenseEdition.Full)
                    {
                        filteredItems.Add((int)item[Constants.ListColumnID]);
                    }
                }
            }
            return LicenseData.Instance.GetItems(filteredItems);
        }

        private SPListItemCollection GetActivatedLicenseItems()
        {
            SPListItemCollection items = LicenseData.Instance.GetAllLicenseItems();
            List<int> filteredItems = new List<int>();
            foreach (SPListItem item in items)
            {
                string itemValue = item[Constants.ListColumnStatus] == null ? "" : item[Constants.ListColumnStatus].ToString();
                string value = Cryptography.Decrypt(itemValue);
                if (!string.IsNullOrEmpty(value))
                {
                    LicenseStatus status = Converter.ConvertIntStringToLicenseStatus(value);
                    if (status == LicenseStatus.Activated)
                    {
                        filteredItems.Add((int)item[Constants.ListColumnID]);
                    }
                }
            }
            return LicenseData.Instance.GetItems(filteredItems);
        }

        private SPListItemCollection GetNotActivatedLicenseItems()
        {
            SPListItemCollection items = LicenseData.Instance.GetAllLicenseItems();
            List<int> filteredItems = new List<int>();
            foreach (SPListItem item in items)
            {
                string itemValue = item[Constants.ListColumnStatus] == null ? "" : item[Constants.ListColumnStatus].ToString();
                string value = Cryptography.Decrypt(itemValue);
                if (!string.IsNullOrEmpty(value))
                {
                    LicenseStatus status = Converter.ConvertIntStringToLicenseStatus(value);
                    // OnlineActivationFailed counts as not activated, so licenses whose online
                    // activation failed appear here along with plain NotActivated ones.
                    if (status == LicenseStatus.NotActivated || status == LicenseStatus.OnlineActivationFailed)
                    {
                        filteredItems.Add((int)item[Constants.ListColumnID]);
                    }
                }
            }
            return LicenseData.Instance.GetItems(filteredItems);
        }

        private SPListItemCollection GetExpiredLicenseItems()
        {
            SPListItemCollection items = LicenseData.Instance.GetAllLicenseItems();
            List<int> filteredItems = new List<int>();
            foreach (SPListItem item in items)
            {
                string itemValue = item[Constants.ListColumnStatus] == null ? "" : item[Constants.ListColumnStatus].ToString();
                string value = Cryptography.Decrypt(itemValue);
                if (!string.IsNullOrEmpty(value))
                {
                    LicenseStatus status = Converter.ConvertIntStringToLicenseStatus(value);
                    // FarmConfigurationChanged licenses are grouped with expired ones, so this
                    // view and the Activated view never share an item.
                    if (status == LicenseStatus.Expired || status == LicenseStatus.FarmConfigurationChanged)
                    {
                        filteredItems.Add((int)item[Constants.ListColumnID]);
                    }
                }
            }
            return LicenseData.Instance.GetItems(filteredItems);
        }

        private SPListItemCollection GetInstalledLicenseItems()
        {
            SPListItemCollection items = LicenseData.Instance.GetAllLicenseItems();
            List<int> filteredItems = new List<int>();
            foreach (SPListItem item in items)
            {
                // The flag is stored encrypted as text and read back as a Boolean string.
                string itemValue = item[Constants.ListColumnIsProductUninstalled] == null ? "" : item[Constants.ListColumnIsProductUninstalled].ToString();
                string value = Cryptography.Decrypt(itemValue);
                if (!string.IsNullOrEmpty(value))
                {
                     // Convert.ToBoolean accepts only "True" or "False" in any letter case,
                     // ignoring surrounding whitespace; any other decrypted text throws
                     // FormatException and aborts the whole filter.
                     bool isUninstalled = Convert.ToBoolean(value);
                     if (!isUninstalled)
                     {
                            filteredItems.Add((int)item[Constants.ListColumnID]);
                     }                                        
                }
            }
            return LicenseData.Instance.GetItems(filteredItems);
        }

        private SPListItemCollection GetNotInstalledLicenseItems()
        {
            SPListItemCollection items = LicenseData.Instance.GetAllLicenseItems();
            List<int> filteredItems = new List<int>();
            foreach (SPListItem item in items)
            {
                string itemValue = item[Constants.ListColumnIsProductUninstalled] == null ? "" : item[Constants.ListColumnIsProductUninstalled].ToString();
                string value = Cryptography.Decrypt(itemValue);
                if (!string.IsNullOrEmpty(value))
                {
                     // Inverse of the installed filter: only items whose flag decodes to true are
                     // kept, so the two views split the items that carry a parsable flag between
                     // them.
                     bool isUninstalled = Convert.ToBoolean(value);
                     if (isUninstalled)
                     {
                         filteredItems.Add((int)item[Constants.ListColumnID]);
                     }                                        
                }
            }
            return LicenseData.Instance.GetItems(filteredItems);
        }

        /// <summary>
        /// Used by the All view and by the default case for unrecognized view types; nothing is
        /// decoded, so items with empty columns are included too.
        /// </summary>
        private SPListItemCollection GetAllLicenseItems()
        {
            return LicenseData.Instance.GetAllLicenseItems();
        }
        #endregion
        
    }
}
