/*
 * Exercises the paging bar and three small static helpers without a running page. xUnit builds a
 * new HelperTests for each test, so every test starts with a fresh bar wired to fresh controls.
 * The test keeps its own references to the page list and the four buttons so it can read back what
 * the bar sets on them. The paging tests drive the bar through its public fields and event
 * handlers, while the XML, reflection and HTML cell tests call the helpers directly.
 */
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TIPortal;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The portal's helper classes: paging bar, XML attributes, reflection, HTML cells.
    /// </summary>
    public class HelperTests
    {
        private readonly NavBarG bar = new NavBarG();
        private readonly DropDownList pages = new DropDownList();
        /// <summary>
        /// Start, previous, next and end buttons, read back by Buttons.
        /// </summary>
        private readonly Button start = new Button(), prev = new Button(), next = new Button(), end = new Button();

        /// <summary>
        /// Wires the container div, page list, two labels, four buttons and two hidden fields into
        /// the bar, then initializes it.
        /// </summary>
        public HelperTests()
        {
            bar.InitControls(new HtmlGenericControl("div"), pages, new Label(), new Label(), start, prev, next, end,
                new HiddenField(), new HiddenField());
            bar.InitNavBarG();
        }

        private string Buttons()
        {
            // One digit per button in start, prev, next, end order, 1 when enabled: on the first
            // of three pages the result is "0011".
            return string.Format("{0}{1}{2}{3}", start.Enabled ? 1 : 0, prev.Enabled ? 1 : 0, next.Enabled ? 1 : 0, end.Enabled ? 1 : 0);
        }

        [Fact]
        public void SetPanelCountsPagesAndTheShortLastPage()
        {
            // 25 items at 10 per page make 3 pages, so the out-of-range page 7 is pulled back to
            // the last index 2; that page starts at item 20 and holds only 5 items, ending at 25.
            bar.iCurrPage = 7;
            bar.SetPanel(25, 10);
            Assert.Equal("3", bar.hfPages.Value);
            Assert.Equal(3, pages.Items.Count);
            Assert.Equal(2, bar.iCurrPage);
            Assert.Equal(2, pages.SelectedIndex);
            Assert.Equal(20, bar.iStartElem);
            Assert.Equal(5, bar.iCountPerPage);
            Assert.Equal(25, bar.iEndElem);
            Assert.True(bar.divNavBarG.Visible);

            // With 20 items the last page is full, so page 0 holds 10 items and ends at 10.
            bar.iCurrPage = 0;
            bar.SetPanel(20, 10);
            Assert.Equal(10, bar.iCountPerPage);
            Assert.Equal(10, bar.iEndElem);

            // A single page hides the bar but still reports one page in the hidden field.
            bar.SetPanel(10, 10);
            Assert.False(bar.divNavBarG.Visible);
            Assert.Equal("1", bar.hfPages.Value);
            Assert.Equal(10, bar.iEndElem);
        }

        [Fact]
        public void ButtonsAndPageListMoveTheCurrentPage()
        {
            // 30 items give pages 0 to 2: the first page disables start and prev, the last
            // disables next and end, and a middle page enables all four.
            bar.SetPanel(30, 10);
            Assert.Equal("0011", Buttons());
            // The click handlers are called directly, with null sender and arguments.
            bar.btnNext_Click(null, null);
            Assert.Equal(1, bar.iCurrPage);
            Assert.Equal("1111", Buttons());
            bar.btnNext_Click(null, null);
            Assert.Equal(2, bar.iCurrPage);
            Assert.Equal("1100", Buttons());
            bar.btnPrev_Click(null, null);
            Assert.Equal(1, bar.iCurrPage);
            Assert.Equal("1111", Buttons());
            bar.btnEnd_Click(null, null);
            Assert.Equal(2, bar.iCurrPage);
            Assert.Equal("1100", Buttons());
            bar.btnStart_Click(null, null);
            Assert.Equal(0, bar.iCurrPage);
            Assert.Equal("0011", Buttons());
            // Choosing an entry in the page list sets the current page to its index and updates
            // the buttons the same way the arrow buttons do.
            foreach (int index in new[] { 2, 1, 0 })
            {
                pages.SelectedIndex = index;
                bar.ddlCurrPage_SelectedIndexChanged(null, null);
                Assert.Equal(index, bar.iCurrPage);
            }
            Assert.Equal("0011", Buttons());
            pages.SelectedIndex = 2;
            bar.ddlCurrPage_SelectedIndexChanged(null, null);
            Assert.Equal("1100", Buttons());
            pages.SelectedIndex = 1;
            bar.ddlCurrPage_SelectedIndexChanged(null, null);
            Assert.Equal("1111", Buttons());
        }

        [Fact]
        public void XmlAttributesOfTheFirstMatchingElement()
        {
            const string xml = "<Root><Row A='1' /><Row A='2' B='3' /></Root>";
            // Only the first Row is read, so B is null even though the second Row has it; an
            // element that is absent gives null.
            Assert.Equal(new string[] { "1", null }, XmlUtil.GetAttrValue(xml, "Row", new[] { "A", "B" }));
            Assert.Equal("1", XmlUtil.GetAttrValue(xml, "Row", "A"));
            Assert.Null(XmlUtil.GetAttrValue(xml, "Row", "B"));
            Assert.Null(XmlUtil.GetAttrValue(xml, "Cell", "A"));
            // Empty or null XML yields an array of nulls as long as the name list, or null for the
            // single-name form.
            Assert.Equal(new string[2], XmlUtil.GetAttrValue("", "Row", new[] { "A", "B" }));
            Assert.Equal(new string[1], XmlUtil.GetAttrValue((string)null, "Row", new[] { "A" }));
            Assert.Null(XmlUtil.GetAttrValue((string)null, "Row", "A"));
        }

        [Fact]
        public void ReflectionGetsSetsAndInvokesByName()
        {
            Label label = new Label();
            // Setting returns true on success and false for a missing property or a null target;
            // getting returns null in those same cases, and InvokeMethod with null arguments calls
            // the parameterless method.
            Assert.True(Reflection.SetPropertyValue(label, "Text", "hello"));
            Assert.Equal("hello", Reflection.GetPropertyValue(label, "Text"));
            Assert.Equal("HELLO", Reflection.InvokeMethod("hello", "ToUpperInvariant", null));
            Assert.Null(Reflection.GetPropertyValue(label, "NoSuchProperty"));
            Assert.False(Reflection.SetPropertyValue(label, "NoSuchProperty", 1));
            Assert.Null(Reflection.GetPropertyValue(null, "Text"));
            Assert.False(Reflection.SetPropertyValue(null, "Text", "x"));
        }

        [Fact]
        public void HtmlCellHoldsTheTextAndStyle()
        {
            // The text goes into a Label as the cell's first child, and the style string is parsed
            // into the Style collection; with no style given, no style attribute is written.
            HtmlTableCell cell = HtmlUtil.CreateHtmlCell("total", "color:red");
            Assert.Equal("total", ((Label)cell.Controls[0]).Text);
            Assert.Equal("red", cell.Style["color"]);
            Assert.Null(HtmlUtil.CreateHtmlCell("plain").Attributes["style"]);
        }
    }
}
