<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" AutoEventWireup="true" Inherits="AgentDownload" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <div id="txtDownloadPage" runat="server"></div>
</asp:Content>
