<%@ Page Language="C#" Inherits="SyviTra.Pages.CcUniqueActivationNumber" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head><title>Offline Activation</title></head>
<body>
<form id="form1" runat="server">
<h1>Offline Activation</h1>
<p>Product: <SharePoint:EncodedLiteral ID="elProductName" runat="server" /> <SharePoint:EncodedLiteral ID="elVersion" runat="server" /></p>
<p>Send this unique activation number (UAN) to Contoso to get the activation key:</p>
<asp:TextBox ID="txtUan" runat="server" ReadOnly="true" Columns="60" />
<asp:Button ID="btnGenerateUan" runat="server" Text="Generate" OnClick="btnGenerateUan_Click" />
<p><asp:HyperLink ID="hlLicenseKey" runat="server" Text="Upload the activation key" /></p>
<p><asp:Label ID="lblErrorMessage" runat="server" /></p>
<asp:Button ID="btnClose" runat="server" Text="Close" OnClick="btnClose_Click" />
</form>
</body>
</html>
