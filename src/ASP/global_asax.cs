using System.Web;

namespace ASP
{
    /// <summary>
    /// The application class that the pages' ApplicationInstance properties name; ASP.NET builds
    /// its own from Global.asax.
    /// </summary>
    public class global_asax : HttpApplication
    {
    }
}
