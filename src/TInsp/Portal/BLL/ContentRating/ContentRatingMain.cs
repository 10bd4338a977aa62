/*
 * Builds the rows of the content-rating report for a paged grid. GetData and GetCount each go
 * through Query, which writes the paging window into the shared parameters, builds a new
 * ContentRating provider for the period and appends that provider's messages to Messages. GetData
 * turns each DataRow into a ContentRatingMessage of strings, with an image chosen by the blocked
 * flag and the time shown in local time. GetCount fetches a single row and takes the total from
 * the provider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TInsp.Portal.Common;
using TInsp.Portal.Common.Parameters;

namespace TInsp.Portal.BLL.ContentRating
{
    /// <summary>
    /// One row of the content-rating report: a request of the table, or a category's total.
    /// </summary>
    public class ContentRatingMessage
    {
        public string Image { get; set; }
        public string Time { get; set; }
        public string UserName { get; set; }
        public string Host { get; set; }
        public string Engine { get; set; }
        public string ContentName { get; set; }
        public string FilterName { get; set; }
        public string IsBlocked { get; set; }
        public string Size { get; set; }
        public string RequestCount { get; set; }
    }

    public class ReportCaption
    {
        public string FirstPart;
        public string SecondPart;
    }

    /// <summary>
    /// The content-rating report for the page's data source: the rows of one page, the count of
    /// all rows, the caption and the messages of the queries.
    /// </summary>
    public class ContentRatingMain
    {
        private readonly ContentRatingParams parameters;

        /// <summary>
        /// Messages accumulate across calls and are never cleared, so a grid that calls both
        /// GetData and GetCount gets the messages of both queries.
        /// </summary>
        public List<Message> Messages = new List<Message>();
        public ReportCaption Caption = new ReportCaption();

        public ContentRatingMain(ContentRatingParams parameters, DataRequester dataRequester)
        {
            this.parameters = parameters;
            Caption.FirstPart = parameters.AdditionalParams.ReportName;
            // Both dates use the current culture's short date and short time pattern ("g").
            Caption.SecondPart = parameters.FilterParams.DateStart.ToString("g") + " - " +
                parameters.FilterParams.DateEnd.ToString("g");
        }

        /// <summary>
        /// The rows from startRowIndex on, at most maximumRows (0 for all), in the order of the
        /// parameters' SortParams.
        /// </summary>
        public List<ContentRatingMessage> GetData(string sortExpression, int startRowIndex, int maximumRows)
        {
            OutputParams output;
            Query(startRowIndex, maximumRows, out output);

            List<ContentRatingMessage> result = new List<ContentRatingMessage>();
            // With no data the list is empty, but the query's messages have already been collected
            // in Messages.
            if (!output.IsDataAvailable)
                return result;
            foreach (DataRow row in output.Dataset.Tables[0].Rows)
            {
                ContentRatingMessage message = new ContentRatingMessage();
                message.ContentName = Field(row, "ContentName");
                message.RequestCount = Field(row, "RequestCount");
                message.UserName = Field(row, "UserName");
                message.Host = Field(row, "Host");
                message.Engine = Field(row, "Engine");
                message.FilterName = Field(row, "FilterName");
                message.IsBlocked = Field(row, "IsBlocked");
                message.Size = Field(row, "Size");
                // Only the exact text "1" counts as blocked; any other value, including the empty
                // text of a missing column, gives the allowed image.
                message.Image = message.IsBlocked == "1" ? "~/images/blocked.png" : "~/images/allowed.png";
                string time = Field(row, "Time");
                // The stored time is parsed with the invariant culture, treated as UTC and shown
                // in server local time; an empty time stays empty, and text that does not parse
                // makes DateTime.Parse throw.
                message.Time = String.IsNullOrEmpty(time) ? time
                    : TIPortal.CommonUtil.GetLocalDateTimeString(DateTime.Parse(time, System.Globalization.CultureInfo.InvariantCulture));
                result.Add(message);
            }
            return result;
        }

        /// <summary>
        /// The count of all rows, for the grid's pages.
        /// </summary>
        public int GetCount()
        {
            OutputParams output;
            // Only one row is requested because the count comes from the provider's GetTotalCount,
            // not from the rows fetched.
            return Query(0, 1, out output).GetTotalCount();
        }

        private TInsp.Portal.DAL.DataProviders.ContentRating Query(int startRowIndex, int maximumRows, out OutputParams output)
        {
            // These are written before the provider is built because its constructor takes the
            // same AdditionalParams object; they stay there after the call.
            parameters.AdditionalParams.StartRowIndex = startRowIndex;
            parameters.AdditionalParams.MaximumRows = maximumRows;
            TInsp.Portal.DAL.DataProviders.ContentRating provider = new TInsp.Portal.DAL.DataProviders.ContentRating(
                parameters.AdditionalParams, parameters.FilterParams.DateStart, parameters.FilterParams.DateEnd);
            output = provider.GetData(parameters);
            Messages.AddRange(output.Messages);
            return provider;
        }

        private static string Field(DataRow row, string column)
        {
            // A missing column or a DBNull value gives an empty string, so a result without some
            // of these columns still maps without throwing.
            return row.Table.Columns.Contains(column) && !row.IsNull(column) ? row[column].ToString() : String.Empty;
        }
    }
}
