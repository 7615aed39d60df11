<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="VeltaTo.Login" %>
<!DOCTYPE html>
<html>
<head>
    <asp:Literal ID="HeadContent" runat="server" />
</head>
<body>
    <asp:Literal ID="MainHeading" runat="server" />
    <asp:Literal ID="LoginHeading" runat="server" />
    <form id="form" runat="server">
        <asp:Literal ID="ltLoginName" runat="server" />
        <asp:TextBox ID="tbLoginName" runat="server" />
        <asp:Literal ID="ltPassword" runat="server" />
        <asp:TextBox ID="tbPassword" runat="server" />
        <velta:MySmall ID="loginFailed" runat="server" />
        <asp:LinkButton ID="loginBtn" runat="server" />
    </form>
</body>
</html>
