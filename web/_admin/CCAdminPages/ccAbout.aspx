<%@ Page Language="C#" Inherits="SyviTra.Pages.CcAbout" %>
<!DOCTYPE html>
<html>
<head><title>About Contoso License Manager</title></head>
<body>
<form id="form1" runat="server">
<h1>Contoso License Manager</h1>
<p>Manages the licenses of Contoso's SharePoint products in this farm.</p>
<asp:Button ID="btnClose" runat="server" Text="Close" OnClick="btnClose_Click" />
</form>
</body>
</html>
