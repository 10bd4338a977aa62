using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using TIAspNet;
using System.Xml.Schema;
using System.Xml.XPath;
using TrafInsp;

public partial class MasterPage2: System.Web.UI.MasterPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Only "ru" and "en" change the culture. Any other query value keeps the stored culture,
        // and on a first visit with no valid value the session entry stays null.
        Session myTISession = TIAspNet.Session.Current;
        // A query value is applied even when a culture is already stored, so a link can switch the
        // language in the middle of a session.
        if (myTISession["CultureId"] == null || Request.QueryString["CultureId"] != null)
        {
            if (Request.QueryString["CultureId"] == "ru")
                myTISession["CultureId"] = "ru-RU";

            if (Request.QueryString["CultureId"] == "en")
                myTISession["CultureId"] = "en-US";
        }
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
