using System;
using System.Data;

namespace TInsp.Portal.DAL
{
    public enum PageCounterMode
    {
        None,
        Numeric
    }

    /// <summary>
    /// A data provider whose rows are shown page by page. In Numeric mode each GetData also counts
    /// all the rows of the query (TotalCount) through the count query.
    /// </summary>
    public abstract class PagedDataProvider : BaseDataProvider
    {
        private readonly PageCounterMode counterMode;

        public int TotalCount;

        protected PagedDataProvider(PageCounterMode counterMode, DateTime startDate, DateTime endDate, TrafInsp.APIDBType LogDBType)
            : base(startDate, endDate, LogDBType)
        {
            this.counterMode = counterMode;
        }

        public override DataSet GetData(string sortExpression, int startRowIndex, int maximumRows)
        {
            DataSet ds = base.GetData(sortExpression, startRowIndex, maximumRows);
            if (counterMode == PageCounterMode.Numeric && queryResult == QueryResult.OK)
            {
                TotalCount = new SecondaryDataObject(this).DoGetCountRecords();
            }
            return ds;
        }
    }
}
