/*
 * On load, titles the page with the server name and the localized error menu label, then fills
 * txtErrPage with the error resource.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using TrafInsp;

public partial class Err : System.Web.UI.Page
{
    protected HtmlGenericControl txtErrPage;

    protected void Page_Load(object sender, EventArgs e)
    {
        Master.Page.Title = TIIdentity.Current.TIServerName + " - " + Resources.tiportal.MasterMenu_Error;
        // InnerHtml lets markup in the error resource render as HTML.
        txtErrPage.InnerHtml = Resources.tiportal.Error;
    }
}
