<%@ Page Language="C#" MasterPageFile="~/MasterPage2.master" AutoEventWireup="true" Inherits="Err" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div id="txtErrPage" runat="server"></div>
</asp:Content>
