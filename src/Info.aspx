<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Info.aspx.cs" Inherits="VeltaTo.Info" %>
<!DOCTYPE html>
<html>
<head>
    <asp:Literal ID="HeadContent" runat="server" />
</head>
<body>
    <asp:Literal ID="TopNavBar" runat="server" />
    <asp:Literal ID="MobileNavbar" runat="server" />
    <asp:Literal ID="SideNavBar" runat="server" />
    <form id="formInfo" runat="server">
        <asp:Literal ID="MainHeading" runat="server" />
        <asp:PlaceHolder ID="MainContent" runat="server" />
    </form>
</body>
</html>
