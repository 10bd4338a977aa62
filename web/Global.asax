<%@ Application Language="C#" %>
<script runat="server">
    // Links name the pages in any case (Default.aspx, default.aspx), as on Windows: on a
    // case-sensitive file system a path that differs from its file only in case is sent to it.
    void Application_BeginRequest(object sender, EventArgs e)
    {
        string path = Request.PhysicalPath;
        string folder = System.IO.Path.GetDirectoryName(path);
        if (!System.IO.File.Exists(path) && System.IO.Directory.Exists(folder))
        {
            foreach (string file in System.IO.Directory.GetFiles(folder))
            {
                if (String.Equals(file, path, StringComparison.OrdinalIgnoreCase))
                {
                    Context.RewritePath(VirtualPathUtility.GetDirectory(Request.FilePath) +
                        System.IO.Path.GetFileName(file), Request.PathInfo, Request.QueryString.ToString());
                    break;
                }
            }
        }
    }

    // The culture that the master pages keep in the session applies to the texts of every
    // following request.
    void Application_AcquireRequestState(object sender, EventArgs e)
    {
        HttpContext context = HttpContext.Current;
        if (context.Session != null && context.Session["CultureId"] != null)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                new System.Globalization.CultureInfo((string)context.Session["CultureId"]);
        }
    }
</script>
