// Stand-in for BraleTo.SharePoint.Diagnostics.TraceProvider, which writes to SharePoint's
// unified logging service: this one writes to System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using Microsoft.SharePoint.Administration;

namespace BraleTo.SharePoint.Diagnostics
{
    /// <summary>
    /// Writes the product's trace messages.
    /// </summary>
    public static class TraceProvider
    {
        /// <summary>
        /// Registers the trace provider.
        /// </summary>
        public static void RegisterTraceProvider()
        {
        }

        /// <summary>
        /// Unregisters the trace provider.
        /// </summary>
        public static void UnregisterTraceProvider()
        {
        }

        /// <summary>
        /// Writes an exception.
        /// </summary>
        public static void WriteTrace(Exception exception, Type source)
        {
            WriteTrace(TraceSeverity.Unexpected, "Exception", exception.ToString(), source);
        }

        /// <summary>
        /// Writes a message.
        /// </summary>
        public static void WriteTrace(TraceSeverity severity, string message, Type source)
        {
            WriteTrace(severity, "General", message, source);
        }

        /// <summary>
        /// Writes a message in a category.
        /// </summary>
        public static void WriteTrace(TraceSeverity severity, string category, string message, Type source)
        {
            Trace.WriteLine(string.Format("{0} {1} {2}: {3}", severity, category, source, message));
        }
    }
}
