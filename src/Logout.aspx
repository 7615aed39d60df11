<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Logout.aspx.cs" Inherits="VeltaTo.Logout" %>
<!DOCTYPE html>
<html>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
