/*
 * On load, titles the page with the server name and the localized agent-download menu label, then
 * fills txtDownloadPage with resource text.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using TrafInsp;

public partial class AgentDownload : System.Web.UI.Page
{
    protected HtmlGenericControl txtDownloadPage;

    protected void Page_Load(object sender, EventArgs e)
    {
        Master.Page.Title = TIIdentity.Current.TIServerName + " - " + Resources.tiportal.MasterMenu_LoadAgent;
        // Assigned as InnerHtml, so markup in the resource renders as HTML.
        txtDownloadPage.InnerHtml = Resources.tiportal.AgDownload;
    }
}
