/*
 * On load, titles the page with the server name and a localized login label, then fills txtAuPage
 * with resource text.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using TrafInsp;

public partial class _auinfo : System.Web.UI.Page
{
    protected HtmlGenericControl txtAuPage;

    protected void Page_Load(object sender, EventArgs e)
    {
        Master.Page.Title = TIIdentity.Current.TIServerName + " - " + Resources.tiportal.Admin_UserLogin;
        // Assigned as InnerHtml, so any markup in the resource renders as HTML.
        txtAuPage.InnerHtml = Resources.tiportal.AuPage;
    }
}
