<%@ Page Language="C#" Inherits="SyviTra.Pages.CcProductLicenseManager" %>
<!DOCTYPE html>
<html>
<head><title>Contoso License Manager</title></head>
<body>
<h1>Contoso License Manager</h1>
<p>View:
<a href="?view=0">All</a> | <a href="?view=1">Trial</a> | <a href="?view=2">Full</a> | <a href="?view=3">Activated</a> |
<a href="?view=4">Not activated</a> | <a href="?view=5">Expired</a> | <a href="?view=6">Installed</a> | <a href="?view=7">Not installed</a></p>
<p><asp:Label ID="lblErrorMessage" runat="server" /></p>
<table border="1">
<tr><th>Product</th><th>Edition</th><th>Status</th><th>Expiration</th></tr>
<asp:Repeater ID="rptLicenses" runat="server"><ItemTemplate>
<tr><td><a href="ccProductDetails.aspx?lid=<%# Eval("Id") %>"><%# Server.HtmlEncode((string)Eval("ProductName")) %></a></td><td><%# Eval("Edition") %></td><td><%# Eval("Status") %></td><td><%# Eval("Expiration") %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p><a href="ccUploadLicenseKey.aspx?type=1">Upload a product key</a> | <a href="ccRefreshLicenses.aspx">Refresh the licenses</a> | <a href="ccAbout.aspx">About</a></p>
</body>
</html>
