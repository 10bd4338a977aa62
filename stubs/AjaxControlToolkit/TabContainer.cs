// Stand-in for the AjaxControlToolkit tab controls (TabContainer, TabPanel), which no package
// serves here: the tab headers post back; a click makes that tab active (ActiveTabIndex, kept in
// view state) and raises ActiveTabChanged. Only the active panel's content renders.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class TabPanel : WebControl
    {
        public string HeaderText
        {
            get { return (string)ViewState["HeaderText"] ?? String.Empty; }
            set { ViewState["HeaderText"] = value; }
        }

        public TabPanel()
            : base(HtmlTextWriterTag.Div)
        {
        }
    }

    [ParseChildren(false)]
    [PersistChildren(true)]
    public class TabContainer : WebControl, IPostBackEventHandler
    {
        public event EventHandler ActiveTabChanged;

        public TabContainer()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public List<TabPanel> Tabs
        {
            get
            {
                List<TabPanel> tabs = new List<TabPanel>();
                foreach (Control control in Controls)
                {
                    if (control is TabPanel)
                        tabs.Add((TabPanel)control);
                }
                return tabs;
            }
        }

        public int ActiveTabIndex
        {
            get { return ViewState["ActiveTabIndex"] == null ? 0 : (int)ViewState["ActiveTabIndex"]; }
            set { ViewState["ActiveTabIndex"] = value; }
        }

        public TabPanel ActiveTab
        {
            get { return Tabs[ActiveTabIndex]; }
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            ActiveTabIndex = int.Parse(eventArgument);
            if (ActiveTabChanged != null)
                ActiveTabChanged(this, EventArgs.Empty);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Inactive panels are left out, content and data binding alike.
            List<TabPanel> tabs = Tabs;
            // The toolkit instead renders every panel and hides the inactive ones in the browser.
            for (int i = 0; i < tabs.Count; i++)
                tabs[i].Visible = i == ActiveTabIndex;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            List<TabPanel> tabs = Tabs;
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "tabs_header");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            for (int i = 0; i < tabs.Count; i++)
            {
                if (i == ActiveTabIndex)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "tabs_active");
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                }
                else
                {
                    // Each header posts back here, while the toolkit switches tabs in the browser
                    // and posts back only when AutoPostBack is set.
                    writer.AddAttribute(HtmlTextWriterAttribute.Href,
                        Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString()));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                }
                writer.WriteEncodedText(tabs[i].HeaderText);
                writer.RenderEndTag();
                writer.Write(" ");
            }
            writer.RenderEndTag();
            RenderChildren(writer);
        }
    }
}
