<%@ Page Language="C#" MasterPageFile="~/MasterPage2.master" AutoEventWireup="true" Inherits="_auinfo" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div id="txtAuPage" runat="server"></div>
</asp:Content>
