/*
 * Plain holders for report query parameters: sort order, report name with the paging window, the
 * content-rating filter and the SMTP-trace filter. ContentRatingParams groups the three parts that
 * a content-rating query takes.
 */
using System;

namespace TInsp.Portal.Common.Parameters
{
    public class SortParams
    {
        public string SortExpression;
        /// <summary>"Ascending" or "Descending".</summary>
        public string SortDirection;
    }

    public class AdditionalParams
    {
        public string ReportName;
        /// <summary>
        /// Rows start at this index and number at most MaximumRows; ContentRatingMain overwrites
        /// both fields before each query, and GetCount sets them to 0 and 1.
        /// </summary>
        public int StartRowIndex;
        public int MaximumRows;
    }

    public class ContentRatingFilterParams
    {
        public DateTime DateStart;
        public DateTime DateEnd;
        /// <summary>"svTable" for the rows, else the per-category totals.</summary>
        public string ReportType;
        public ContentRatingMessageType ContentRatingMessageType;
        public string UserGUID;
        public string GroupGUID;
        public string ContentTypeId;
        public bool Unclassified;
        public string Host;
    }

    public class ContentRatingParams
    {
        public ContentRatingFilterParams FilterParams;
        public SortParams SortParams;
        public AdditionalParams AdditionalParams;
    }

    public class SMTPTraceFilterParams
    {
        public DateTime StartDate;
        public DateTime EndDate;
        public string MessID;
        public SortParams SortParams;
    }
}
