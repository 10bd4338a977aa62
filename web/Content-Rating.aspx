<%@ Page Language="C#" MasterPageFile="~/MasterPage.master" AutoEventWireup="true" Inherits="uiContentRating" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<%@ Register Assembly="ZedGraph.Web" Namespace="ZedGraph.Web" TagPrefix="zgw" %>
<%@ Import Namespace="Resources" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            tbDateStart.Text = MainProfile.DateStart.ToString(DateFormat);
            tbDateEnd.Text = MainProfile.DateEnd.ToString(DateFormat);
            btBuildReport.Text = tiportal.Form_btnBuildText;
            btnReset.Text = tiportal.Form_btnResetText;
            ddlRequestsType.Items.Add(new ListItem(tiportal.Rep_AllRequests, "All"));
            ddlRequestsType.Items.Add(new ListItem(tiportal.Rep_BlockedRequests, "Blocked"));
            ddlRequestsSortType.Items.Add(new ListItem(tiportal.Rep_SortNewest, "Descending"));
            ddlRequestsSortType.Items.Add(new ListItem(tiportal.Rep_SortOldest, "Ascending"));
            string[] headers = { tiportal.Rep_User, String.Empty, tiportal.Rep_Time, tiportal.Rep_Host, tiportal.Rep_Engine,
                tiportal.Rep_ContentRatingType, tiportal.Rep_Filter, tiportal.Rep_Blocked };
            for (int i = 0; i < headers.Length; i++)
                gridView.Columns[i].HeaderText = headers[i];
        }
        InitControls(tiportal.MasterMenu_UserContentRating, Tabs, ccCSG, ccCSD,
            ReadDate("tbDateStart", MainProfile.DateStart), ReadDate("tbDateEnd", MainProfile.DateEnd),
            ddlTypeRep, ddlRequestsType, ddListContType, ddlRequestsSortType, lblCaptionSecondPart, lblCaptionFirstPart,
            lblErrorMessage, tbHost, gridView, true, errorPanel, dataPanel);
        FillElements(this);
    }

    protected void btnHostClear_Click(object sender, EventArgs e)
    {
        tbHost.Text = String.Empty;
    }
</script>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <fieldset>
        <legend><asp:Label ID="lblParam" runat="server" /></legend>
        <%= tiportal.Rep_PeriodFrom %> <asp:TextBox ID="tbDateStart" runat="server" Columns="10" />
        <%= tiportal.Rep_PeriodTo %> <asp:TextBox ID="tbDateEnd" runat="server" Columns="10" /><br />
        <asp:Label ID="lblHost" runat="server" AssociatedControlID="tbHost" />
        <asp:TextBox ID="tbHost" runat="server" />
        <asp:Button ID="btnHostClear" runat="server" Text="x" OnClick="btnHostClear_Click" /><br />
        <%= tiportal.Rep_RequestsType %> <asp:DropDownList ID="ddlRequestsType" runat="server" />
        <asp:Label ID="lblType" runat="server" AssociatedControlID="ddListContType" />
        <asp:DropDownList ID="ddListContType" runat="server" /><br />
        <%= tiportal.Rep_SortType %> <asp:DropDownList ID="ddlRequestsSortType" runat="server" />
        <%= tiportal.Rep_ReportType %> <asp:DropDownList ID="ddlTypeRep" runat="server" /><br />
        <asp:Button ID="btBuildReport" runat="server" OnClick="btBuildReport_Click" />
        <asp:Button ID="btnReset" runat="server" OnClick="btnReset_Click" CausesValidation="false" />
    </fieldset>
    <asp:Panel ID="errorPanel" runat="server" Visible="false">
        <asp:Label ID="lblErrorMessage" runat="server" CssClass="error" />
    </asp:Panel>
    <asp:Panel ID="dataPanel" runat="server" Visible="false">
        <h3><asp:Label ID="lblCaptionFirstPart" runat="server" /> <asp:Label ID="lblCaptionSecondPart" runat="server" /></h3>
    <ajaxToolkit:TabContainer ID="Tabs" runat="server" Visible="false" OnActiveTabChanged="Tabs_ActiveTabChanged">
        <ajaxToolkit:TabPanel ID="TabPanel1" runat="server">
            <asp:GridView ID="gridView" runat="server" DataSourceID="ods" AutoGenerateColumns="false"
                AllowPaging="true" AllowSorting="true" OnRowDataBound="gridView_RowDataBound"
                OnSorting="gridView_Sorting" OnPageIndexChanging="gridView_PageIndexChanging">
                <Columns>
                    <asp:BoundField DataField="UserName" SortExpression="UserName" />
                    <asp:TemplateField />
                    <asp:BoundField DataField="Time" SortExpression="Time" />
                    <asp:BoundField DataField="Host" SortExpression="Host" />
                    <asp:BoundField DataField="Engine" />
                    <asp:BoundField DataField="ContentName" SortExpression="ContentName" />
                    <asp:BoundField DataField="FilterName" SortExpression="FilterName" />
                    <asp:BoundField DataField="IsBlocked" SortExpression="IsBlocked" />
                </Columns>
            </asp:GridView>
            <asp:ObjectDataSource ID="ods" runat="server" TypeName="TInsp.Portal.BLL.ContentRating.ContentRatingMain"
                SelectMethod="GetData" SelectCountMethod="GetCount" EnablePaging="true"
                StartRowIndexParameterName="startRowIndex" MaximumRowsParameterName="maximumRows"
                SortParameterName="sortExpression" OnObjectCreating="ods_ObjectCreating" OnSelecting="ods_Selecting" />
        </ajaxToolkit:TabPanel>
        <ajaxToolkit:TabPanel ID="TabPanel2" runat="server">
            <zgw:ZedGraphWeb ID="ccCSG" runat="server" Visible="false" />
        </ajaxToolkit:TabPanel>
        <ajaxToolkit:TabPanel ID="TabPanel3" runat="server">
            <zgw:ZedGraphWeb ID="ccCSD" runat="server" Visible="false" />
        </ajaxToolkit:TabPanel>
    </ajaxToolkit:TabContainer>
    </asp:Panel>
</asp:Content>
