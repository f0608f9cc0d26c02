<%@ Page Language="C#" Inherits="SyviTra.Pages.CcUploadLicenseKey" %>
<!DOCTYPE html>
<html>
<head><title>Upload License Key</title></head>
<body>
<form id="form1" runat="server" enctype="multipart/form-data">
<h1>Upload License Key</h1>
<p><asp:Label ID="lblPageDescription" runat="server" /></p>
<p><asp:Label ID="lblErrorMessage" runat="server" /></p>
<input type="file" id="inputFile" runat="server" />
<asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
</form>
</body>
</html>
