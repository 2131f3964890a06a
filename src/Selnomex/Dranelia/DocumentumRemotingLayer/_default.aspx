<%@ Page Language="C#" AutoEventWireup="true" Inherits="Selnomex.Dranelia.DocumentumRemotingLayer._default" %>
<!DOCTYPE html>
<html>
<head>
    <title>Documentum remoting layer</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Version: <asp:Label ID="lblVersion" runat="server" /></p>
        <p>Local docbases: <asp:Label ID="lbl_Localdocbases" runat="server" /></p>
        <p>Cached logins: <asp:Label ID="lbl_LoginCacheCount" runat="server" /></p>
    </form>
</body>
</html>
