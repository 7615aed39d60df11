<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="TAStyle.aspx.cs" Inherits="VeltaTo.TAStyle" %>
<form id="form1" runat="server"></form>
