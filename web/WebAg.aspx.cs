using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Text;

using TrafInsp;
using TIAspNet;


public partial class WebAg : System.Web.UI.Page, IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {        
        StringBuilder sb = new StringBuilder("");

        // Any non-empty Targ selects the same-window branch.
        string strTarg = Request.QueryString["Targ"];

        /// generic handler /user/tiagent.xml?Request=0&&RespAll=1&&RespHint=1
        /// and then redirect to other page
        if(String.IsNullOrEmpty(strTarg))
        {
            // The agent request opens in a popup, then the current page moves to default.aspx. The
            // last 10 characters of the URL are cut off, which is the length of "WebAg.aspx", so
            // this works only while the URL ends with that name.
            sb.Append(@"
  win = window.open('/user/tiagent.xml?Request=0&RespAll=1&RespHint=1', '_blank', 'resizable=yes,scrollbars=yes,status=no,toolbar=no,directories=no,menubar=no,width=450,height=250,left=100,top=100');
  if (!win)
      alert('" + Resources.tiportal.Form_PopupBlockedMes + @"');
  loc_len = location.href.length;
  location.href = location.href.substring(0, loc_len - 10) + 'default.aspx';
              ");
        }
        else
        {
            // In this branch the agent request replaces the current page instead of opening a
            // popup.
            sb.Append("win = window.open('/user/tiagent.xml?Request=0&RespAll=1&RespHint=1', '_self', 'resizable=yes,scrollbars=yes,status=no,toolbar=no,directories=no,menubar=no,width=450,height=250,left=100,top=100');");
        }

        // Passing true makes ASP.NET add the script tags. The "LoadWinFunc" key lets the script be
        // registered only once per page type.
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "LoadWinFunc", sb.ToString(), true);
    }

    #region Strongly Typed Properties

    /// <summary>
    /// This property is used to access the System.Web.Profile.DefaultProfile class for the current web application.
    /// Example : Profile.[PropertyName];
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)(this.Context.Profile)); }
    }

    /// <summary>
    /// This property is used to access the ASP.global_asax class for the current web application.
    /// Example : ApplicationInstance.[PropertyName];
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }
    #endregion
}
