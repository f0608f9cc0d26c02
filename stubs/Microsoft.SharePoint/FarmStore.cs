// Stand-in for the SharePoint farm's configuration and content databases: the whole farm (its id, its
// lists with their fields and items, and its timer job definitions) is kept in one XML file in a folder
// (environment variable SHAREPOINT_FARM_DIR, else a fixed folder under the temp path), so that every
// process on this machine sees one farm.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Reads and writes the farm file.
    /// </summary>
    internal static class FarmStore
    {
        private static readonly object Sync = new object();

        /// <summary>
        /// Gets the farm's folder.
        /// </summary>
        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SHAREPOINT_FARM_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Path.GetTempPath(), "sharepoint-farm");
                }

                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private static string FilePath
        {
            get { return Path.Combine(Folder, "farm.xml"); }
        }

        /// <summary>
        /// Loads the farm, creating it with a new id the first time.
        /// </summary>
        internal static XElement Load()
        {
            lock (Sync)
            {
                if (!File.Exists(FilePath))
                {
                    XElement farm = new XElement("farm", new XAttribute("id", Guid.NewGuid()));
                    Save(farm);
                    return farm;
                }

                return XElement.Load(FilePath);
            }
        }

        /// <summary>
        /// Loads the farm, applies a change and saves it.
        /// </summary>
        internal static void Change(Action<XElement> change)
        {
            lock (Sync)
            {
                XElement farm = Load();
                change(farm);
                Save(farm);
            }
        }

        /// <summary>
        /// Finds a list of the farm by its id.
        /// </summary>
        internal static XElement List(XElement farm, Guid id)
        {
            return farm.Elements("list").First(list => (Guid)list.Attribute("id") == id);
        }

        private static void Save(XElement farm)
        {
            string temp = FilePath + "." + Guid.NewGuid().ToString("N");
            farm.Save(temp);
            if (File.Exists(FilePath))
            {
                File.Replace(temp, FilePath, null);
            }
            else
            {
                File.Move(temp, FilePath);
            }
        }
    }
}
