<%@ Page Language="C#" Inherits="SyviTra.Pages.CcRefreshLicenses" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head><title>Refresh Licenses</title></head>
<body>
<form id="form1" runat="server">
<h1>Refresh Licenses</h1>
<p>Verifies every license and writes the license files on every server of the farm.</p>
<asp:Label ID="lblStatus" runat="server" />
<SharePoint:ButtonSection ID="buttonSection" runat="server">
<asp:Button ID="btnRefresh" runat="server" Text="Refresh" OnClick="btnRefresh_Click" />
<asp:Button ID="btnClose" runat="server" Text="Close" OnClick="btnClose_Click" />
</SharePoint:ButtonSection>
</form>
</body>
</html>
