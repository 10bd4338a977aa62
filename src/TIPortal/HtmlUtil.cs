/*
 * Builds an HtmlTableCell that holds the given text in a Label and can carry an inline style
 * string.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace TIPortal
{
    public class HtmlUtil
    {
        public static HtmlTableCell CreateHtmlCell(string cellText)
        {
            return CreateHtmlCell(cellText, string.Empty);
        }

        /// <summary>
        /// A null or empty styleValue leaves the cell's Style untouched, which is why the
        /// one-argument overload passes string.Empty.
        /// </summary>
        public static HtmlTableCell CreateHtmlCell(string cellText, string styleValue)
        {
            HtmlTableCell cell = new HtmlTableCell();
            Label lbl = new Label();
            lbl.Text = cellText;
            cell.Controls.Add(lbl);

            if (!string.IsNullOrEmpty(styleValue))
            {
                cell.Style.Value = styleValue;
            }

            return cell;
        }
    }
}
