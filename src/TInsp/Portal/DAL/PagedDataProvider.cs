using System;

namespace TInsp.Portal.DAL
{
    public enum PageCounterMode
    {
        None,
        Numeric
    }

    /// <summary>
    /// A data provider whose rows are shown page by page; in Numeric mode it counts all the rows.
    /// </summary>
    public abstract class PagedDataProvider : BaseDataProvider
    {
        private readonly PageCounterMode counterMode;

        protected PagedDataProvider(PageCounterMode counterMode, DateTime startDate, DateTime endDate, TrafInsp.APIDBType LogDBType)
            : base(startDate, endDate, LogDBType)
        {
            this.counterMode = counterMode;
        }

        /// <summary>
        /// The count of all the rows of the last query, through the count query (Numeric mode).
        /// </summary>
        public int GetTotalCount()
        {
            return counterMode == PageCounterMode.Numeric ? new SecondaryDataObject(this).DoGetCountRecords() : 0;
        }
    }
}
