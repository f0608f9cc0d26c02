<%@ Page Language="C#" Inherits="SyviTra.Pages.CcProductDetails" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head><title>Product Details</title></head>
<body>
<h1>Product Details</h1>
<p><asp:Label ID="lblErrorMessage" runat="server" /></p>
<table border="1">
<tr><th>Product</th><td><SharePoint:EncodedLiteral ID="elProductName" runat="server" /></td></tr>
<tr><th>Version</th><td><SharePoint:EncodedLiteral ID="elVersion" runat="server" /></td></tr>
<tr><th>Edition</th><td><SharePoint:EncodedLiteral ID="elEdition" runat="server" /></td></tr>
<tr><th>Status</th><td><SharePoint:EncodedLiteral ID="elStatus" runat="server" /></td></tr>
<tr><th>Expiration</th><td><SharePoint:EncodedLiteral ID="elExpiration" runat="server" /></td></tr>
</table>
<p><asp:HyperLink ID="hlActivate" runat="server" Text="Activate online" /> |
<asp:HyperLink ID="hlOfflineActivation" runat="server" Text="Activate offline" /> |
<asp:HyperLink ID="hlUploadKey" runat="server" Text="Upload an activation key" /> |
<a href="ccProductLicenseManager.aspx">Back to the license manager</a></p>
</body>
</html>
