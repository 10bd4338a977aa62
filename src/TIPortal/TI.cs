using System.Xml;
using TIAspNet;
using TrafInsp;

namespace TIPortal
{
    public class TI
    {
        /// <summary>
        /// The default main menu.
        /// </summary>
        public static XmlDocument GetMenus()
        {
            return PortalMenu.XMLMenus;
        }

        /// <summary>
        /// An authorized user above the NINJA level.
        /// </summary>
        public static bool IsAdmin()
        {
            return TIIdentity.Current.IsAuth && TIIdentity.Current.PermLevel != APIPermLevel.NINJA;
        }
    }
}
