/*
 * Keeps the paging state of a grid across postbacks: the page count and the zero-based current
 * page live in two HiddenFields, and the other controls come from the page through InitControls.
 * SetPanel turns a total item count and a page size into the page count, clamps the current page,
 * fills the page dropdown and sets iStartElem, iEndElem and iCountPerPage for the caller to slice
 * its data. The dropdown and button handlers only move hfCurrPage and switch the buttons on or
 * off. InitControls has to run first, and SetPanel has to run after a handler for the new page's
 * range to be computed.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


//Class for using GridView pagination navigation bar

namespace TIPortal
{
    /// <summary>
    /// Each field below holds a control owned by the page; all of them stay null until InitControls
    /// assigns them.
    /// </summary>
    public class NavBarG
    {
        //Controls 
        public HtmlGenericControl divNavBarG;
        DropDownList ddlCurrPageG;
        Label lblCap1G;
        Label lblCap2G;
        Button btnStartG;
        Button btnPrevG;
        Button btnNextG;
        Button btnEndG;

        //Stored NextBar variables
        public HiddenField hfPages; //Pages counter
        /// <summary>
        /// Holds the zero-based page index as text; hfPages holds the page count the same way.
        /// </summary>
        public HiddenField hfCurrPage; //Current Page

        /// <summary>
        /// Reads and writes hfCurrPage directly, so the getter throws a FormatException if the
        /// field is empty or not a number.
        /// </summary>
        public int iCurrPage //Current page number
        {
            get
            {
                // The value is zero-based: the first page is 0.
                return int.Parse(hfCurrPage.Value);
            }
            set
            {
                hfCurrPage.Value = value.ToString();
            }
        }

        //Output parameters
        public int iStartElem; //Start element
        /// <summary>
        /// iEndElem is exclusive: it equals iStartElem + iCountPerPage.
        /// </summary>
        public int iEndElem; //End element
        public int iCountPerPage; //Count of elements per current page

        //Init navbar controls
        public void InitControls(HtmlGenericControl divNavBarG, DropDownList ddlCurrPageG,
            Label lblCap1G, Label lblCap2G, Button btnStartG, Button btnPrevG, Button btnNextG, Button btnEndG,
            HiddenField hfPages, HiddenField hfCurrPage)
        {
            // Must be called on every request before SetPanel or any handler, because all of them
            // read these references.
            this.divNavBarG = divNavBarG;
            this.ddlCurrPageG = ddlCurrPageG;
            this.lblCap1G = lblCap1G;
            this.lblCap2G = lblCap2G;
            this.btnStartG = btnStartG;
            this.btnPrevG = btnPrevG;
            this.btnNextG = btnNextG;
            this.btnEndG = btnEndG;
            this.hfPages = hfPages; //Pages counter
            this.hfCurrPage = hfCurrPage; //Current Page
        }

        //Set panel text and init ddlCurrPage
        public void SetPanel(int iMaxCount, int icObjPerPage)
        {
            // A local iCurrPage hides the property of the same name, so the clamping below writes
            // hfCurrPage itself.
            int iPages = 0;
            int iCurrPage = int.Parse(hfCurrPage.Value);

            // Ceiling division: 25 items at 10 per page gives 25 / 10 = 2, and since 25 > 20 the
            // count rises to 3. A page size of 0 throws DivideByZeroException.
            iPages = iMaxCount / icObjPerPage;
            if (iMaxCount > (iPages * icObjPerPage))
            {
                iPages++;
            }
            if (iPages > 1)
            {
                ddlCurrPageG.Items.Clear();
                for (int i = 1; i <= iPages; i++)
                {
                    ddlCurrPageG.Items.Add(i.ToString());
                }

                // Pulls a stored page that lies past the end back to the last page, for example a
                // stored page 5 with 3 pages becomes 2.
                if (iPages <= iCurrPage)
                {
                    iCurrPage = iPages - 1;
                    hfCurrPage.Value = iCurrPage.ToString();
                }
                // The items "1" to iPages are added in order, so the dropdown index equals the
                // zero-based page.
                ddlCurrPageG.SelectedIndex = iCurrPage;

                hfPages.Value = iPages.ToString(); //Pages Counter
                iStartElem = iCurrPage * icObjPerPage;
                // Only the last page can be short: with 25 items and page 2 of 3, iStartElem is
                // 20, iCountPerPage is 5 and iEndElem is 25. When the count divides evenly, the
                // last page is full.
                if (iCurrPage == (iPages - 1))
                {
                    iCountPerPage = iMaxCount - iStartElem;
                }
                else
                {
                    iCountPerPage = icObjPerPage;
                }
                iEndElem = iStartElem + iCountPerPage;

                // Builds the caption text on both sides of the dropdown from resource strings and
                // the page count.
                string res = Resources.tiportal.Form_PageText + ": ";
                lblCap1G.Text = res;
                res = string.Format(" {0} {1} {2}", Resources.tiportal.Form_FromText,
                      hfPages.Value, Resources.tiportal.Form_PagesText);
                lblCap2G.Text = res;
                this.divNavBarG.Visible = true;
            }
            else
            {
                // With zero or one page the bar is hidden and the whole count forms one page;
                // iStartElem is not assigned in this branch and keeps its earlier value.
                this.divNavBarG.Visible = false;
                iCountPerPage = iMaxCount;
                iEndElem = iMaxCount;
                hfPages.Value = iPages.ToString();
            }
        }

        //Event handlers

        //ddlCurrPage changed...
        public void ddlCurrPage_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // SelectedIndex is the zero-based page, because SetPanel fills the items in page
            // order.
            int iActivePage = ddlCurrPageG.SelectedIndex;
            int iTotalPages = int.Parse(hfPages.Value);

            //Set buttons states
            if (iActivePage == 0)
            {
                // This test comes before the last-page test, so with a single page (0 == 1 - 1)
                // the first-page state wins and Next and End stay enabled.
                btnStartG.Enabled = false;
                btnPrevG.Enabled = false;
                btnNextG.Enabled = true;
                btnEndG.Enabled = true;
            }
            else if (iActivePage == iTotalPages - 1)
            {
                // On the last page only the backward buttons can be used.
                btnStartG.Enabled = true;
                btnPrevG.Enabled = true;
                btnNextG.Enabled = false;
                btnEndG.Enabled = false;
            }
            else
            {
                btnStartG.Enabled = true;
                btnPrevG.Enabled = true;
                btnNextG.Enabled = true;
                btnEndG.Enabled = true;
            }
            // Stores the chosen page; the caller's SetPanel turns it into a row range.
            hfCurrPage.Value = string.Format("{0}", iActivePage); //Current Page
        }

        //Click Prev...
        public void btnPrev_Click(object sender, System.EventArgs e)
        {
            // Prev decrements with no lower bound; at page 0 only its disabled state stops the
            // index from going below zero.
            int iActivePage = int.Parse(hfCurrPage.Value);
            int iTotalPages = int.Parse(hfPages.Value);
            iActivePage--;

            hfCurrPage.Value = iActivePage.ToString();
            if (iActivePage == 0)
            {
                btnStartG.Enabled = false;
                btnPrevG.Enabled = false;
            }
            // Any page before the last can move forward again, so Next and End come back on.
            if (iActivePage < (iTotalPages - 1))
            {
                btnNextG.Enabled = true;
                btnEndG.Enabled = true;
            }
        }

        //Click Next...
        public void btnNext_Click(object sender, System.EventArgs e)
        {
            int iActivePage = int.Parse(hfCurrPage.Value);
            int iTotalPages = int.Parse(hfPages.Value);
            // Next increments with no upper bound; on the last page only its disabled state stops
            // the step.
            iActivePage++;

            hfCurrPage.Value = iActivePage.ToString();
            // After a step forward the page is at least 1, so the backward buttons come on.
            if (iActivePage > 0)
            {
                btnStartG.Enabled = true;
                btnPrevG.Enabled = true;
            }
            // Reaching index iTotalPages - 1 (for example 2 of 3 pages) turns off the forward
            // buttons.
            if (iActivePage == iTotalPages - 1)
            {
                btnEndG.Enabled = false;
                btnNextG.Enabled = false;
            }
        }

        /// <summary>
        /// Resets to page 0 with the first-page button states; it does not touch the dropdown,
        /// whose selection SetPanel sets from hfCurrPage.
        /// </summary>
        public void InitNavBarG()
        {
            hfCurrPage.Value = string.Format("{0}", 0); //Current Page
            btnStartG.Enabled = false;
            btnPrevG.Enabled = false;
            btnNextG.Enabled = true;
            btnEndG.Enabled = true;
        }

        //Click Start...
        public void btnStart_Click(object sender, System.EventArgs e)
        {
            InitNavBarG();
        }

        //Click End...
        public void btnEnd_Click(object sender, System.EventArgs e)
        {
            // The last index is the page count minus one, so 3 pages store "2".
            int iTotalPages = int.Parse(hfPages.Value);
            iTotalPages--;

            hfCurrPage.Value = iTotalPages.ToString();

            btnEndG.Enabled = false;
            btnNextG.Enabled = false;
            btnPrevG.Enabled = true;
            btnStartG.Enabled = true;
        }
    }
}
