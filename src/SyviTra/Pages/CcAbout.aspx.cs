/*
 * Code-behind for a page that does nothing on load. Its close button only redirects to the admin
 * operations page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebControls;

namespace SyviTra.Pages
{
    public class CcAbout : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
        protected void btnClose_Click(object sender, EventArgs e)
        {
            Response.Redirect(@"/_admin/operations.aspx");
        }
    }
}
