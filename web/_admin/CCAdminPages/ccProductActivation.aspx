<%@ Page Language="C#" Inherits="SyviTra.Pages.CcProductActivation" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head><title>Product Activation</title></head>
<body>
<form id="form1" runat="server">
<h1>Product Activation</h1>
<p>Product: <SharePoint:EncodedLiteral ID="elProductName" runat="server" /> <SharePoint:EncodedLiteral ID="elVersion" runat="server" /></p>
<p>Status: <asp:Label ID="lblOnlineStatus" runat="server" /></p>
<p><asp:Label ID="lblStatusDescription" runat="server" /> <asp:HyperLink ID="hlOfflineActivation" runat="server" /></p>
<p><asp:Label ID="lblErrorMessage" runat="server" /></p>
<asp:Button ID="btnActivate" runat="server" Text="Activate" OnClick="btnActivate_Click" />
<asp:Button ID="btnClose" runat="server" Text="Close" OnClick="btnClose_Click" />
</form>
</body>
</html>
