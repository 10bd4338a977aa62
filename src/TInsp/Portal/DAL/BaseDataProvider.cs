/*
 * Runs a SQL query through the TrafInsp service and hands back the XML result as a StringReader or
 * a DataSet. Subclasses supply the text through GetSQL. DoQuery settles the database type and
 * syntax converter, rewrites GUID literals with AnalyzeSQL, runs the query with the profile's
 * timeout and a priority, and records the outcome in queryResult, recordsCount and messages,
 * raising the abort, timeout or error events. GetData parses the reader into a DataSet and
 * GetOutputParams bundles the messages with it. SecondaryDataObject runs a second query, such as a
 * count, through the parent's GetSQL with itself as sender and copies its outcome back to the
 * parent.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using TInsp;
using TInsp.Portal.Common;
using TInsp.Portal.Common.Parameters;
using TInsp.Portal.DAL.Converters;
using TIDataObjects;
using TIPortal;
namespace TInsp.Portal.DAL
{
    public abstract class BaseDataProvider
    {
        /// <summary>
        /// The delegate of OnQueryError; its arguments carry the exception message in ErrInfo.
        /// </summary>
        public delegate void TIDatasetStatusEventHandler(object sender, TIDatasetStatusEventArgs e);

        /// <summary>
        /// All three events are raised only from DoQuery; an OnQueryError subscriber stops the
        /// exception from being rethrown.
        /// </summary>
        public event TIDatasetStatusEventHandler OnQueryError;
        public event EventHandler OnQueryAbort;
        public event EventHandler OnQueryTimeout;

        /// <summary>
        /// DoQuery adds to this list and never clears it, so messages pile up over repeated calls
        /// on one instance.
        /// </summary>
        protected List<Message> messages = new List<Message>();
        protected DateTime startDate;
        protected DateTime endDate;
        protected TrafInsp.APIDBType dbType;
        /// <summary>
        /// When true and no OnQueryError handler is attached, a failed query rethrows; otherwise
        /// the error only becomes a message.
        /// </summary>
        protected bool IsError;
        protected int timeout;
        /// <summary>
        /// true sends priority -1 to DBQuery2, false sends 0.
        /// </summary>
        protected bool lowPrior = true;
        /// <summary>
        /// Filled by DBQuery2's out parameter; 0 and -1 are both read as "no data".
        /// </summary>
        protected int recordsCount;
        protected string strSQLSecondary = "count(*) as Count";
        /// <summary>
        /// The same select expression as strSQLSecondary, for subclasses building count queries.
        /// </summary>
        public const string strSQLCount = "count(*) as Count";
        /// <summary>
        /// Set by the three-argument constructor from the date range; otherwise DoQuery chooses one
        /// on its first run.
        /// </summary>
        protected SqlSyntaxConverter converter;

        /// <summary>
        /// NoData is also the "no problem so far" state: DoQuery checks for it after running, and
        /// only then turns a non-empty result into OK.
        /// </summary>
        protected enum QueryResult
        {
            NoData,
            OK,
            Error,
            Cancel,
            Timeout
        }

        protected QueryResult queryResult;

        /// <summary>
        /// sender is this provider or a SecondaryDataObject, so one subclass can build a different
        /// statement for each; a null or empty result makes DoQuery return null without querying.
        /// </summary>
        protected abstract string GetSQL(string sortExpression, int startRowIndex, int maximumRows, BaseDataProvider sender);

        #region Class SecondaryDataObject
        /// <summary>
        /// Reuses the whole DoQuery pipeline for a second statement while taking its SQL and
        /// database type from the parent.
        /// </summary>
        protected class SecondaryDataObject : BaseDataProvider
        {
            protected BaseDataProvider parent;
            public SecondaryDataObject(BaseDataProvider parent)
            {
                this.parent = parent;
                // The settings are copied once here, so later changes on the parent are not seen,
                // and the timeout is replaced from the profile in DoQuery anyway.
                this.lowPrior = parent.lowPrior;
                this.timeout = parent.timeout;
                this.IsError = parent.IsError;
            }

            public override StringReader DoQuery(string sortExpression, int startRowIndex, int maximumRows)
            {
                StringReader res = base.DoQuery(sortExpression, startRowIndex, maximumRows);
                // Copies the result and messages up so the parent reports the second query's
                // problems; the parent's recordsCount stays unchanged.
                parent.queryResult = this.queryResult;
                foreach (Message msg in this.messages)
                {
                    parent.messages.Add(msg);
                }
                return res;
            }

            public override TrafInsp.APIDBType GetDBType()
            {
                return parent.GetDBType();
            }

            protected override string GetSQL(string sortExpression, int startRowIndex, int maximumRows, BaseDataProvider sender)
            {
                // Passing this as sender lets the parent's GetSQL tell that the secondary
                // statement is wanted.
                return parent.GetSQL(sortExpression, startRowIndex, maximumRows, this);
            }

            /// <summary>
            /// Runs the secondary query without paging and reads the first attribute of the root's
            /// first child, for example a result of &lt;r&gt;&lt;row Count="42"/&gt;&lt;/r&gt;
            /// gives 42.
            /// </summary>
            public int DoGetCountRecords()
            {
                StringReader sr = this.DoQuery(null, 0, 0);
                // Any outcome other than OK, or a row count other than exactly 1, gives 0 without
                // parsing.
                if (this.queryResult != QueryResult.OK || this.recordsCount != 1)
                {
                    return 0;
                }

                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(sr);
                // A value that is not an integer makes Int32.Parse throw a FormatException here.
                return Int32.Parse(document.DocumentElement.ChildNodes[0].Attributes[0].Value);
            }
        }

        #endregion

        /// <summary>
        /// Leaves converter null and the dates at default, so DoQuery picks a converter from
        /// GetDBType.
        /// </summary>
        public BaseDataProvider()
        {
        }

        public BaseDataProvider(DateTime startDate, DateTime endDate, TrafInsp.APIDBType LogDBType)
        {
            this.startDate = startDate;
            this.endDate = endDate;
            // When the converter for this date range reports an external database, tiExternal
            // overrides the passed LogDBType.
            this.converter = SqlSyntaxConverter.GetConverter(startDate, endDate);
            this.dbType = converter.IsExternalDB ? TrafInsp.APIDBType.tiExternal : LogDBType;
        }

        public virtual TrafInsp.APIDBType GetDBType()
        {
            return this.dbType;
        }

        /// <summary>
        /// Copies the SQL character by character. Unless the database is external, a quoted braced
        /// GUID such as '{ 36 GUID characters }' is wrapped as StrToGUID('{...}'); in any case a
        /// quoted GUID identifier, in any letter case, becomes "_GUID_GUID".
        /// </summary>
        protected string AnalyzeSQL(string SQLQuery)
        {
            int lenGUID = 38;
            string ret = "";
            for (int i = 0, len = SQLQuery.Length; i < len; i++)
            {
                // The rewrites only look for matches where at least 40 characters remain from i,
                // the length of a quoted braced GUID.
                if (i + lenGUID + 1 < len)
                {
                    if (SQLQuery.Substring(i, 2) == "'{" & GetDBType() != TrafInsp.APIDBType.tiExternal)
                    {
                        if (SQLQuery.Substring(i + lenGUID, 2) == "}'")
                        {
                            // The literal spans 40 characters, from the opening quote at i to the
                            // closing one at i + 39; moving i to i + 39 and letting the loop add
                            // one resumes just after it.
                            ret = ret + "StrToGUID(" + SQLQuery.Substring(i, lenGUID + 2) + ")";
                            // skip already analyzed SQL text 
                            i = i + lenGUID + 1;
                        }
                        else
                            // it is regular substring
                            ret = ret + SQLQuery[i];
                    }
                    else
                        if (SQLQuery.Substring(i, 6).ToUpper() == "\"GUID\"")
                    {
                        // Непосредственное обращение к полю GUID
                        ret += "\"_GUID_GUID\"";
                        // skip already analyzed SQL text 
                        i = i + 6 - 1;
                    }
                    else
                        // it is regular substring
                        ret = ret + SQLQuery[i];
                }
                else
                    // it is regular substring
                    ret = ret + SQLQuery[i];
            }
            // Text with no match comes back unchanged.
            return ret;
        }

        /// <summary>
        /// Runs the subclass's statement and returns a reader only on success with a non-empty
        /// result; cancel, timeout, error and empty data all return null, with the reason in
        /// queryResult and messages.
        /// </summary>
        public virtual StringReader DoQuery(string sortExpression, int startRowIndex, int maximumRows)
        {
            TrafInsp.ITrafInspAdmin ti = TrafInsp.TIIdentity.Current.TIService();
            // The flag passed to GlobalProfile depends on the current identity; its Timeout drives
            // the query.
            var profile = new GlobalProfile(
                TrafInsp.TIIdentity.Current.IsTIUser() && (!TI.IsAdmin()));

            this.timeout = profile.Timeout;
            // These are reset per call so an earlier run's outcome cannot leak into this one.
            this.recordsCount = 0;
            this.queryResult = QueryResult.NoData;

            // Reading through GetDBType lets SecondaryDataObject use its parent's type.
            this.dbType = GetDBType();
            // Without a converter one is chosen from the database type; a converter that reports
            // an external database forces tiExternal instead.
            if (converter == null)
            {
                if (this.dbType == TrafInsp.APIDBType.tiExternal)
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
                this.dbType = TrafInsp.APIDBType.tiExternal;
            }

            // GetSQL runs after the converter is settled, so subclasses can use it while building
            // the text.
            string strSQL = GetSQL(sortExpression, startRowIndex, maximumRows, this);

            if (string.IsNullOrEmpty(strSQL))
            {
                return null;
            }

            // AnalyzeSQL checks GetDBType, so it must run after dbType is final.
            strSQL = AnalyzeSQL(strSQL);
            string strResult = null;

            // A timeout of 0 or below leaves the service's current timeout in place.
            if (this.timeout > 0)
            {
                ti.DBSetTimeout(this.timeout);
            }

            // lowPrior true gives -1, false gives 0.
            int priorityValue = !this.lowPrior ? 0 : -1;

            try
            {
                // maximumRows and startRowIndex are passed straight through as the paging
                // arguments, and recordsCount is written by the call.
                bool cancelled, timedout;
                // Execute query
                strResult = ti.DBQuery2(this.dbType, strSQL, maximumRows, startRowIndex, priorityValue, out cancelled, out timedout, out this.recordsCount);

                // Cancel is checked first, so a result flagged as both cancelled and timed out
                // counts as Cancel.
                if (cancelled)
                {
                    this.queryResult = QueryResult.Cancel;
                    this.messages.Add(new Message(MessageType.Information,
                        Resources.tiportal.Rep_DBCancelText));
                    if (this.OnQueryAbort != null)
                    {
                        this.OnQueryAbort(this, null);
                    }
                }
                else if (timedout)
                {
                    this.queryResult = QueryResult.Timeout;
                    this.messages.Add(new Message(MessageType.Information,
                        Resources.tiportal.Rep_DBTimeoutText));
                    if (this.OnQueryTimeout != null)
                    {
                        this.OnQueryTimeout(this, null);
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is recorded first, so the state and message are set whether or not
                // an exception leaves the method.
                var mess = new Message(MessageType.Error, e.Message);
                this.queryResult = QueryResult.Error;
                this.messages.Add(mess);

                if (this.OnQueryError != null)
                {
                    TIDatasetStatusEventArgs statArgs = new TIDatasetStatusEventArgs();
                    statArgs.ErrInfo = mess.Text;

                    this.OnQueryError(this, statArgs);
                }
                else if (this.IsError)
                {
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
            
            // Cancel, Timeout and Error all end here with null; callers have to look at messages
            // or the events to learn why.
            if (this.queryResult != QueryResult.NoData)
            {
                return null;
            }

            // Only a non-empty result string counts as OK, and OnData runs before the reader is
            // handed back.
            if (!string.IsNullOrEmpty(strResult))
            {
                this.queryResult = QueryResult.OK;
                OnData();
                return new StringReader(strResult);
            }

            // An empty result leaves queryResult at NoData and adds the empty-data message.
            this.messages.Add(new Message(MessageType.Information,
                Resources.tiportal.Rep_EmptyData));

            return null;
        }

        /// <summary>
        /// Called only after a successful query and before the reader is returned; the base does
        /// nothing.
        /// </summary>
        protected virtual void OnData()
        {
        }

        /// <summary>
        /// Parses the reader with DataSet.ReadXml, which infers the table layout from the XML.
        /// </summary>
        public virtual DataSet GetData(string sortExpression, int startRowIndex, int maximumRows)
        {
            DataSet ds = new DataSet();
            StringReader sr = DoQuery(sortExpression, startRowIndex, maximumRows);

            if (sr != null)
            {
                ds.ReadXml(sr);
            }

            // Callers that read Tables[0] get an empty table instead of an IndexOutOfRange error
            // when nothing came back.
            if (ds.Tables.Count == 0)
            {
                ds.Tables.Add(new DataTable());
            }

            return ds;
        }

        /// <summary>
        /// Paging comes from GetOffset and GetLimit, which give 0 unless a subclass overrides them.
        /// </summary>
        public virtual DataSet GetData(string sortExpression)
        {
            return GetData(sortExpression, GetOffset(), GetLimit());
        }

        public virtual DataSet GetData()
        {
            return GetData(null, GetOffset(), GetLimit());
        }

        protected virtual int GetLimit()
        {
            return 0;
        }

        protected virtual int GetOffset()
        {
            return 0;
        }
        /// <summary>
        /// Извлечение данных
        /// </summary>
        /// <returns></returns>
        public OutputParams GetOutputParams(DataSet ds)
        {
            // Messages is the provider's own list, not a copy, so later queries on this provider
            // change what the result shows.
            OutputParams result = new OutputParams();
            result.Messages = this.messages;
            // The dataset and count are only attached when the count is neither 0 nor -1.
            result.IsDataAvailable = (this.recordsCount != 0) && (this.recordsCount != -1);
            if (result.IsDataAvailable)
            {
                result.Dataset = ds;
                result.ItemsCount = this.recordsCount;
            }
            return result;
        }
    }
}
