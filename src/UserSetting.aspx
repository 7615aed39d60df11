<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="UserSetting.aspx.cs" Inherits="VeltaTo.UserSetting" %>
<!DOCTYPE html>
<html>
<head>
    <asp:Literal ID="HeadContent" runat="server" />
</head>
<body>
    <asp:Literal ID="TopNavBar" runat="server" />
    <asp:Literal ID="MobileNavbar" runat="server" />
    <asp:Literal ID="SideNavBar" runat="server" />
    <asp:Literal ID="MainHeading" runat="server" />
    <form id="form" runat="server">
        <asp:Literal ID="SubHeadCurrentPassword" runat="server" />
        <asp:PlaceHolder ID="phCurrentPasswordWithToolTip" runat="server" />
        <asp:Literal ID="ltCurrentPassword" runat="server" />
        <asp:TextBox ID="tbCurrentPassword" runat="server" TextMode="Password" />
        <velta:MySmall ID="lblCurrentPasswordError" runat="server" />

        <asp:Literal ID="SubHeadLoginName" runat="server" />
        <asp:PlaceHolder ID="phUserNameWithToolTip" runat="server" />
        <asp:Literal ID="ltUserName" runat="server" />
        <asp:TextBox ID="tbLoginName" runat="server" />
        <asp:PlaceHolder ID="phRepeatUserNameWithToolTip" runat="server" />
        <asp:Literal ID="ltRepeatUserName" runat="server" />
        <asp:TextBox ID="tbRetypeLoginName" runat="server" />
        <velta:MySmall ID="lblRetypeLoginNameError" runat="server" />

        <asp:Literal ID="SubHeadPassword" runat="server" />
        <asp:PlaceHolder ID="phPasswordWithToolTip" runat="server" />
        <asp:Literal ID="ltPassword" runat="server" />
        <asp:TextBox ID="tbPassword" runat="server" TextMode="Password" />
        <asp:PlaceHolder ID="phRetypePasswordWithToolTip" runat="server" />
        <asp:Literal ID="ltRetypePassword" runat="server" />
        <asp:TextBox ID="tbRetypePassword" runat="server" TextMode="Password" />
        <velta:MySmall ID="lblRetypePasswordError" runat="server" />

        <asp:LinkButton ID="submitBtn" runat="server" />
    </form>
</body>
</html>
