/*
 * Drives the content-rating report page: it fills filter controls, turns their values into
 * ContentRatingParams, and shows the result as a grid or as a ZedGraph bar or pie chart. A derived
 * page first calls InitControls to hand over its controls, and FillElements to fill them on the
 * first load. The build button runs Go, which saves the profile and calls ShowRep. For the table,
 * ShowRep binds the grid, whose ObjectDataSource events call PrepareParameters and create the
 * ContentRatingMain held in _business. For the charts, GetGraphData fetches up to ten rows that
 * ccCSG_RenderGraph draws. Grid sort clicks toggle a direction kept in ViewState under
 * "LastSortDirection".
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using TIPortal;
using Resources;

using TrafInsp;
using TInsp.Portal.Common;
using TInsp.Portal.BLL.ContentRating;
using TInsp.Portal.Common.Parameters;

using AjaxControlToolkit;

using ZedGraph;
using ZedGraph.Web;

public class uiContentRating : BasePages.BasePage
{
    #region private
    /// <summary>
    /// Captured when the page object is built; PrepareParameters uses it only to fill the user GUID
    /// filter.
    /// </summary>
    private IPermissions Perm = TIIdentity.Current.Permissions();
    private NavBarG nvBarG = new NavBarG();

    #endregion
    #region Protected declarations

    private int _rowsPerPage;
    protected string  _sortExpression;
    protected string _sortDirection;
    protected bool _isGridSorting;

    protected SortParams _sortParams;
    protected ContentRatingFilterParams _filterParams;
    protected AdditionalParams _addParams;
    protected ContentRatingParams _contentRatingParams;

    private DataRequester _dataRequester;
    private ContentRatingMain _business;

    /// <summary>
    /// Null until GetGraphData runs in the current request; the render handler checks this to
    /// decide whether to fetch.
    /// </summary>
    List<ContentRatingMessage> graphMessages;
    /// <summary>
    /// Caps both the number of rows requested for the charts and the number of bars or slices
    /// drawn.
    /// </summary>
    private const int _limitOfGraphMessages = 10;

    /// <summary>
    /// Set from ViewState in gridView_Sorting; PrepareParameters sends the opposite direction, so
    /// repeated header clicks alternate.
    /// </summary>
    protected SortDirection _lastSortDirection;

    private TextBox tbHost;
    private System.Web.UI.WebControls.Label lblCaptionSecondPart;
    private System.Web.UI.WebControls.Label lblCaptionFirstPart;
    private System.Web.UI.WebControls.Label lblErrorMessage;
    private Panel errorPanel;
    private Panel dataPanel;
    private DropDownList ddlTypeRep;
    private DropDownList ddListContType;
    private DropDownList ddlRequestsType;
    private DropDownList ddlRequestsSortType;
    private TabContainer Tabs;
    private ZedGraphWeb ccCSG;
    private ZedGraphWeb ccCSD;
    private GridView gridView;
    protected bool IsUserRep;
    private DateTime Start;
    private DateTime End;
    #endregion

    #region Controls
    protected void InitControls(String strMPTitle, TabContainer Tabs, ZedGraphWeb ccCSG, ZedGraphWeb ccCSD,
        DateTime Start, DateTime End, DropDownList ddlTypeRep, DropDownList ddlRequestsType, DropDownList ddListContType,
        DropDownList ddlRequestsSortType, System.Web.UI.WebControls.Label lblCaptionSecondPart, System.Web.UI.WebControls.Label lblCaptionFirstPart, System.Web.UI.WebControls.Label lblErrorMessage,
        TextBox tbHost, GridView gridView, bool IsUserRep, Panel errorPanel, Panel dataPanel)
    {

        // Both charts share one render handler, which tells bar from pie by the selected report
        // type.
        ccCSG.RenderGraph += new ZedGraphWebControlEventHandler(this.ccCSG_RenderGraph);
        ccCSD.RenderGraph += new ZedGraphWebControlEventHandler(this.ccCSG_RenderGraph);
        this.ddlTypeRep = ddlTypeRep;
        this.ddListContType = ddListContType;
        this.ddlRequestsType = ddlRequestsType;
        this.ddlRequestsSortType = ddlRequestsSortType;
        this.lblErrorMessage = lblErrorMessage;
        this.errorPanel = errorPanel;
        this.dataPanel = dataPanel;
        this.lblCaptionSecondPart = lblCaptionSecondPart;
        this.lblCaptionFirstPart = lblCaptionFirstPart;
        this.Tabs = Tabs;
        this.tbHost = tbHost;
        this.ccCSG = ccCSG;
        this.ccCSD = ccCSD;
        this.Start = Start;
        this.End = End;
        this.gridView = gridView;
        this.IsUserRep = IsUserRep;
        // Every other method dereferences the stored controls, so this call must come before
        // FillElements and any event handler.
        Master.Page.Title = PageUI.GetCaption(strMPTitle);

        tbHost = (TextBox)FindControl(this, "tbHost");
    }

    protected void FillElements(BasePages.BasePage basePage)
    {
        // Runs only on the first load so the list items and tab headers are not added again on
        // each postback.
        if(!IsPostBack)
        {
            ApplyLabelProp(this, "lblParam",  tiportal.Form_ParamTitle, null);
            ApplyLabelProp(this, "lblHost",  tiportal.Rep_Host + ":", tiportal.Rep_hostToolTip);
            ApplyLabelProp(this, "lblType",  tiportal.Rep_ContentRatingType, tiportal.Rep_ContentRatingType);
            ApplyButtonProp(this, "btnHostClear", null, tiportal.Rep_btnClearText);

            BasePages.BasePage.FillContentRatingList(ddListContType);

            // The item order defines the indexes used throughout: 0 is the table, 1 the bar chart
            // and 2 the pie chart. ShowData, PrepareParameters, Tabs_ActiveTabChanged and the
            // render handler all branch on these indexes, and the three tabs follow the same
            // order.
            ddlTypeRep.Items.Add(new ListItem(tiportal.Form_btnTableText, "svTable"));
            ddlTypeRep.Items.Add(new ListItem(tiportal.Form_btnGistoText10, "svGisto"));
            ddlTypeRep.Items.Add(new ListItem(tiportal.Form_btnCircleText, "svCircle"));

            Tabs.Tabs[0].HeaderText = tiportal.Form_btnTableText;
            Tabs.Tabs[1].HeaderText = tiportal.Form_btnGistoText10;
            Tabs.Tabs[2].HeaderText = tiportal.Form_btnCircleText;
        }
    }
    #endregion Controls

    #region Event handling

    protected void btBuildReport_Click(object sender, EventArgs e)
    {
        Go();
    }

    private void Go()
    {
        // Clearing the grid-sort flag makes PrepareParameters take its ordering from the sort
        // dropdown instead of the last header click.
        _isGridSorting = false;
        Tabs.Visible = true;

        if (IsPostBack)
        {
            SaveProfile();
            ShowRep();
        }
    }

    private void ShowRep()
    {
        // Nothing is built unless page validation passes.
        Validate();

        if (this.Page.IsValid)
        {
            if (ddlTypeRep.SelectedIndex == 0)
			{
                // The page size comes from the user's profile and is set before binding so the
                // first page has the right length.
                this.gridView.PageSize = MainProfile.RowsPerPage;
				this.gridView.DataBind();

				// _business exists here only because DataBind raised ods_ObjectCreating. Error and
				// Information messages replace the data panel with their HTML-encoded text; other
				// message types show the data.
				if (_business.Messages.Count != 0)
				{
					foreach (Message message in _business.Messages)
					{
						if (message.Type == MessageType.Error || message.Type == MessageType.Information)
						{
							dataPanel.Visible = false;
							errorPanel.Visible = true;
							lblErrorMessage.Text = HttpUtility.HtmlEncode(message.Text);
						}
						else
							ShowData();
					}
				}
				else
                    ShowData();
            }
            else
            {
                // ShowData makes the chart control visible before GetGraphData loads
                // graphMessages, which the render handler then reuses without another fetch.
                ShowData();
                GetGraphData();
            }
        }
    }

    void ShowData()
    {
        // Keeps the active tab in step with the report type. The table case reads its caption from
        // _business, so it needs the grid to have been bound first.
        switch (ddlTypeRep.SelectedIndex)
        {
            case 0:
                Tabs.ActiveTabIndex = ddlTypeRep.SelectedIndex;
                errorPanel.Visible = false;
                lblCaptionFirstPart.Text = _business.Caption.FirstPart;
                lblCaptionSecondPart.Text = _business.Caption.SecondPart;
                dataPanel.Visible = true;
                break;
            case 1:
                Tabs.ActiveTabIndex = ddlTypeRep.SelectedIndex;
                errorPanel.Visible = false;
                dataPanel.Visible = true;
                ccCSG.Visible = true;
                break;
            case 2:
                Tabs.ActiveTabIndex = ddlTypeRep.SelectedIndex;
                errorPanel.Visible = false;
                dataPanel.Visible = true;
                ccCSD.Visible = true;
                break;
            default: return;
        }
    }

    private ContentRatingMain CreateBusinessObject(DataRequester dataRequester)
    {
        return new ContentRatingMain(_contentRatingParams, dataRequester);
    }

    /// <summary>
    /// Builds _contentRatingParams from the controls, the dates and the sort state.
    /// CreateBusinessObject and GetGraphData read it, so it must run before either; ods_Selecting
    /// and GetGraphData call it for that reason.
    /// </summary>
    protected virtual void PrepareParameters()
    {
        _filterParams = new ContentRatingFilterParams();

        _filterParams.DateStart = Start;
        _filterParams.DateEnd = End;
        // These codes match the values given to the report-type items in FillElements.
        switch (ddlTypeRep.SelectedIndex)
        {
            case 0:
                _filterParams.ReportType = "svTable";
                break;
            case 1:
                _filterParams.ReportType = "svGisto";
                break;
            default:
                _filterParams.ReportType = "svCircle";
                break;
        }

        ContentRatingMessageType contentRatingMessageType;

        // Only index 1 narrows the data to blocked requests; any other index means all requests.
        switch (ddlRequestsType.SelectedIndex)
        {
            case 0:
                contentRatingMessageType = ContentRatingMessageType.All;
                break;
            case 1:
                contentRatingMessageType = ContentRatingMessageType.Blocked;
                break;
            default:
                contentRatingMessageType = ContentRatingMessageType.All;
                break;
        }

        this._sortParams = new SortParams();

        SortDirection lastSortDirection;

        // Tracing grid clicks: with no stored value gridView_Sorting assumes Ascending, so
        // Descending is sent and stored. The next click reads Descending and sends Ascending.
        if (this._lastSortDirection == SortDirection.Ascending)
            lastSortDirection = SortDirection.Descending;
        else
            lastSortDirection = SortDirection.Ascending;

        if (this._isGridSorting)
        {
            this._sortParams.SortDirection = lastSortDirection.ToString();
            this._sortParams.SortExpression = _sortExpression;
        }
        else
        {
            // Dropdown sorting fills in defaults only when no direction is set yet: index 0 is
            // newest first by Time, index 1 oldest first, and any other index uses the toggled
            // direction.
            switch (ddlRequestsSortType.SelectedIndex)
            {
                case 0:
                    if (String.IsNullOrEmpty(_sortDirection))
                    {
                        _sortDirection = SortDirection.Descending.ToString();
                        _sortExpression = "Time";
                    }
                    break;
                case 1:
                    if (String.IsNullOrEmpty(_sortDirection))
                    {
                        _sortDirection = SortDirection.Ascending.ToString();
                        _sortExpression = "Time";
                    }
                break;
                default:
                if (String.IsNullOrEmpty(_sortDirection))
                {
                    _sortDirection = lastSortDirection.ToString();
                    _sortExpression = "Time";
                }
                break;
            }

            this._sortParams.SortDirection = this._sortDirection;
            this._sortParams.SortExpression = this._sortExpression;
        }

        // Stores the direction just sent so the next gridView_Sorting reads it and
        // PrepareParameters flips it again.
        this.ViewState.Add("LastSortDirection", lastSortDirection);

        _filterParams.ContentRatingMessageType = contentRatingMessageType;

        _filterParams.UserGUID = null;
        _filterParams.GroupGUID = null;
        // Filtering is always by the current user's GUID in upper case, with no group filter.
        _filterParams.UserGUID = Perm.TIUserGUID().ToUpper();

        // Index 1 asks for unclassified content and any index above 1 filters by the selected type
        // ID. Index 0 leaves Unclassified as the new filter object has it.
        if (ddListContType.SelectedIndex > 1)
        {
            _filterParams.ContentTypeId = ddListContType.SelectedValue;
            _filterParams.Unclassified = false;
        }
        else
        {
            _filterParams.ContentTypeId = String.Empty;
            if (ddListContType.SelectedIndex == 1)
                _filterParams.Unclassified = true;
        }
		_filterParams.Host = tbHost.Text;

        _addParams = new AdditionalParams();
		_addParams.ReportName = Resources.tiportal.MasterMenu_AdminContentRating;

        this._contentRatingParams = new ContentRatingParams();
        this._contentRatingParams.FilterParams = this._filterParams;
        this._contentRatingParams.SortParams = this._sortParams;
        this._contentRatingParams.AdditionalParams = this._addParams;
    }

    protected void ods_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
    {
        // The data source raises Selecting before ObjectCreating, so _contentRatingParams is
        // already built here. Keeping the instance in _business lets ShowRep and ShowData read its
        // messages and caption after binding.
        _business = CreateBusinessObject(DataRequester.WebForm);
        e.ObjectInstance = _business;
    }

    protected void ods_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
    {
        PrepareParameters();
    }

    protected void gridView_Sorting(object sender, GridViewSortEventArgs e)
    {
        // Only records the request; the rebind that follows runs PrepareParameters, which uses the
        // toggled ViewState direction rather than e.SortDirection.
        _isGridSorting = true;
        _lastSortDirection = ViewState["LastSortDirection"] == null ? SortDirection.Ascending : (SortDirection)ViewState["LastSortDirection"];
        _sortExpression = e.SortExpression;
        _sortDirection = e.SortDirection.ToString();
    }

    private string SubstringByPattern(string originalString, string pattern, int startSearchIndex)
    {
        int startIndex = originalString.IndexOf(pattern);
        int endIndex = originalString.IndexOf(pattern, startSearchIndex);

        return originalString.Substring(startIndex + pattern.Length, endIndex - startIndex - pattern.Length);
    }

    private string SubstringByPattern(string originalString, string firstPattern, string secondPattern,
        int startSearchIndex)
    {
        int startIndex = originalString.IndexOf(firstPattern);
        int endIndex = originalString.IndexOf(secondPattern, startSearchIndex);

        return originalString.Substring(
            startIndex + firstPattern.Length,
            endIndex - startIndex - firstPattern.Length);
    }

    protected void gridView_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        // The cell indexes are fixed to the grid's column layout: cell 1 gets the image, cell 2 no
        // wrapping, cell 3 the host, cell 4 the engine type and cell 7 the blocked mark.
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            ITrafInspAdmin tiService =  TrafInsp.TIIdentity.Current.TIService();

            System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();
            img.ImageUrl =  (string)DataBinder.Eval(e.Row.DataItem, "Image");
            e.Row.Cells[1].Controls.Add(img);
            e.Row.Cells[2].Text = String.Format("<nobr>{0}</nobr>", e.Row.Cells[2].Text);
            string host = (string)DataBinder.Eval(e.Row.DataItem, "Host");
            // Hosts are converted from IDN to Unicode for display, then HTML-encoded because the
            // text goes into the cell as markup.
            host = tiService.IDNToUnicode(host);
            e.Row.Cells[3].Text = HttpUtility.HtmlEncode(host);

            // Cell 4 must hold an integer engine code; int.Parse throws on anything else.
            e.Row.Cells[4].Text =
                AVUtil.AVEngineTypeAsString((AVUtil.TAVEngineType)int.Parse(e.Row.Cells[4].Text));

            string isBlocked = (string)DataBinder.Eval(e.Row.DataItem, "IsBlocked");

            // Only the string "1" counts as blocked; any other value leaves the cell empty.
            if (isBlocked == "1")
                e.Row.Cells[7].Text = tiportal.Rep_Blocked;
            else
                e.Row.Cells[7].Text = String.Empty;
        }
    }

    protected void gridView_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
    }

    protected void btnReset_Click(object sender, EventArgs e)
    {
        // Returns every filter to its first item and hides the tabs, so no report shows until the
        // next build.
        tbHost.Text = String.Empty;
        ddlRequestsType.SelectedIndex = 0;
        ddlRequestsSortType.SelectedIndex = 0;
        ddListContType.SelectedIndex = 0;
        base.btnReset_Click(sender, e);
        ddlTypeRep.SelectedIndex = 0;
        Tabs.Visible = false;
    }

    #region Tabs_ActiveTabChanged
    protected void Tabs_ActiveTabChanged(object sender, EventArgs e)
    {
        // Maps each tab ID to its report-type index and chart visibility, so the dropdown matches
        // the tab before ShowRep rebuilds. An unknown ID changes nothing but still triggers the
        // rebuild.
        switch (Tabs.ActiveTab.ID)
        {
            case "TabPanel1":
                ddlTypeRep.SelectedIndex = 0;
                ccCSG.Visible = false;
                ccCSD.Visible = false;
            break;
            case "TabPanel2":
                ddlTypeRep.SelectedIndex = 1;
                ccCSD.Visible = false;
                ccCSG.Visible = true;
            break;
            case "TabPanel3":
                ddlTypeRep.SelectedIndex = 2;
                ccCSG.Visible = false;
                ccCSD.Visible = true;
            break;
        }

        ShowRep();
    }
    #endregion Tabs_ActiveTabChanged
    #endregion Event handling

    protected void GetGraphData()
    {
        PrepareParameters();
        // A separate business object is used here, so _business and its messages are not updated
        // by the chart path.
        ContentRatingMain business = new ContentRatingMain(_contentRatingParams, DataRequester.WebForm);
        // Requests the first page of at most ten rows in the chosen sort order; the cast requires
        // GetData to return a List of ContentRatingMessage.
        graphMessages = (List<ContentRatingMessage>)business.GetData(_contentRatingParams.SortParams.SortExpression, 0, _limitOfGraphMessages);
    }

    #region ccCSG_RenderGraph
    /// <summary>
    /// Shared by the bar and pie controls. It uses the graphMessages that GetGraphData filled
    /// during this request, and calls GetGraphData itself when no build has done so.
    /// </summary>
    protected void ccCSG_RenderGraph(ZedGraphWeb webObject, System.Drawing.Graphics g, MasterPane pane)
    {
        if (graphMessages == null)
            GetGraphData();
        // iCount is the smaller of the row count and the limit, for example 4 when only 4 rows
        // came back.
        int iCount = 0;
        if (graphMessages.Count < _limitOfGraphMessages)
            iCount = graphMessages.Count;
        else
            iCount = _limitOfGraphMessages;

        // Both arrays always have ten slots, so slots past iCount stay null. The bar chart keeps
        // all ten labels; the pie branch trims them.
        string[] contentNames = new string[_limitOfGraphMessages];
        string[] requestCounts = new string[_limitOfGraphMessages];

        for (int i = 0; i < iCount; i++)
        {
            ContentRatingMessage message = graphMessages[i];
            contentNames[i] = message.ContentName;
            requestCounts[i] = message.RequestCount;
        }

        GraphPane myPane = pane[0];

        myPane.Border.IsVisible = false;
        myPane.IsFontsScaled = false;
        // Keeps the first 10 characters of each date's text, which is the date part for formats
        // such as dd.MM.yyyy, so it needs that text to be at least 10 characters long.
        myPane.Title.Text = Resources.tiportal.Rep_ContentRatingTitle + ": " + _contentRatingParams.FilterParams.DateStart.ToString().Substring(0, 10) +
            " - " + _contentRatingParams.FilterParams.DateEnd.ToString().Substring(0, 10);

        if (iCount != 0)
        {
            myPane.Title.Text += ", Запросы.";
            PointPairList list = new PointPairList();

            double[] values = new double[_limitOfGraphMessages];

            for (int j = 0; j < iCount; j++)
            {
                // Each row becomes a point with the request count as X and the row index as Y,
                // which gives horizontal bars once BarBase is set to Y.
                list.Add(Convert.ToDouble(requestCounts[j]), j);
                values[j] = Convert.ToDouble(requestCounts[j]);
            }

            for (int i = iCount; i < 0; i++)
            {
                list.Add(0, i);
                values[i] = 0;
            }

            // Index 1 draws bars and any other type draws a pie.
            if (ddlTypeRep.SelectedIndex == 1)
            {
                BarItem bar = myPane.AddBar(Resources.tiportal.Rep_RxTitle,
                    list, System.Drawing.Color.Blue);
                bar.Bar.Fill = new Fill(System.Drawing.Color.Red,
                System.Drawing.Color.White, System.Drawing.Color.Red, 90F);

                myPane.YAxis.Type = AxisType.Text;
                // Text labels are matched to bar positions by index. With IsReverse the first,
                // highest-ranked row appears at the top.
                myPane.YAxis.Scale.TextLabels = (string[])contentNames.Clone();
                myPane.YAxis.Scale.FontSpec.Size = 12;
                myPane.BarSettings.Base = BarBase.Y;

                myPane.YAxis.Scale.IsReverse = true;
            }
            else
            {
                for (int j = 0; j < iCount; j++)
                {
                    // Prefixes each label with its count, so 120 requests for "News" gives "120 -
                    // News". The arrays are then trimmed to iCount so the pie gets no empty
                    // slices.
                    contentNames[j] = values[j].ToString() + " - " + contentNames[j];
                }
                Array.Resize<string>(ref contentNames, iCount);

                Array.Resize<double>(ref values, iCount);
                myPane.AddPieSlices(values, contentNames);

                myPane.Legend.IsVisible = false;
            }
        }
        else
        {
            // The title states that there is no data, and the chart is left without curves.
            myPane.Title.Text += ", , " + Resources.tiportal.Rep_EmptyData;
        }


        myPane.Chart.Fill = new Fill(System.Drawing.Color.White,
            System.Drawing.Color.LightSteelBlue, 270F);

        // Recalculates the axis scales from the added data; CreateBarLabels needs the final scales
        // to place its labels, so it comes after.
        pane.AxisChange(g);

        if (ddlTypeRep.SelectedIndex == 1)
            BarItem.CreateBarLabels(myPane, false, "#0");
    }
    #endregion ccCSG_RenderGraph
}
