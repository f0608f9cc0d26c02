// Stand-in for the Utilities, WebControls, WebPartPages and Security namespaces of the SharePoint
// object model: the members the product's pages and classes use.
using System;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>
        /// Gets a path under the SharePoint setup folder, which here is the farm's folder.
        /// </summary>
        public static string GetGenericSetupPath(string strSubdir)
        {
            return Path.Combine(FarmStore.Folder, strSubdir.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>
    /// A literal that HTML-encodes its text.
    /// </summary>
    public class EncodedLiteral : Literal
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode(this.Text));
        }
    }

    /// <summary>
    /// The section that holds a page's buttons.
    /// </summary>
    public class ButtonSection : Panel
    {
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    internal static class NamespaceHolder
    {
    }
}

namespace Microsoft.SharePoint.Security
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SharePointPermissionAttribute : CodeAccessSecurityAttribute
    {
        public SharePointPermissionAttribute(SecurityAction action)
            : base(action)
        {
        }

        public bool ObjectModel { get; set; }

        public override IPermission CreatePermission()
        {
            return null;
        }
    }
}
