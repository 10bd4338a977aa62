using TrafInsp;

namespace TIPortal
{
    public class PageUI
    {
        /// <summary>
        /// A page's title: the server name, then the page's caption.
        /// </summary>
        public static string GetCaption(string title)
        {
            return TIIdentity.Current.TIServerName + " - " + title;
        }
    }
}
