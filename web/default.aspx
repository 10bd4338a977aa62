<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" AutoEventWireup="true" Inherits="_Default" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div id="txtRootPage" runat="server"></div>
</asp:Content>
