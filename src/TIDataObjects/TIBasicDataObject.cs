/*
 * Base class for report data objects that send SQL to the TrafInsp admin service and hand the XML
 * result to ASP.NET. A subclass supplies GetSQL and GetDBType. DoQuery builds the query, rewrites
 * it with AnalyzeSQL, runs it through DBQuery2, records the outcome in queryResult, rows and
 * errorStr, and raises the abort, timeout or error event. GetData turns the XML into a DataSet,
 * SecondaryDataObject reruns the parent's SQL builder for a second query such as a row count, and
 * ViewStateText shows the stored status in a GridView's empty-data template.
 */
using System;
using System.Data;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.CompilerServices;

using TrafInsp;
using TInsp.Portal.DAL.Converters;
using TIPortal;

namespace TIDataObjects
{
    public abstract class TIBasicDataObject
    {
        /// <summary>
        /// Initial value of strSQLSecondary, the select list a subclass can use when a
        /// SecondaryDataObject calls its GetSQL.
        /// </summary>
        public const string strSQLCount = "count(*) as Count";

        /// <summary>
        /// True sends the query with priority -1; false sends it with priority 0.
        /// </summary>
        public bool LowPrior = true;

        /// <summary>
        /// Overwritten from GlobalProfile at the start of every DoQuery. Only a positive value is
        /// passed to DBSetTimeout.
        /// </summary>
        public int Timeout;
        /// <summary>
        /// When no OnQueryError handler is attached, true makes DoQuery return null on an exception
        /// instead of rethrowing it.
        /// </summary>
        protected bool noRaiseErr = false;
        /// <summary>
        /// Row count reported by DBQuery2, reset to 0 before each query.
        /// </summary>
        public int rows = 0;
        public string errorStr;
        public QueryResult queryResult;

        public SqlSyntaxConverter converter;

        #region Dataset query status events
        public enum QueryResult
        {
            NoData = 0,
            OK = 1,
            Error = 2,
            Cancel = 3,
            Timeout = 4
        }

        public delegate void TIDatasetStatusEventHandler(object sender, TIDatasetStatusEventArgs e);
        public event TIDatasetStatusEventHandler OnQueryError;
        public event EventHandler OnQueryAbort;
        public event EventHandler OnQueryTimeout;
        #endregion

        protected string strSQLSecondary = strSQLCount;

        /// <summary>
        /// True only for the ten ClickHouse log database types listed.
        /// </summary>
        public static bool IsLogDBType(APIDBType LogDBType)
        {
            return (LogDBType == APIDBType.URLLogClickHouse) || (LogDBType == APIDBType.TraffLogClickHouse) || (LogDBType == APIDBType.ExceptLogClickHouse) || (LogDBType == APIDBType.URLDayLogClickHouse)
                || (LogDBType == APIDBType.SpamLogClickHouse) || (LogDBType == APIDBType.EmailLogClickHouse) || (LogDBType == APIDBType.SearchLogClickHouse) || (LogDBType == APIDBType.MessageLogClickHouse)|| (LogDBType == APIDBType.FTPLogClickHouse)
                || (LogDBType == APIDBType.RatingLogClickHouse);
        }


        /// <summary>
        /// Rewrites the query text for the target database. A quoted braced GUID, 38 characters
        /// plus two quotes such as '{...}', becomes StrToGUID('{...}') for every database type
        /// except tiExternal. The alias "GUID" (6 characters with its quotes, any case) is renamed
        /// to "_GUID_GUID".
        /// </summary>
        protected string AnalyzeSQL(string SQLQuery)
        {
            int lenGUID = 38;
            string tmp = "";
            int len = SQLQuery.Length;

            for (int i = 0; i < len; i++)
            {
                // The outer test sends short tails straight to the copy branch. Each inner branch
                // rechecks its own length, because Substring would throw past the end.
                if ((i + lenGUID + 1 < len) | (i + 6 <= len))
                    if ((i + lenGUID + 1 < len) && (SQLQuery.Substring(i, 2) == "'{") && (GetDBType() != APIDBType.tiExternal))
                    {
                        // Trace: for "'{" at i = 10, the closing "}'" must sit at 48 and 49, so
                        // the query needs at least 50 characters. Those 40 characters are wrapped
                        // in StrToGUID( ), and i moves to 49, so the loop resumes at 50. Without a
                        // matching "}'", only the quote is copied and the scan goes on at the next
                        // character.
                        if (SQLQuery.Substring(i + lenGUID, 2) == "}'")
                        {
                            tmp += "StrToGUID(" + SQLQuery.Substring(i, lenGUID + 2) + ")";
                            i = i + lenGUID + 1;
                        }
                        else
                            tmp += SQLQuery[i];
                    }
                    else if ((i + 6 <= len) && (SQLQuery.Substring(i, 6).ToUpper() == "\"GUID\""))
                    {
                        tmp += "\"_GUID_GUID\"";
                        // Skips the remaining five characters of the quoted alias; the loop's
                        // increment moves past the sixth.
                        i = i + 6 - 1;
                    }
                    else
                        tmp += SQLQuery[i];
                else
                    tmp += SQLQuery[i];
            }

            return tmp;
        }


