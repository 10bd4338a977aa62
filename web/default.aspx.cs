/*
 * On load, titles the page with the current server name and the localized root menu label, then
 * fills txtRootPage with resource text.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using TrafInsp;

public partial class _Default : System.Web.UI.Page
{
    protected HtmlGenericControl txtRootPage;

    protected void Page_Load(object sender, EventArgs e)
    {
        // The title reads as server name, a space-dash-space separator, then the label.
        Master.Page.Title = TIIdentity.Current.TIServerName + " - " + Resources.tiportal.MasterMenu_Root;
        txtRootPage.InnerHtml = Resources.tiportal.RootPage; 
    }
}
