<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelteRo.Common2.CredentialStore.UI.CredentialManager" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Credentials</title>
</head>
<body>
    <form id="credentialManager" runat="server">
        <div id="credential-manager"></div>
    </form>
</body>
</html>
