/*
 * Builds the portal's navigation tree on each request. Page_Load stores the chosen culture in the
 * session, works out which top-level menus the user may see from login state, contract and
 * permission level, and turns the request path into a "~/..." page name that it looks up in
 * PortalMenu.XMLMenus for an optional menuID. It then loads the menu XML from the session's
 * "MainMenu" string or from TIPortal.TI.GetMenus and fills tvMM through CreateTreeNode and the
 * recursive AddTreeNodeExtension. strPageName and strMenuID must be set before the tree is built,
 * because IsSelectedItem reads them while nodes are created. The node it picks is saved in
 * treeNodeSelected, and its ancestors are expanded last.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using TIAspNet;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Text;
using TrafInsp;


public partial class MasterPage: System.Web.UI.MasterPage
{
    /// <summary>
    /// Joined with a menu id to form the resource key for a node title, so id "Exit" looks up
    /// "MasterMenu_Exit".
    /// </summary>
    private const string strMM = "MasterMenu_";

    private string strPageName;

    /// <summary>
    /// Stays null when the page entry is missing or has no menuID attribute, in which case
    /// IsSelectedItem compares ref values instead.
    /// </summary>
    private string strMenuID;

    /// <summary>
    /// If several menu nodes match the current page, the last one created ends up here.
    /// </summary>
    private TreeNode treeNodeSelected;

    protected void Page_Load(object sender, EventArgs e)
    {
        // These defaults apply to anonymous visitors: because blUserE stays false, AdminDefault
        // and UserDefault are still created but never expanded, and Exit is hidden.
        bool blContractExists = true,
            blAdmin = true,
            blUserE = false;

        Session myTISession = TIAspNet.Session.Current;
        // A culture is written only when none is stored yet or the query string names one; any
        // value other than "ru" or "en" leaves the stored culture as it was.
        if (myTISession["CultureId"] == null || Request.QueryString["CultureId"] != null)
        {
            if (Request.QueryString["CultureId"] == "ru")
                myTISession["CultureId"] = "ru-RU";

            if (Request.QueryString["CultureId"] == "en")
                myTISession["CultureId"] = "en-US";
        }

        if (TIIdentity.Current.IsAuth)
        {
            blUserE= true;
            blContractExists = TIIdentity.Current.IsTIUser();

            //not admin = ninja- user mode
            blAdmin = (TIIdentity.Current.PermLevel != APIPermLevel.NINJA);
            // if LoadSpam we don't consider NINJA user as a full-fledge administrator, 
            // even if we has TIAdmin permission
            if(myTISession["USpamLetters_Load"] != null && 
                Convert.ToBoolean(myTISession["USpamLetters_Load"]))
            {
                // The flag is reset at once, so the stored admin value and the contract override
                // apply to this one load only.
                myTISession["USpamLetters_Load"] = false;
                blAdmin = Convert.ToBoolean(myTISession["USpamLetters_Admin"]);
                blContractExists = true;  //any way we don't need a contract
            }
            
        }

        ServerName.Text = TIIdentity.Current.TIServerName;

        ServerTime.Text = Resources.tiportal.Master_TimeLabel + DateTime.Now.GetDateTimeFormats('F')[0];

        CopyRight.Text = Resources.tiportal.CopyRight;

        // Set Menu
        string appVirtualPath = HostingEnvironment.ApplicationVirtualPath.TrimEnd('/').ToLower();

        // This turns the request's file path into the "~/..." form used by the menu's ref
        // attributes. For example, app "/portal" and path "/portal/Users.aspx" give "~/Users.aspx",
        // as do app "/" and path "/Users.aspx".
        strPageName = Request.FilePath;
        if (strPageName.StartsWith(appVirtualPath, StringComparison.OrdinalIgnoreCase))
        {
            strPageName = strPageName.Remove(0, appVirtualPath.Length);
        }
        strPageName = "~" + strPageName;
        XmlElement element = (XmlElement)PortalMenu.XMLMenus.DocumentElement.SelectSingleNode( 
                        string.Format("mn:pages/mn:page[@ref='{0}']", strPageName),
                        PortalMenu.xnsManager);

        if (element != null)
        {
            XmlAttribute menuIDAttribute = element.Attributes["menuID"];
            if (menuIDAttribute != null)
            {
                strMenuID = menuIDAttribute.Value;
            }
        }

        // Fill TreeView
        if (tvMM.Nodes.Count > 0)
        {
            // Any nodes already in the tree are removed so the rebuild below does not add every
            // menu a second time.
            tvMM.Nodes.Clear();
        }

        XmlDocument resMenu;
        // A menu XML string stored in the session takes precedence over the default menu set.
        string strMainMenu = (string)TIAspNet.Session.Current["MainMenu"];
        if (!String.IsNullOrEmpty(strMainMenu))
        {
            resMenu = new XmlDocument();
            resMenu.LoadXml(strMainMenu);
        }
        else
        {
            // Load Default Main Menu
            resMenu = TIPortal.TI.GetMenus();
        }

        XmlNode menusElement = resMenu.DocumentElement.SelectSingleNode("mn:menus", PortalMenu.xnsManager);

        XmlNodeList arrMenu = menusElement.SelectNodes("child::mn:menu",
                                          PortalMenu.xnsManager);
        // root - admin level
        for (int i = 0; i < arrMenu.Count; i++ )
        {
            bool   createElement = true   //create nodeTree for xmlElement
                ,  expandElement = false  //expand nodeTree for Element
                ;

            TreeNode treeNode = null;
            // Exit is offered only to authenticated users.
            if (arrMenu[i].Attributes["id"].Value == "Exit" && !blUserE)
            {
                createElement = false;
            }

            if (blUserE)
            {
                if (arrMenu[i].Attributes["id"].Value == "AdminDefault")
                {
                    if(!blAdmin)
                    {
                        createElement = false;
                        expandElement = false;
                    }
                    else
                    {
                        createElement = true;
                        expandElement = true;
                    }
                }

                if (arrMenu[i].Attributes["id"].Value == "UserDefault")
                {
                    // UserDefault is hidden only when the user has neither a contract nor admin
                    // rights; either one is enough to show and expand it.
                    if (!blContractExists && !blAdmin)
                    {
                        createElement = false;
                        expandElement = false;
                    }
                    else
                    {
                        createElement = true;
                        expandElement = true;
                    }
                }
            }


            if( createElement )
            {
                
                treeNode = CreateTreeNode(arrMenu[i]);
                tvMM.Nodes.Add(treeNode);
            }

            // expandElement is set to true only together with createElement, so treeNode is never
            // null here.
            if (expandElement)
            {
                AddTreeNodeExtension(arrMenu[i], treeNode);
            }
        }
        if (treeNodeSelected != null)
        {
            // A selected node that is not at the root becomes visible when each of its ancestors
            // is expanded, walking up until Parent is null.
            if (treeNodeSelected.Depth > 0)
            {
                for (TreeNode troot = treeNodeSelected.Parent; troot != null; troot = troot.Parent)
                {
                    troot.Expand();
                }
            }
            if (treeNodeSelected.ChildNodes.Count > 0 )
            {
                treeNodeSelected.Expand();
            }
        }

    }

    /// <summary>
    /// Walks the XML depth-first and adds child menus in document order. Below the top level every
    /// descendant is added without any permission check.
    /// </summary>
    public void AddTreeNodeExtension(XmlNode xmlNode, TreeNode treeNode)
    {
        XmlNodeList arrMenu = xmlNode.SelectNodes("child::mn:menu",
                                          PortalMenu.xnsManager);

        for (int i = 0; i < arrMenu.Count; i++)
        {
            TreeNode tn = CreateTreeNode(arrMenu[i]);

            treeNode.ChildNodes.Add(tn);
            this.AddTreeNodeExtension(arrMenu[i], tn);
        }
    }

    /// <summary>
    /// The title comes from the resource string when one exists, otherwise from the title
    /// attribute, and is null when both are missing. The id and ref attributes must be present, or
    /// reading .Value throws.
    /// </summary>
    public TreeNode CreateTreeNode(XmlNode xmlNode)
    {
        string idValue = xmlNode.Attributes["id"].Value;
        string Title;
        string sNavigateUrl = xmlNode.Attributes["ref"].Value;
        XmlAttribute imagerefAttribute = xmlNode.Attributes["imageRef"];
        XmlAttribute targetAttribute = xmlNode.Attributes["target"];
        TreeNode tn;

        string res=Resources.tiportal.ResourceManager.GetString(strMM + idValue);

        if (res == null)
        {
            XmlAttribute titleAttribute = xmlNode.Attributes["title"];
            Title = titleAttribute == null ? null : titleAttribute.Value;
        }
        else
        {
            Title = res;
        }

        tn = new TreeNode(
            Title ,
            idValue);
        tn.NavigateUrl = sNavigateUrl;

        // Marking the node here is also the only place treeNodeSelected is set, so the later
        // expansion step depends on this call.
        if (IsSelectedItem(xmlNode))
        {
            tn.Selected = true;
            treeNodeSelected = tn;
        }
        if (imagerefAttribute != null)
            tn.ImageUrl = imagerefAttribute.Value;
        if (targetAttribute != null)
            tn.Target = targetAttribute.Value;

        

        return tn;
    }

    /// <summary>
    /// When the page has a menuID, only the id is compared and ref is ignored; otherwise ref must
    /// equal strPageName exactly, which is a case-sensitive comparison.
    /// </summary>
    public bool IsSelectedItem(XmlNode xmlNode)
    {
        if (strMenuID != null)
        {
            return (strMenuID == xmlNode.Attributes["id"].Value);
        }
        else
        {
            if (strPageName == xmlNode.Attributes["ref"].Value) return true;
        }

        return false;
    }

    /// <summary>
    /// Turns both schema errors and warnings into exceptions, so any validation problem stops
    /// processing.
    /// </summary>
    private static void ValidationEventHandler(object sender, ValidationEventArgs e)
    {
        switch (e.Severity)
        {
            case XmlSeverityType.Error:
                throw new Exception("Schema validation error - " + e.Message);
            case XmlSeverityType.Warning:
                throw new Exception("Schema validation warning - " + e.Message);
            default:
                break;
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
