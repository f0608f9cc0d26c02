// Stand-in for the Microsoft.SharePoint.Administration namespace of the SharePoint object model: the
// farm (its id and its one server, this machine), the content web service and its timer job
// definitions, kept in the farm file (see FarmStore). Timer jobs are run by SharePoint's timer
// service, which is not rebuilt here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity
    {
        None = 0,
        Unexpected = 10,
        Monitorable = 15,
        Verbose = 100
    }

    public enum SPJobLockType
    {
        None = 0
    }

    public enum SPServerRole
    {
        WebFrontEnd = 1,
        SingleServer = 3
    }

    public enum SPObjectStatus
    {
        Online = 0
    }

    /// <summary>
    /// The farm.
    /// </summary>
    public class SPFarm
    {
        internal SPFarm()
        {
        }

        public Guid Id
        {
            get { return (Guid)FarmStore.Load().Attribute("id"); }
        }

        public SPServerCollection Servers
        {
            get { return new SPServerCollection(new List<SPServer> { new SPServer() }); }
        }
    }

    public class SPServerCollection : ReadOnlyCollection<SPServer>
    {
        internal SPServerCollection(IList<SPServer> servers)
            : base(servers)
        {
        }
    }

    /// <summary>
    /// The farm's one server, this machine, running the web application service.
    /// </summary>
    public class SPServer
    {
        internal SPServer()
        {
        }

        public SPServerRole Role
        {
            get { return SPServerRole.SingleServer; }
        }

        public IEnumerable<SPServiceInstance> ServiceInstances
        {
            get { return new[] { new SPServiceInstance() }; }
        }
    }

    public class SPServiceInstance
    {
        internal SPServiceInstance()
        {
        }

        public string TypeName
        {
            get { return "Windows SharePoint Services Web Application"; }
        }

        public SPObjectStatus Status
        {
            get { return SPObjectStatus.Online; }
        }
    }

    public class SPWebApplication
    {
        internal SPWebApplication()
        {
        }

        public SPFarm Farm
        {
            get { return new SPFarm(); }
        }
    }

    /// <summary>
    /// A farm service with its timer job definitions.
    /// </summary>
    public class SPService
    {
        internal SPService(string typeName)
        {
            this.TypeName = typeName;
        }

        public string TypeName { get; private set; }

        /// <summary>
        /// Gets a snapshot of the job definitions, each as its own type.
        /// </summary>
        public List<SPJobDefinition> JobDefinitions
        {
            get { return FarmStore.Load().Elements("job").Select(SPJobDefinition.FromXml).ToList(); }
        }
    }

    public class SPWebService : SPService
    {
        private SPWebService()
            : base("Microsoft SharePoint Foundation Web Application")
        {
        }

        public static SPWebService ContentService
        {
            get { return new SPWebService(); }
        }
    }

    /// <summary>
    /// A timer job definition: saved by name, restored through its parameterless constructor.
    /// </summary>
    public class SPJobDefinition
    {
        public SPJobDefinition()
        {
        }

        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType)
        {
            this.Name = name;
        }

        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            this.Name = name;
        }

        public string Name { get; set; }

        public string Title { get; set; }

        public SPSchedule Schedule { get; set; }

        public virtual void Execute(Guid targetInstanceId)
        {
        }

        /// <summary>
        /// Saves the job definition, replacing one of the same name.
        /// </summary>
        public void Update()
        {
            FarmStore.Change(farm =>
            {
                farm.Elements("job").Where(job => (string)job.Attribute("name") == this.Name).Remove();
                farm.Add(new XElement("job", new XAttribute("type", this.GetType().AssemblyQualifiedName), new XAttribute("name", this.Name),
                    new XAttribute("title", this.Title ?? string.Empty), new XAttribute("schedule", this.Schedule)));
            });
        }

        public void Delete()
        {
            FarmStore.Change(farm => farm.Elements("job").Where(job => (string)job.Attribute("name") == this.Name).Remove());
        }

        internal static SPJobDefinition FromXml(XElement data)
        {
            SPJobDefinition job = (SPJobDefinition)Activator.CreateInstance(Type.GetType((string)data.Attribute("type"), true));
            job.Name = (string)data.Attribute("name");
            job.Title = (string)data.Attribute("title");
            job.Schedule = SPSchedule.Parse((string)data.Attribute("schedule"));
            return job;
        }
    }

    /// <summary>
    /// A job schedule; its text form is also how the farm file keeps it.
    /// </summary>
    public abstract class SPSchedule
    {
        internal static SPSchedule Parse(string text)
        {
            string[] parts = text.Split(' ');
            if (parts[0] == "daily")
            {
                TimeSpan begin = TimeSpan.Parse(parts[2], CultureInfo.InvariantCulture);
                TimeSpan end = TimeSpan.Parse(parts[4], CultureInfo.InvariantCulture);
                return new SPDailySchedule
                {
                    BeginHour = begin.Hours, BeginMinute = begin.Minutes, BeginSecond = begin.Seconds,
                    EndHour = end.Hours, EndMinute = end.Minutes, EndSecond = end.Seconds
                };
            }

            return new SPOneTimeSchedule(DateTime.Parse(parts[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
        }
    }

    public class SPDailySchedule : SPSchedule
    {
        public int BeginHour { get; set; }

        public int BeginMinute { get; set; }

        public int BeginSecond { get; set; }

        public int EndHour { get; set; }

        public int EndMinute { get; set; }

        public int EndSecond { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "daily between {0:00}:{1:00}:{2:00} and {3:00}:{4:00}:{5:00}",
                this.BeginHour, this.BeginMinute, this.BeginSecond, this.EndHour, this.EndMinute, this.EndSecond);
        }
    }

    public class SPOneTimeSchedule : SPSchedule
    {
        public SPOneTimeSchedule(DateTime time)
        {
            this.Time = time;
        }

        public DateTime Time { get; set; }

        public override string ToString()
        {
            return "once at " + this.Time.ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
