<%@ Page Language="C#" MasterPageFile="~/MasterPage2.master" AutoEventWireup="true" Inherits="WebAg" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
</asp:Content>
