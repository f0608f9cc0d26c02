/*
 * Reads and writes license records kept as items of a SharePoint list on the site whose URL is
 * read from the registry. One shared instance, reached through Instance, reads that URL once at
 * construction, and each method opens and disposes its own SPSite and SPWeb. Read methods build
 * CAML strings and pass them to GetCamlQueryResult, which can run the query with elevated
 * privileges. Write methods convert date fields to text, append to the used-keys field, and store
 * every value through Cryptography.Encrypt. UpdateLicense can then queue a one-time timer job
 * through SynchronizeLicenseFiles, while the static farm helpers read the registry URL again for
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Security.Permissions;
using SyviTra.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using BraleTo.SharePoint.Diagnostics;
using System.Globalization;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;

namespace SyviTra.DataAccess
{
    /// <summary>
    /// This class directly interacts with Database and returns resultant Database
    /// </summary>
    internal class LicenseData
    {
        #region Singleton

        /// <summary>
        /// CAML for one item: {0} takes the integer item ID, so id 7 gives &lt;Value
        /// Type="Counter"&gt;7&lt;/Value&gt;. It holds only the Where and OrderBy parts because
        /// SPQuery.Query expects the contents of a query without an outer Query element.
        /// </summary>
        private string CAML_LICENSE_WHERE_ID =
            "<OrderBy><FieldRef Name=\"ID\" /></OrderBy><Where><Eq><FieldRef Name=\"ID\" /><Value Type=\"Counter\">{0}</Value></Eq></Where>";

        /// <summary>
        /// Created on first use of Instance and then shared by every caller; _syncRoot exists only
        /// to guard its creation.
        /// </summary>
        private static LicenseData _instance;
        private static object _syncRoot = new Object();
        private string _siteUrl;
        /// <summary>
        /// {0} takes a field's internal name. GetAllLicenseItems passes
        /// Constants.ListColumnProductName ("Field1"), so sorting uses that column's stored text,
        /// which the write methods here store encrypted.
        /// </summary>
        private string CAML_ALL_LICENSE_ITEMS =
            "<OrderBy><FieldRef Name=\"{0}\" /></OrderBy>";

        /// <summary>
        /// Singleton Class
        /// </summary>
        public static LicenseData Instance
        {

            get
            {
                // Double-checked locking: this outer test skips the lock once the instance exists.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        // Second test inside the lock, so two threads that both saw null before
                        // locking do not each create an instance.
                        if (_instance == null)
                        {
                            _instance = new LicenseData();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Can be null, because ReadRegistry returns null when the registry subkey or the value is
        /// missing. Of the instance methods, only GetLicenseList reads it again when it is empty.
        /// </summary>
        internal string SiteUrl
        {
            get { return _siteUrl; }
        }
        #endregion

        #region Constructors
        internal LicenseData()
        {
            // ReadRegistry upper-cases the name, so this reads the value
            // "CENTRALADMINISTRATIONURL" under Constants.CentralAdminRegistryKey in
            // HKEY_LOCAL_MACHINE.
            _siteUrl = General.ReadRegistry(Constants.CentralAdministrationURL);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the License Item based on the ID from the SPListItemsCollection
        /// </summary>
        /// <param name="id"> ID of the list item</param>
        /// <returns> The Item with the ID</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal SPListItem GetLicenseItem(int id)
        {
            using (SPSite site = new SPSite(_siteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // Fills the ID into the single-item CAML with the invariant culture, so the
                    // number is written without culture-specific grouping.
                    string camlQuery = string.Format(CultureInfo.InvariantCulture, this.CAML_LICENSE_WHERE_ID, id);
                    // The last argument (true) makes the query run with elevated privileges.
                    SPListItemCollection licenseItems = GetCamlQueryResult(web, Constants.LicenseListName, camlQuery,true);
                    try
                    {
                        // An item is returned only when exactly one row matches. Zero rows, or
                        // more than one, fall through to the null at the end.
                        if (licenseItems != null && licenseItems.Count > 0 && (licenseItems.Count <= 1))
                        {
                            return licenseItems[0];
                        }
                    }
                    catch (SPException spEx)
                    {
                        // An SPException is traced and not rethrown, so the caller gets null, the
                        // same result as when nothing matches. Each trace write is bracketed by
                        // the Register and Unregister calls.
                        TraceProvider.RegisterTraceProvider();
                        TraceProvider.WriteTrace(spEx, GetType());
                        TraceProvider.UnregisterTraceProvider();
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is traced and then rethrown with a bare throw, which
                        // keeps the original stack trace.
                        TraceProvider.RegisterTraceProvider();
                        TraceProvider.WriteTrace(ex, GetType());
                        TraceProvider.UnregisterTraceProvider();
                        throw;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all the license items from the SPListItemsCollections Sorted on ProductName
        /// </summary>
        /// <returns> The all the license items</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal SPListItemCollection GetAllLicenseItems()
        {
            using (SPSite site = new SPSite(_siteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    string camlQuery = string.Format(CultureInfo.InvariantCulture, this.CAML_ALL_LICENSE_ITEMS, Constants.ListColumnProductName);
                    return GetCamlQueryResult(web, Constants.LicenseListName, camlQuery,true);
                }
            }
        }

        /// <summary>
        /// Gets the license items that are specified in the List of ItemIds
        /// </summary>
        /// <param name="itemIds"></param>
        /// <returns>The Collection of ListItems with the specified ids</returns>
        internal SPListItemCollection GetItems(List<int> itemIds)
        {
            using (SPSite site = new SPSite(_siteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {

                    // An empty string means the ID list was null or empty. In that case no query
                    // runs and the method returns null rather than an empty collection.
                    string camlQuery = BuildQueryForItemIds(itemIds);
                    if (!string.IsNullOrEmpty(camlQuery))
                    {
                        return GetCamlQueryResult(web, Constants.LicenseListName, camlQuery,true);
                    }
                    return null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds the List Item
        /// </summary>
        /// <param name="listItemElements"></param>
        /// <returns>the auto generated ID for the list Item</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal int AddListItem(Dictionary<String, Object> listItemElements)
        {
            using (SPSite site = new SPSite(_siteUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    // The URL is copied out before elevation because objects created inside the
                    // RunWithElevatedPrivileges delegate carry the elevated identity, but the
                    // outer web does not.
                    String webUrl = web.Url;
                    int newItemId = 0;
                    SPSecurity.RunWithElevatedPrivileges(delegate
                    {
                        using (SPSite elevatedSite = new SPSite(webUrl))
                        {
                            SPWeb elevatedWeb = elevatedSite.OpenWeb();
                            // Lets the write go through without the form-digest check SharePoint
                            // otherwise applies to updates.
                            elevatedWeb.AllowUnsafeUpdates = true;
                            SPList list = elevatedWeb.Lists[Constants.LicenseListName];
                            SPListItem newItem = list.Items.Add();
                            foreach (String searchField in listItemElements.Keys)
                            {
                                String val = "";
                                // These three internal names (Field11, Field6, Field15) hold
                                // dates. The dictionary value must be a DateTime or null, or the
                                // cast below throws. A null value leaves val as "".
                                if (searchField == Constants.ListColumnLastVerifiedTimestamp || searchField == Constants.ListColumnExpiration || searchField == Constants.ListColumnPLKUploadedDate)
                                {
                                    DateTime? fileDateTime = null;
                                    if (listItemElements[searchField] != null)
                                    {
                                        fileDateTime = (DateTime)listItemElements[searchField];
                                    }
                                    if (fileDateTime != null && fileDateTime.HasValue)
                                    {
                                        // The date is stored as text produced by Converter, not as
                                        // a native DateTime field value.
                                        val = Converter.ConvertDateToUKCultureString(fileDateTime.Value);
                                    }
                                }
                                else
                                {
                                    // Every other field is stored as its ToString() text, and null
                                    // becomes "".
                                    val = listItemElements[searchField] == null ? "" : listItemElements[searchField].ToString();
                                }
                                // Every supplied key is written encrypted, empty strings included.
                                newItem[searchField] = Cryptography.Encrypt(val);
                            }

                            newItem.Update();
                            // The ID is read only after Update, because the list assigns it when
                            // the item is saved.
                            newItemId = newItem.ID;
                        }
                    });

                    return newItemId;
                }
            }
        }

        /// <summary>
        /// For Synchronizing LicenseFiles between other wfes
        /// </summary>
        private static void SynchronizeLicenseFiles()
        {
            // Replaces any earlier one-time job with a fresh job scheduled for now. Any failure is
            // traced at Verbose level and swallowed, so UpdateLicense never learns that
            // synchronization failed.
            try
            {
                SPWebService spWebService = SPWebService.ContentService;
                if (spWebService != null)
                {
                    foreach (SPJobDefinition jobDefinition in spWebService.JobDefinitions)
                    {
                        // A job counts as the earlier one-time job when either its Name or its
                        // Title equals the constant name.
                        if (jobDefinition.Name == Constants.OneTimeJobdefinitionName || jobDefinition.Title == Constants.OneTimeJobdefinitionName)
                        {
                            TraceProvider.RegisterTraceProvider();
                            TraceProvider.WriteTrace(TraceSeverity.Verbose, "TimerJob Deleted Name : " + jobDefinition.Name, typeof(LicenseCollection));
                            TraceProvider.UnregisterTraceProvider();

                            // The earlier job is deleted so the new job can be registered under
                            // the same name.
                            jobDefinition.Delete(); // to overtake the initial job definition
                        }
                    }
                }
                // The job is attached to the content web service with lock type None, so it is not
                // held to a single server.
                UpdateLicenseFilesJob updateLicenseFilesJob = new UpdateLicenseFilesJob(Constants.OneTimeJobdefinitionName, spWebService, null, SPJobLockType.None);
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "OneTime License Job SPWebService : " + spWebService.TypeName, typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();

                // A one-time schedule at the current time makes the timer service run the job on
                // its next pass. Update then saves the job definition.
                SPOneTimeSchedule schedule = new SPOneTimeSchedule(DateTime.Now); //trigger immediately
                updateLicenseFilesJob.Schedule = schedule;
                updateLicenseFilesJob.Update();
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, "OneTimeSchedule TimerJob Updated", typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();
            }
            catch (Exception ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.Verbose, ex.ToString(), typeof(LicenseCollection));
                TraceProvider.UnregisterTraceProvider();
            }
        }

        /// <summary>
        /// Updates the List Item
        /// </summary>
        /// <param name="listItemId">The list Item ID</param>
        /// <param name="listItemElements">Dictionary of field vs. column value</param>
        /// <param name="synchronizeLicenseFiles">should call SynchronizeLicenseFiles or not ( may be a license file exported in bulk, )</param>
        /// <returns>whether UpdateLicense is successfull</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal bool UpdateLicense(int listItemId, Dictionary<String, Object> listItemElements, Boolean synchronizeLicenseFiles)
        {
            // The whole update runs elevated, and the site is opened inside the delegate so that
            // it carries the elevated identity.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(_siteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        web.AllowUnsafeUpdates = true;
                        SPList list = web.Lists[Constants.LicenseListName];
                        SPListItem listItem = list.Items.GetItemById(listItemId);
                        if (listItem != null)
                        {
                            foreach (String searchField in listItemElements.Keys)
                            {
                                String val = "";
                                // Date fields follow the same rule as in AddListItem: DateTime or
                                // null, with null stored as an empty value.
                                if (searchField == Constants.ListColumnLastVerifiedTimestamp || searchField == Constants.ListColumnExpiration || searchField == Constants.ListColumnPLKUploadedDate)
                                {
                                    DateTime? fileDateTime = null;
                                    if (listItemElements[searchField] != null)
                                    {
                                        fileDateTime = (DateTime)listItemElements[searchField];
                                    }
                                    if (fileDateTime != null && fileDateTime.HasValue)
                                    {
                                        val = Converter.ConvertDateToUKCultureString(fileDateTime.Value);
                                    }
                                }
                                else if (searchField == Constants.ListColumnUsedKeys)
                                {
                                    // add delimiter if previous value exists
                                    if (listItem[searchField] != null && !String.IsNullOrEmpty(listItem[searchField].ToString()))
                                    {
                                        // The stored list is decrypted and the new key is
                                        // appended. For example, a stored "A,B" plus "C" gives
                                        // "A,B,C", while a null new value keeps "A,B" unchanged.
                                        val = Cryptography.Decrypt(listItem[searchField].ToString()) +
                                                (listItemElements[searchField] == null ? "" : Constants.UsedKeysDelimiter + listItemElements[searchField].ToString());
                                    }
                                    else
                                    {
                                        // With no earlier value, the new key is stored alone with
                                        // no leading delimiter, so "C" stays "C".
                                        val = (listItemElements[searchField] == null ? "" : listItemElements[searchField].ToString());
                                    }
                                }
                                else
                                {
                                    val = (listItemElements[searchField] == null ? "" : listItemElements[searchField].ToString());
                                }
                                // The whole resulting string is encrypted again, so UsedKeys is
                                // always stored as a single encrypted value.
                                listItem[searchField] = Cryptography.Encrypt(val);
                            }
                        }
                        // All fields are saved in one Update, after every key has been applied.
                        listItem.Update();
                        // Synchronization runs after the save and inside the elevated delegate, so
                        // the job changes are also made with elevated rights.
                        if (synchronizeLicenseFiles)
                        {
                            SynchronizeLicenseFiles();
                        }
                    }
                }
            });
            // Failures show up as exceptions rather than as false; when no exception escapes, the
            // result is true.
            return true;
        }

        /// <summary>
        /// For when Directly written to DB
        /// </summary>
        /// <param name="listItemId"></param>
        /// <param name="listItemElements"></param>
        /// <returns></returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal bool UpdateLicense(int listItemId, Dictionary<String, Object> listItemElements)
        {
            // This overload always queues the file-synchronization job after the update.
            return UpdateLicense(listItemId, listItemElements, true);
        }

        /// <summary>
        /// Counts web front-end servers in the farm. It reads the registry URL itself instead of
        /// using the instance. A server in the SingleServer role sets the count to 1 and ends the
        /// loop. Otherwise, each online service instance whose TypeName matches adds one, so two
        /// servers each with one such instance give 2.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static Int32 FindWfeServerCount()
        {
            int wfeServerCount = 0;
            string siteUrl = General.ReadRegistry(Constants.CentralAdministrationURL);
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(siteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPFarm farm = web.Site.WebApplication.Farm;
                        SPServerCollection servers = farm.Servers;
                        foreach (SPServer srvr in servers)
                        {
                            if (srvr.Role == SPServerRole.SingleServer)
                            {
                                wfeServerCount = 1;
                                break;
                            }
                            foreach (SPServiceInstance svcInst in srvr.ServiceInstances)
                            {
                                if (svcInst.TypeName.Equals(Constants.WebFrontEndWebServiceTypename) && svcInst.Status ==
                                            SPObjectStatus.Online)
                                {
                                    wfeServerCount++;
                                }
                            }
                        }
                    }
                }
            });
            return wfeServerCount;
        }

        /// <summary>
        /// Gets The FarmId
        /// </summary>
        /// <returns>ideally returns 36 characters of the string of type GUID</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static String GetFarmId()
        {
            // Starts empty and is overwritten inside the delegate, which runs synchronously before
            // the return. Guid.ToString() in its default format gives 36 characters with hyphens.
            string farmId = string.Empty;
            string siteUrl = General.ReadRegistry(Constants.CentralAdministrationURL);
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(siteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        farmId = web.Site.WebApplication.Farm.Id.ToString();
                    }
                }
            });
            return farmId;
        }

        /// <summary>
        /// Get Collection of the resulting set of listitems based on the caml query.
        /// </summary>
        /// <param name="web"></param>
        /// <param name="listName">The list which has to be queried</param>
        /// <param name="camlQuery">The query to fetch item in camlquery</param>
        /// <param name="isRunWithElevatedPrivileges">true/false for RunWithElevatedPrivileges </param>
        /// <returns>SPListItemCollection</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal static SPListItemCollection GetCamlQueryResult(SPWeb web, String listName, String camlQuery,bool isRunWithElevatedPrivileges)
        {
            // Set inside the delegate through closure capture, so the result is available after
            // either way of running it.
            SPListItemCollection licenseItems = null;
            SPSecurity.CodeToRunElevated codeToRun = delegate
            {
                // Applies to the web passed in by the caller, not to a newly opened web.
                web.AllowUnsafeUpdates = true;
                SPQuery spQuery = new SPQuery();
                spQuery.Query = camlQuery;
                licenseItems = web.Lists[listName].GetItems(spQuery);
            };
            // The flag decides whether the query runs through RunWithElevatedPrivileges or is
            // called directly. Every caller in this class passes true.
            if (isRunWithElevatedPrivileges)
            {
                SPSecurity.RunWithElevatedPrivileges(codeToRun);
            }
            else
            {
                codeToRun();
            }
            return licenseItems;
        }

        /// <summary>
        /// Get SPList of License List
        /// </summary>
        /// <returns></returns>
        internal SPList GetLicenseList()
        {
            SPList splist = null;
            // Reads the URL again only when it is empty, so a value that was missing at
            // construction can still be picked up later.
            if (string.IsNullOrEmpty(_siteUrl))
            {
                _siteUrl = General.ReadRegistry(Constants.CentralAdministrationURL);
            }
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite site = new SPSite(_siteUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        foreach (SPList list in web.Lists)
                        {
                            // Titles are compared case-insensitively through ToUpperInvariant. The
                            // loop does not stop at a match, so if several lists match, the last
                            // one is returned; if none match, the result is null.
                            if (list.Title.ToUpperInvariant() == Constants.LicenseListName.ToUpperInvariant())
                            {
                                splist = list;
                            }
                        }
                    }
                }
            });
            return splist;
        }
        /// <summary>
        /// builds the linq query on the list of itemIds.
        /// </summary>
        /// <param name="itemIds">the List of item Ids</param>
        /// <returns>the string query</returns>
        private static string BuildQueryForItemIds(List<int> itemIds)
        {
            // Returns an empty string for a null or empty list, which GetItems takes as a signal
            // to run no query.
            if (itemIds == null || itemIds.Count == 0)
            {
                return string.Empty;
            }
            StringBuilder camlQuery = new StringBuilder();
            bool isFirstTime = true;
            // A CAML Or takes exactly two children, so the IDs are nested. For [3,5,9]: Eq3, then
            // Or(Eq3,Eq5), then Or(Or(Eq3,Eq5),Eq9).
            foreach (int itemId in itemIds)
            {
                if (isFirstTime)
                {
                    isFirstTime = false;
                    camlQuery.Append(@"<Eq>
                                            <FieldRef Name='ID' />
                                            <Value Type='Counter'>");
                    camlQuery.Append(itemId);
                    camlQuery.Append("</Value></Eq>");

                }
                else
                {
                    // Prepending Or and appending the new Eq followed by a closing Or wraps
                    // everything built so far as the first operand.
                    camlQuery.Insert(0, "<Or>");
                    camlQuery.Append(@"<Eq>
                                            <FieldRef Name='ID' />
                                            <Value Type='Counter'>");
                    camlQuery.Append(itemId);
                    camlQuery.Append("</Value></Eq>");
                    camlQuery.Append("</Or>");
                }
            }
            // The outer Where goes on last, once every ID has been nested. No OrderBy is added, so
            // the list's default ordering applies.
            camlQuery.Insert(0, "<Where>");
            camlQuery.Append("</Where>");

            return camlQuery.ToString();
        }
    }
}
