using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using TrafInsp;
using TInsp.Portal.DAL.Converters;

namespace TIDataObjects
{
    /// <summary>
    /// Base of the traffic summary queries: the period, the selected items and the tariff.
    /// The items are kinds of rows (0 clients, 1 groups, 2 counters, 3 and 5 totals of selected
    /// groups, 4 and 6 virtual totals of selected clients and groups, 7 to 9 counter totals), each
    /// with its quoted GUID list; the selected list holds every row's GUID and title in the order
    /// in which the rows are shown when no sort is given.
    /// </summary>
    public abstract class BaseTrafData : TIBasicDataObject
    {
        protected SqlSyntaxConverter _dc;
        protected string _strDate1;
        protected string _strDate2;
        protected string tariffGUID;
        protected bool IsNoGuidFilter;
        protected ListItemCollection _licTypesLst = new ListItemCollection();
        protected ListItemCollection _licSelectedCounters = new ListItemCollection();
        protected string _strQuery;
        protected bool _IsBaseSort;
        protected bool IsSelClientsBuild;
        protected bool IsSelGroupsBuild;

        /// <summary>
        /// The period [start, end); it also chooses the database (local or external).
        /// </summary>
        public void SetPeriod(DateTime start, DateTime end)
        {
            _strDate1 = start.ToString("O");
            _strDate2 = end.ToString("O");
            _dc = converter = SqlSyntaxConverter.GetConverter(start, end);
        }

        /// <summary>
        /// Only the traffic of this tariff (GUID in braces), or of all tariffs with null.
        /// </summary>
        public string TariffGUID
        {
            set { tariffGUID = value; }
        }

        /// <summary>
        /// Rows of a kind for the GUIDs (each in braces; an empty one stands for no group). A
        /// virtual total (kinds 3 to 9) is the row virtualGuid.
        /// </summary>
        public void AddItems(string kind, string[] guids, string virtualGuid)
        {
            ListItem item = new ListItem(kind, "'" + String.Join("', '", guids) + "'");
            if (virtualGuid != null)
                item.Attributes["VirtCntGuid"] = virtualGuid;
            _licTypesLst.Add(item);
        }

        /// <summary>
        /// The next row in the order shown, and its title.
        /// </summary>
        public void AddSelected(string guid, string title)
        {
            _licSelectedCounters.Add(new ListItem(title, guid));
        }

        /// <summary>
        /// Removes the empty GUID ('') at nVoid from a quoted GUID list.
        /// </summary>
        protected void GetGuidListWithOutVoid(ref string strUList, int nVoid)
        {
            List<string> guids = new List<string>();
            foreach (string guid in strUList.Remove(nVoid, 2).Split(','))
            {
                if (guid.Trim().Length > 0)
                    guids.Add(guid.Trim());
            }
            strUList = String.Join(", ", guids);
        }

        protected void SetError(string message)
        {
            queryResult = QueryResult.Error;
            errorStr = message;
        }

        protected override APIDBType GetDBType()
        {
            return _dc != null && _dc.IsExternalDB ? APIDBType.tiExternal : APIDBType.tiInternal;
        }
    }
}
