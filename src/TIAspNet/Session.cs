using System.Web;

namespace TIAspNet
{
    /// <summary>
    /// The portal's view of the ASP.NET session of the current request.
    /// </summary>
    public class Session
    {
        private readonly System.Web.SessionState.HttpSessionState session;

        private Session(System.Web.SessionState.HttpSessionState session)
        {
            this.session = session;
        }

        public static Session Current
        {
            get { return new Session(HttpContext.Current.Session); }
        }

        public object this[string name]
        {
            get { return session[name]; }
            set { session[name] = value; }
        }
    }
}
