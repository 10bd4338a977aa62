/*
 * Queries SMTPTraceLog for one message id within a time window for the current server.
 * GetData(traceParams) builds the whole SELECT into _query and then runs the base GetData, whose
 * DoQuery fetches it back through GetSQL, so the text has to be built before the query runs. The
 * sort expression must pass a column whitelist with an optional asc or desc, or it falls back to
 * Time, and the rule column is wrapped in the converter's brackets in both the select list and the
 * order by. The row count of the last run is kept for ItemsCount.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using TInsp;
using TInsp.Portal.Common;
using TInsp.Portal.Common.Parameters;
using TInsp.Portal.DAL;
using TInsp.Portal.DAL.Converters;
using TIDataObjects;
using TIPortal;

namespace TInsp.Portal.DAL.DataProviders
{
    public class SMTPTrace : BaseDataProvider
    {
        /// <summary>
        /// The base constructor used here always sets converter from the date range, and DoQuery
        /// only replaces a null converter, so this copy stays the same one.
        /// </summary>
        private SqlSyntaxConverter _converter;
        #region PROPERTIES
        /// <summary>
        /// Updated only by GetData(traceParams); it stays 0 until that runs.
        /// </summary>
        private int _itemsCount;
        /// <summary>
        /// Возвращает количество данных по текущему запросу
        /// </summary>
        /// <returns></returns>
        public int ItemsCount()
        {
            return _itemsCount;
        }
        #endregion
        #region FIELDS
        /// <summary>
        /// Stays empty until GetData(traceParams) runs; calling a base GetData before that makes
        /// DoQuery return null, because GetSQL gives an empty string.
        /// </summary>
        private string _query = string.Empty;
        /// <summary>
        /// Sort fields are matched case-insensitively after any _fieldQuotes are trimmed from both
        /// ends.
        /// </summary>
        private static readonly string[] _sortableFields =
        {
            "time", "clientip", "smtprecv", "smtpsend", "rx", "tx",
            "rule", "action", "weigh", "tag", "messid"
        };
        /// <summary>
        /// What separates a sort term's field from its direction, and what may quote the field.
        /// The whitelist and the ORDER BY builder read a term alike through these.
        /// </summary>
        private static readonly char[] _termSeparators = { ' ', '\t', '\r', '\n' };
        /// <summary>
        /// Trim removes these characters only at the ends of a field, in any mix, so "[rule]" and
        /// "\"time\"" both match.
        /// </summary>
        private static readonly char[] _fieldQuotes = { '"', '[', ']', '`' };
        #endregion
        /// <summary>
        /// Asks for tiSMTPTraceLog, but the base switches to tiExternal when the date range's
        /// converter reports an external database.
        /// </summary>
        public SMTPTrace(DateTime startDate, DateTime endDate) : base(startDate, endDate, TrafInsp.APIDBType.tiSMTPTraceLog)
        {
            _converter = this.converter;
        }

        /// <summary>
        /// Ignores its arguments, including sender, so no paging or sort from the base call reaches
        /// the SQL.
        /// </summary>
        protected override string GetSQL(string sortExpression, int startRowIndex, int maximumRows, BaseDataProvider sender)
        {
            return _query;
        }
        /// <summary>
        /// Сбор данных для SMTPTrace
        /// </summary>
        /// <returns></returns>
        public OutputParams GetData(SMTPTraceFilterParams traceParams)
        {
            // Must run before the base GetData, since GetSQL only returns what is stored here.
            _query = BuildSelectClause(traceParams);
            // Offset 0 and limit 0 are passed on to DBQuery2 as its paging values.
            DataSet ds =  GetData(null, 0, 0);
            // recordsCount is the count reported by the service for the query just run.
            _itemsCount = recordsCount; // сохраняем количество данных
            OutputParams result = new OutputParams();
            result.Messages = this.messages;
            // The same 0 and -1 "no data" rule as the base GetOutputParams.
            if ((recordsCount != 0) && (recordsCount != -1))
            {
                result.IsDataAvailable = true;
                result.Dataset = ds;
                result.ItemsCount = this.recordsCount;
            }
            else
            {
                result.IsDataAvailable = false;
            }
            return result;
        }

        private string BuildSelectClause(SMTPTraceFilterParams traceParams)
        {
            
            // rule is the one column wrapped in converter brackets, and messid takes its alias
            // from GetFieldAliasInQuotes, not a fixed quoted name.
            return "select time as \"Time\", " +
                    "clientip as \"ClientIP\", " +
                    "smtprecv as \"SMTPRecv\", " +
                    "smtpsend as \"SMTPSend\", " +
                    "rx as \"Rx\", " +
                    "tx as \"Tx\", " +
                    _converter.GetOpeningBracket() + "rule" + _converter.GetClosingBracket() + 
                    " as \"Rule\", " +
                    "action as \"Action\", " +
                    "weigh as \"Weigh\", " +
                    "tag as \"Tag\", " +
                    "messid " + _converter.GetFieldAliasInQuotes("MessId") +
                    " from SMTPTraceLog " +
                    BuildWhereClause(traceParams) +
                    BuildOrderByClause(traceParams);
        }

        private string BuildWhereClause(SMTPTraceFilterParams traceParams)
        {
            // The window is half-open, StartDate inclusive and EndDate exclusive. A null MessID
            // matches '' and single quotes are doubled, so a'b becomes 'a''b'.
            return " where " +
                    _converter.WhereServerID() +
                    " and Time >= '" + _converter.DateTimeToSqlString(traceParams.StartDate) + "'" +
                    " and Time < '" + _converter.DateTimeToSqlString(traceParams.EndDate) + "'" +
                    " and MessId='" + (traceParams.MessID ?? string.Empty).Replace("'", "''") + "' ";
        }

        /// <summary>
        /// For example "rule desc, Time" becomes " order by " + opening bracket + "rule" + closing
        /// bracket + " desc, Time", while " Time" keeps its leading space.
        /// </summary>
        private string BuildOrderByClause(SMTPTraceFilterParams traceParams)
        {
            // Anything that fails the whitelist falls back to Time, so the clause is never empty.
            // The rule field takes the converter's brackets, as in the select list.
            string sortExpression = traceParams.SortParams.SortExpression;
            // A null, blank or rejected expression is replaced by "Time", which itself passes the
            // same checks.
            if (!IsSortExpressionAllowed(sortExpression))
            {
                sortExpression = "Time";
            }
            // Only the rule term is rewritten; the other terms keep their own spacing and quoting.
            string[] terms = sortExpression.Split(',');
            for (int i = 0; i < terms.Length; i++)
            {
                // parts[0] exists here because the whitelist rejected any term with no tokens.
                string[] parts = terms[i].Split(_termSeparators, StringSplitOptions.RemoveEmptyEntries);
                if (string.Equals(parts[0].Trim(_fieldQuotes), "rule", StringComparison.OrdinalIgnoreCase))
                {
                    // Rebuilds the term with a single space and the direction as it was written,
                    // for example "`rule`   DESC" becomes the bracketed rule plus " DESC".
                    terms[i] = _converter.GetOpeningBracket() + "rule" + _converter.GetClosingBracket() + (parts.Length == 2 ? " " + parts[1] : "");
                }
            }
            return " order by " + string.Join(",", terms);
        }

        /// <summary>
        /// Accepts a comma list where each term is a listed field with an optional asc or desc, in
        /// any letter case, for example "Time DESC, [rule]".
        /// </summary>
        private static bool IsSortExpressionAllowed(string sortExpression)
        {
            if (string.IsNullOrWhiteSpace(sortExpression))
            {
                return false;
            }
            foreach (string term in sortExpression.Split(','))
            {
                string[] parts = term.Split(_termSeparators, StringSplitOptions.RemoveEmptyEntries);
                // An empty term, such as the one after a trailing comma in "time,", has no tokens
                // and fails, and so does a term with three or more tokens.
                if (parts.Length < 1 || parts.Length > 2)
                {
                    return false;
                }
                // The second token must be exactly asc or desc, ignoring case; anything else
                // rejects the whole expression.
                if (parts.Length == 2 &&
                    !string.Equals(parts[1], "asc", StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(parts[1], "desc", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                // "time, foo" fails at foo, because each term has to pass on its own.
                string field = parts[0].Trim(_fieldQuotes);
                if (!_sortableFields.Contains(field, StringComparer.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
