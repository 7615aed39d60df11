<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="VeltaTo.Default" %>
<!DOCTYPE html>
<html>
<head>
    <asp:Literal ID="HeadContent" runat="server" />
    <link rel="stylesheet" href="TAStyle.aspx" />
</head>
<body>
    <asp:Literal ID="TopNavBar" runat="server" />
    <asp:Literal ID="MobileNavbar" runat="server" />
    <asp:Literal ID="SideNavBar" runat="server" />
    <form runat="server">
        <asp:Literal ID="MainHeading" runat="server" />
        <asp:PlaceHolder ID="HeadingPlaceHolder" runat="server" />
        <asp:PlaceHolder ID="MainContent" runat="server" />
    </form>
</body>
</html>