        protected abstract string GetSQL(string sortExpression, int startRowIndex, int maximumRows, TIBasicDataObject sender);


        protected abstract APIDBType GetDBType();

        public virtual StringReader DoQuery(string sortExpression, int startRowIndex, int maximumRows)
        {
            GlobalProfile gProf = new GlobalProfile(TIIdentity.Current.IsTIUser() && !TIPortal.TI.IsAdmin());
            Timeout = gProf.Timeout;
            // The status fields are reset first, so a null return with NoData means either an
            // empty query or empty output.
            rows = 0;
            queryResult = QueryResult.NoData;
            errorStr = "";
            ITrafInspAdmin tiAdmin = TrafInsp.TIIdentity.Current.TIService();

            APIDBType dbType = GetDBType();

            // The converter is created once, on first use. An existing converter flagged IsExternalDB
            // sends the query to tiExternal.
            if (converter == null)
            {
                if (dbType == APIDBType.tiExternal)
                {
                    converter = SqlSyntaxConverter.GetConverterForExternalDB();
                }
                else
                {
                    converter = new SqliteSyntaxConverter();
                }
            }
            else if (converter.IsExternalDB)
            {
                dbType = APIDBType.tiExternal;
            }

            // Passes this as sender. SecondaryDataObject's override passes itself instead, which
            // lets the subclass tell the two kinds of query apart.
            string query = GetSQL(sortExpression, startRowIndex, maximumRows, this);

            // An empty query returns null without contacting the service, and queryResult stays
            // NoData.
            if (String.IsNullOrEmpty(query))
                return null;

            query = AnalyzeSQL(query);
            
            string output = null;

            // The timeout is set on the service before the query, and only when it is positive;
            // otherwise DBSetTimeout is not called.
            if (Timeout > 0) tiAdmin.DBSetTimeout(Timeout);

            int prior;
            if (LowPrior)
                prior = -1;
            else
                prior = 0;

            try
            {
                bool cancel;
                bool timeOut;
                // startRowIndex and maximumRows are passed through for paging, and rows receives
                // the count the service reports.
                output = tiAdmin.DBQuery2(dbType, query, maximumRows, startRowIndex, prior, out cancel, out timeOut, out rows);
                // Cancel is checked before timeout. Either one returns null and raises its event
                // with null EventArgs, so handlers must not read e.
                if (cancel)
                {
                    queryResult = QueryResult.Cancel;
                    if (OnQueryAbort != null)
                        OnQueryAbort(this, null);
                    return null;
                }
                if (timeOut)
                {
                    queryResult = QueryResult.Timeout;
                    if (OnQueryTimeout != null)
                        OnQueryTimeout(this, null);
                    return null;
                }
            }
            catch (Exception x)
            {
                // If a handler is attached, the error goes out through the event and is swallowed.
                // Without one, noRaiseErr decides between returning null and rethrowing the
                // original exception.
                errorStr = x.Message;
                queryResult = QueryResult.Error;
                if (OnQueryError != null)
                {
                    TIDatasetStatusEventArgs e = new TIDatasetStatusEventArgs();
                    e.ErrInfo = errorStr;
                    OnQueryError(this, e);
                    return null;
                }
                else
                    if (noRaiseErr == false)
                        throw;
                    else
                        return null;
            }
            // Empty output is treated as no data: queryResult stays NoData and null is returned.
            // OnData runs after rows and queryResult are set and before the reader is returned.
            if (!String.IsNullOrEmpty(output))
            {
                queryResult = QueryResult.OK;

                OnData();

                return new StringReader(output);
            }
            return null;
        }

        /// <summary>
        /// Hook for subclasses, called only after a successful query with non-empty output.
        /// </summary>
        protected virtual void OnData() { } // virtual event

        /// <summary>
        /// Always returns a DataSet with at least one table. An empty DataTable is added when the
        /// query returned null or the XML held no tables, so callers can always index Tables[0].
        /// </summary>
        public virtual DataSet GetData(string sortExpression, int startRowIndex, int maximumRows)
        {
            DataSet res = new DataSet();

            StringReader strRd = DoQuery(sortExpression, startRowIndex, maximumRows);
            if (strRd != null)
                res.ReadXml(strRd);

            if (res.Tables.Count == 0)
            {
                res.Tables.Add(new DataTable());
            }

            return res;
        }

        /// <summary>
        /// Paging comes from GetLimit and GetOffset, which both default to 0.
        /// </summary>
        public virtual DataSet GetData(string sortExpression)
        {
            return GetData(sortExpression, GetOffset(), GetLimit());
        }

