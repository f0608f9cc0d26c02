// Stand-in for the Microsoft.SharePoint namespace of the SharePoint object model: sites, webs, lists,
// fields, items and CAML queries, kept in the farm file (see FarmStore).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A site collection.
    /// </summary>
    public class SPSite : IDisposable
    {
        private readonly string _url;

        /// <summary>
        /// Unlike SharePoint, whose constructor throws FileNotFoundException when no site exists at
        /// the URL, this stub accepts any URL and only keeps it for OpenWeb.
        /// </summary>
        public SPSite(string requestUrl)
        {
            this._url = requestUrl;
        }

        public SPWebApplication WebApplication
        {
            get { return new SPWebApplication(); }
        }

        public SPWeb OpenWeb()
        {
            return new SPWeb(this, this._url);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A web site of a site collection.
    /// </summary>
    public class SPWeb : IDisposable
    {
        internal SPWeb(SPSite site, string url)
        {
            this.Site = site;
            this.Url = url;
        }

        public SPSite Site { get; private set; }

        public string Url { get; private set; }

        public bool AllowUnsafeUpdates { get; set; }

        public SPListCollection Lists
        {
            get { return new SPListCollection(); }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The lists of a web site, as the farm file holds them now.
    /// </summary>
    public class SPListCollection : IEnumerable<SPList>
    {
        private readonly List<SPList> _lists = FarmStore.Load().Elements("list").Select(list => new SPList(list)).ToList();

        public SPList this[string title]
        {
            get { return this.Find(list => string.Equals(list.Title, title, StringComparison.OrdinalIgnoreCase)); }
        }

        public SPList this[Guid id]
        {
            get { return this.Find(list => list.ID == id); }
        }

        /// <summary>
        /// This stub ignores the description and the template type; SharePoint uses both when it
        /// creates the list.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            Guid id = Guid.NewGuid();
            FarmStore.Change(farm => farm.Add(new XElement("list", new XAttribute("id", id), new XAttribute("title", title),
                new XAttribute("hidden", false), new XAttribute("nextId", 1))));
            return id;
        }

        public IEnumerator<SPList> GetEnumerator()
        {
            return this._lists.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private SPList Find(Func<SPList, bool> match)
        {
            SPList found = this._lists.FirstOrDefault(match);
            if (found == null)
            {
                throw new ArgumentException("List does not exist.");
            }

            return found;
        }
    }

    /// <summary>
    /// A list: its properties are read when it is opened.
    /// </summary>
    public class SPList
    {
        private readonly XElement _data;

        internal SPList(XElement data)
        {
            this._data = data;
            this.Fields = new SPFieldCollection(this, data);
        }

        public Guid ID
        {
            get { return (Guid)this._data.Attribute("id"); }
        }

        public string Title
        {
            get { return (string)this._data.Attribute("title"); }
        }

        public bool Hidden
        {
            get { return (bool)this._data.Attribute("hidden"); }
            set { this._data.SetAttributeValue("hidden", value); }
        }

        public SPFieldCollection Fields { get; private set; }

        public SPListItemCollection Items
        {
            get
            {
                XElement list = FarmStore.List(FarmStore.Load(), this.ID);
                return new SPListItemCollection(this, list.Elements("item").Select(item => new SPListItem(this.ID, (int)item.Attribute("id"),
                    item.Elements("value").ToDictionary(value => (string)value.Attribute("field"), value => value.Value))));
            }
        }

        public void Update()
        {
            bool hidden = this.Hidden;
            FarmStore.Change(farm => FarmStore.List(farm, this.ID).SetAttributeValue("hidden", hidden));
        }

        /// <summary>
        /// Evaluates the CAML that the query holds: OrderBy on a FieldRef, and a Where of Eq and Or.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            // Only a Where of Eq and Or and a single OrderBy field are evaluated, Eq compares the
            // field's text with the trimmed Value whatever its Type, and sorting is always
            // ascending whatever the Ascending attribute says; SharePoint evaluates the full CAML
            // schema.
            XElement caml = XElement.Parse("<Query>" + query.Query + "</Query>");
            IEnumerable<SPListItem> items = this.Items;
            XElement where = caml.Element("Where");
            if (where != null)
            {
                items = items.Where(item => Matches(where.Elements().First(), item));
            }

            XElement orderBy = caml.Element("OrderBy");
            if (orderBy != null)
            {
                string field = (string)orderBy.Element("FieldRef").Attribute("Name");
                items = items.OrderBy(item => item[field], Comparer<object>.Default);
            }

            return new SPListItemCollection(this, items);
        }

        private static bool Matches(XElement condition, SPListItem item)
        {
            switch (condition.Name.LocalName)
            {
                case "Or":
                    return condition.Elements().Any(part => Matches(part, item));
                case "Eq":
                    string field = (string)condition.Element("FieldRef").Attribute("Name");
                    return Convert.ToString(item[field], CultureInfo.InvariantCulture) == condition.Element("Value").Value.Trim();
                default:
                    throw new SPException("Unsupported CAML element: " + condition.Name);
            }
        }
    }

    /// <summary>
    /// The fields of a list.
    /// </summary>
    public class SPFieldCollection
    {
        private readonly SPList _list;
        private readonly XElement _data;

        internal SPFieldCollection(SPList list, XElement data)
        {
            this._list = list;
            this._data = data;
        }

        public bool ContainsField(string fieldName)
        {
            return this._data.Elements("field").Any(field => (string)field.Attribute("name") == fieldName);
        }

        /// <summary>
        /// Returns the display name as given; SharePoint returns the internal name it assigns,
        /// which can differ from the display name.
        /// </summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            XElement field = new XElement("field", new XAttribute("name", strDisplayName), new XAttribute("type", type), new XAttribute("required", bRequired));
            this._data.Add(field);
            FarmStore.Change(farm => FarmStore.List(farm, this._list.ID).Add(new XElement(field)));
            return strDisplayName;
        }
    }

    /// <summary>
    /// A set of list items.
    /// </summary>
    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPList _list;
        private readonly List<SPListItem> _items;

        internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items)
        {
            this._list = list;
            this._items = items.ToList();
        }

        public int Count
        {
            get { return this._items.Count; }
        }

        public SPListItem this[int index]
        {
            get { return this._items[index]; }
        }

        public SPListItem Add()
        {
            return new SPListItem(this._list.ID, 0, new Dictionary<string, string>());
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem found = this._items.FirstOrDefault(item => item.ID == id);
            if (found == null)
            {
                throw new ArgumentException("Item does not exist.");
            }

            return found;
        }

        public IEnumerator<SPListItem> GetEnumerator()
        {
            return this._items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// A list item: "ID" is its automatic int id, the other fields hold text.
    /// </summary>
    public class SPListItem
    {
        private readonly Guid _listId;
        private readonly Dictionary<string, string> _values;

        internal SPListItem(Guid listId, int id, Dictionary<string, string> values)
        {
            this._listId = listId;
            this.ID = id;
            this._values = values;
        }

        public int ID { get; private set; }

        /// <summary>
        /// Values other than ID come back as stored text, or null when unset, and the setter stores
        /// the ToString of what it gets; SharePoint keeps and returns typed values such as DateTime
        /// or bool.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                if (fieldName == "ID")
                {
                    return this.ID;
                }

                string value;
                return this._values.TryGetValue(fieldName, out value) ? value : null;
            }

            set
            {
                this._values[fieldName] = value == null ? null : value.ToString();
            }
        }

        /// <summary>
        /// Saves the item, giving a new item the list's next id.
        /// </summary>
        public void Update()
        {
            FarmStore.Change(farm =>
            {
                XElement list = FarmStore.List(farm, this._listId);
                if (this.ID == 0)
                {
                    this.ID = (int)list.Attribute("nextId");
                    list.SetAttributeValue("nextId", this.ID + 1);
                    list.Add(new XElement("item", new XAttribute("id", this.ID)));
                }

                XElement item = list.Elements("item").First(element => (int)element.Attribute("id") == this.ID);
                item.RemoveNodes();
                foreach (KeyValuePair<string, string> pair in this._values)
                {
                    item.Add(new XElement("value", new XAttribute("field", pair.Key), pair.Value));
                }
            });
        }
    }

    /// <summary>
    /// A CAML query.
    /// </summary>
    public class SPQuery
    {
        public string Query { get; set; }
    }

    public enum SPListTemplateType
    {
        GenericList = 100
    }

    public enum SPFieldType
    {
        Text = 2,
        Note = 3,
        DateTime = 4,
        Boolean = 8
    }

    public class SPException : Exception
    {
        public SPException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Runs code with the farm account's rights: here, the code just runs.
    /// </summary>
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>
        /// This stub runs the delegate under the caller's own identity; SharePoint runs it as the
        /// application pool account.
        /// </summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }
}
