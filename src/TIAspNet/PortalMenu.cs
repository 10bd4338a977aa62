/*
 * Loads the menu document from App_Data/Menu.xml on first use and keeps it in a static field for
 * all later requests. xnsManager binds the prefix mn to the menu namespace for XPath queries over
 * that document.
 */
using System.Web.Hosting;
using System.Xml;

namespace TIAspNet
{
    /// <summary>
    /// The portal's menu document (App_Data/Menu.xml): mn:pages maps pages to menu ids, mn:menus
    /// holds the default main menu.
    /// </summary>
    public class PortalMenu
    {
        public const string MenuNamespace = "urn:tiportal-menu";

        private static XmlDocument xmlMenus;
        private static XmlNamespaceManager namespaceManager;

        public static XmlDocument XMLMenus
        {
            get
            {
                if (xmlMenus == null)
                {
                    XmlDocument document = new XmlDocument();
                    // No external DTD or entity is fetched while loading.
                    document.XmlResolver = null;
                    document.Load(HostingEnvironment.MapPath("~/App_Data/Menu.xml"));
                    // The field is set only after Load succeeds, so a missing or malformed file
                    // throws here and the next call tries again.
                    xmlMenus = document;
                }
                return xmlMenus;
            }
        }

        public static XmlNamespaceManager xnsManager
        {
            get
            {
                if (namespaceManager == null)
                {
                    XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());
                    manager.AddNamespace("mn", MenuNamespace);
                    namespaceManager = manager;
                }
                return namespaceManager;
            }
        }
    }
}
