using System;
using System.Globalization;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using TrafInsp;

namespace BasePages
{
    /// <summary>
    /// Base of the report pages: finding and labelling controls, the category list, and the
    /// user's report profile (the period in the fields tbDateStart and tbDateEnd, rows per page)
    /// kept in the session.
    /// </summary>
    public class BasePage : Page
    {
        public const string DateFormat = "yyyy-MM-dd";

        public class ReportProfile
        {
            public int RowsPerPage = TIPortal.Config.ReadInt("RowsPerPage", 20);
            public DateTime DateStart = DateTime.Today;
            public DateTime DateEnd = DateTime.Today.AddDays(1);
        }

        protected ReportProfile MainProfile
        {
            get { return (ReportProfile)Session["MainProfile"] ?? new ReportProfile(); }
        }

        /// <summary>
        /// The control with the given ID anywhere below root, or null.
        /// </summary>
        public Control FindControl(Control root, string id)
        {
            if (root.ID == id)
                return root;
            foreach (Control child in root.Controls)
            {
                Control found = FindControl(child, id);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Sets a label's text and tool tip; null leaves the value as it is.
        /// </summary>
        public void ApplyLabelProp(Control root, string id, string text, string toolTip)
        {
            Label label = (Label)FindControl(root, id);
            if (text != null)
                label.Text = text;
            if (toolTip != null)
                label.ToolTip = toolTip;
        }

        /// <summary>
        /// Sets a button's text and tool tip; null leaves the value as it is.
        /// </summary>
        public void ApplyButtonProp(Control root, string id, string text, string toolTip)
        {
            Button button = (Button)FindControl(root, id);
            if (text != null)
                button.Text = text;
            if (toolTip != null)
                button.ToolTip = toolTip;
        }

        /// <summary>
        /// All categories, unclassified only, then the gateway's content categories by name.
        /// </summary>
        public static void FillContentRatingList(DropDownList list)
        {
            list.Items.Clear();
            list.Items.Add(new ListItem(Resources.tiportal.Rep_AllCategories, "All"));
            list.Items.Add(new ListItem(Resources.tiportal.Rep_Unclassified, "Unclassified"));
            bool cancelled, timedout;
            int rows;
            string xml = TIIdentity.Current.TIService().DBQuery2(APIDBType.RatingReport,
                "select ContentCategoryId, DisplayName from ContentCategory order by DisplayName",
                0, 0, 0, out cancelled, out timedout, out rows);
            if (String.IsNullOrEmpty(xml))
                return;
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xml);
            foreach (XmlElement row in document.DocumentElement.ChildNodes)
            {
                list.Items.Add(new ListItem(row.GetAttribute("DisplayName"), row.GetAttribute("ContentCategoryId")));
            }
        }

        /// <summary>
        /// Keeps the period of the page's fields in the user's profile.
        /// </summary>
        protected void SaveProfile()
        {
            ReportProfile profile = MainProfile;
            profile.DateStart = ReadDate("tbDateStart", profile.DateStart);
            profile.DateEnd = ReadDate("tbDateEnd", profile.DateEnd);
            Session["MainProfile"] = profile;
        }

        /// <summary>
        /// Back to the default profile and its period.
        /// </summary>
        protected void btnReset_Click(object sender, EventArgs e)
        {
            Session.Remove("MainProfile");
            ((TextBox)FindControl(this, "tbDateStart")).Text = MainProfile.DateStart.ToString(DateFormat);
            ((TextBox)FindControl(this, "tbDateEnd")).Text = MainProfile.DateEnd.ToString(DateFormat);
        }

        /// <summary>
        /// The date in a field, or the fallback when the field holds none.
        /// </summary>
        protected DateTime ReadDate(string id, DateTime fallback)
        {
            DateTime date;
            return DateTime.TryParseExact(((TextBox)FindControl(this, id)).Text, DateFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : fallback;
        }
    }
}
