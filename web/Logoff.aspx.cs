using System;

using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using TrafInsp;
using TIAspNet;

public partial class Logoff : System.Web.UI.Page, IRequiresSessionState
{
	protected void Page_Load(object sender, EventArgs e)
	{
	  // The user is logged off before the redirect, because Response.Redirect ends the request.
	  TIIdentity.Logoff(true);
      
		string url = Request.Params["Redirect"];
		// Only relative targets are accepted; anything else falls back to the default page.
		if (url == null || !IsLocalUrl(url))
			url = "~/Default.aspx";

		Response.Redirect(url);
	}

	private static bool IsLocalUrl(string url)
	{
		string path = url.StartsWith("~") ? url.Substring(1) : url;
		// "//host", "/\host" and "\..." are rejected here because browsers can treat them as links
		// to another host.
		if (path.StartsWith("//") || path.StartsWith("/\\") || path.StartsWith("\\"))
			return false;
		Uri uri;
		return Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out uri) && !uri.IsAbsoluteUri;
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