        public virtual DataSet GetData()
        {
            return GetData(null, GetOffset(), GetLimit());
        }


        protected virtual int GetLimit() { return 0; }
        protected virtual int GetOffset() { return 0; }


        /// <summary>
        /// Runs a second query through the parent's GetSQL and GetDBType while keeping its own
        /// status fields, then copies that status back to the parent. It gets its own converter on
        /// its first DoQuery.
        /// </summary>
        protected class SecondaryDataObject : TIBasicDataObject
        {
            protected TIBasicDataObject parent;

            /// <summary>
            /// Copies the parent's priority and error policy at construction, so later changes to
            /// the parent are not seen.
            /// </summary>
            public SecondaryDataObject(TIBasicDataObject parent)
            {
                this.parent = parent;
                LowPrior = parent.LowPrior;
                Timeout = parent.Timeout;
                noRaiseErr = parent.noRaiseErr;
            }

            public override StringReader DoQuery(string sortExpression, int startRowIndex, int maximumRows)
            {
                // Only queryResult and errorStr go back to the parent; rows stays on this object.
                StringReader res = base.DoQuery(sortExpression, startRowIndex, maximumRows);
                parent.queryResult = this.queryResult;
                parent.errorStr = this.errorStr;
                return res;
            }

            protected override APIDBType GetDBType()
            {
                return parent.GetDBType();
            }

            protected override String GetSQL(string sortExpression, int startRowIndex, int maximumRows, TIBasicDataObject sender)
            {
                return parent.GetSQL(sortExpression, startRowIndex, maximumRows, this);
            }


            /// <summary>
            /// Returns 0 unless the query succeeded with exactly one row. Otherwise it reads the
            /// first attribute of the root element's first child as an integer, so a single row
            /// whose first attribute is 42 yields 42. A non-integer value makes int.Parse throw.
            /// </summary>
            public int DoGetCountRecords()
            {
                StringReader sr = DoQuery(null, 0, 0);
                if (this.queryResult != QueryResult.OK || this.rows != 1)
                    return 0;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(sr);
                return int.Parse(doc.DocumentElement.ChildNodes[0].Attributes[0].Value);
            }

        }




        /// <summary>
        /// Uses the converter that DoQuery creates, so it must be called after a converter exists.
        /// The time filter is added only when both bounds are non-empty, and it runs from d1
        /// inclusive to d2 exclusive. A null bound is not equal to "" and reaches DateTime.Parse,
        /// which throws.
        /// </summary>
        public virtual string BuildLogWhere(string d1, string d2)
        {
            string res = converter.WhereServerID();
            if (d1 != "" && d2 != "")
            {
                res += string.Format(" and Time >= '{0}'", converter.DateTimeToSqlString(DateTime.Parse(d1)));
                res += string.Format(" and Time < '{0}'", converter.DateTimeToSqlString(DateTime.Parse(d2)));
            }
            return res;
        }



        /// <summary>
        /// Replaces the grid's empty-data template, so an empty grid shows why no rows came back.
        /// </summary>
        public void SetViewState(GridView gv)
        {
            if (gv != null)
                gv.EmptyDataTemplate = new ViewStateText(this);
        }



        protected class ViewStateText : ITemplate
        {
            protected TIBasicDataObject dataObject;

            public ViewStateText(TIBasicDataObject dataObject) { this.dataObject = dataObject; }

            public void InstantiateIn(Control container)
            {
                Label ctr = new Label();

                // The text is built at data-binding time, so it reflects queryResult from the
                // query that fed the grid.
                ctr.DataBinding += new EventHandler(BindData);

                container.Controls.Add(ctr);
            }

            public void BindData(object sender, EventArgs e)
            {
                Label ctr = (Label)sender;
                
                ctr.Text = "<div align='center'>";
                // Error, Cancel and Timeout are shown in red. Any other status, including OK,
                // shows the unhandled-exception text.
                switch (dataObject.queryResult)
                {
                    // The error text is HTML-encoded into the label.
                    case QueryResult.Error:
                        ctr.ForeColor = System.Drawing.Color.Red;
                        ctr.Text += System.Web.HttpUtility.HtmlEncode(dataObject.errorStr);
                        break;
                    case QueryResult.Cancel:
                        ctr.ForeColor = System.Drawing.Color.Red;
                        ctr.Text += Resources.tiportal.Rep_DBCancelText;
                        break;
                    case QueryResult.Timeout:
                        ctr.ForeColor = System.Drawing.Color.Red;
                        ctr.Text += Resources.tiportal.Rep_DBTimeoutText;
                        break;
                    case QueryResult.NoData:
                        ctr.Text += Resources.tiportal.Rep_EmptyData;
                        break;
                    default:
                        ctr.Text += Resources.tiportal.Rep_DBUnhandledException;
                        break;
                }
                ctr.Text += "</div>";
            }
        }

    }
}
