/*
 * Base for the per-database SQL text helpers. Subclasses supply the server filter, null test,
 * maximum, quoting brackets and date formats, while this class holds shared defaults and the
 * factories. The public fields ExternalDBType, ServerID, IsExternalDB and IsGMTTimeInDB are set by
 * subclass constructors or callers and read by the dialect methods. GetConverter picks the local
 * SQLite converter or the external one for a report period, and GetConverterForExternalDB picks
 * the external dialect from the TI service.
 */
using System;
using System.Web;

namespace TInsp.Portal.DAL.Converters
{
    public abstract class SqlSyntaxConverter
    {
        /// <summary>
        /// Read once from config with a default of 2; a period longer than this many days goes to
        /// the external database.
        /// </summary>
        public static int DBLocDays = TIPortal.Config.ReadInt("DBLocDays", 2); 

        public const string Desc = " DESC";

		public TrafInsp.APIDBExtType ExternalDBType;
        public int ServerID;
		public bool IsExternalDB;

		/// <summary>
		/// True by default: the subclasses' DateTimeToSqlString writes UTC, and SQLStrToDateTime
		/// turns read values back into local time.
		/// </summary>
		public bool IsGMTTimeInDB = true;
        public string TIServerDisplayName = string.Empty;
        public abstract string WhereServerID();
		public abstract string WhereServerID(string tableName);
        /// <summary>
        /// By default the order text is the field list unchanged.
        /// </summary>
        public virtual string GetOrderFields(string fieldNames)
        {
            return fieldNames;
        }
		public abstract string DefaultOrder();
		
		public abstract string IsNull(string nullValue);
		public abstract string GetMaxFunc(string argument1, string argument2);
        public abstract string GetMaxFunc();
        public abstract string GetOpeningBracket();
		public abstract string GetClosingBracket();

        public virtual string GetDatePartSymb()
        {
            return "'";
        }
        public abstract string StringToSqlDateTime(string value);
        public abstract string DateTimeToSqlString(DateTime datetime);

        #region Localisation methods

        protected string WrapInSingleQuotes(string value)
        {
            return "'" + value + "'";
        }

        public virtual string GetObjectOwnerName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Empty by default, so callers can always insert it.
        /// </summary>
        public virtual string SelectTOP(int limit)
        {
            return string.Empty;
        }
        
        #endregion

        #region External DB Behavior

        /// <summary>
        /// MSSQL, MySQL and PostgreSQL get their own dialects; any other value, Noext among them,
        /// gets SQLite.
        /// </summary>
        public static SqlSyntaxConverter GetConverterForExternalDB()
        {
            TrafInsp.ITrafInspAdmin tiService = TrafInsp.TIIdentity.Current.TIService();
            TrafInsp.APIDBExtType extDBType = tiService.GetExtDBType();
            if (extDBType == TrafInsp.APIDBExtType.DBExtType_MSSQL)
            {
                return new MSSQLSyntaxConverter();
            }
            else if (extDBType == TrafInsp.APIDBExtType.DBExtType_MySQL)
            {
                return new MySqlSyntaxConverter();
            }
            else if (extDBType == TrafInsp.APIDBExtType.DBExtType_PostgreSQL)
            {
                return new PostgreSyntaxConverter();
            }
            else
            {
                return new SqliteSyntaxConverter();
            }
        }

        public static TrafInsp.APIDBExtType GetExternalDBType()
        {
            TrafInsp.ITrafInspAdmin tiService = TrafInsp.TIIdentity.Current.TIService();
            return tiService.GetExtDBType();
        }

        public static SqlSyntaxConverter GetConverter(DateTime dateStartPeriod, DateTime dateEndPeriod)
        {
            TrafInsp.ITrafInspAdmin tiService = TrafInsp.TIIdentity.Current.TIService();

            bool extDB;
            object startDB, endDB;
            tiService.GetDBInfo(out extDB, out startDB, out endDB);
            // If there is no external database, or its data has no start or end, the local
            // converter is kept.
            if (!extDB || endDB == null || startDB == null)
            {
                return new SqliteSyntaxConverter();
            }

            // The request parameter DBMode, "loc" or "ext" in any case, overrides the period
            // rules, and other values are ignored. HttpContext.Current must exist here.
            string dbMode = HttpContext.Current.Request.Params["DBMode"];
            if (!String.IsNullOrEmpty(dbMode))
            {
                dbMode = dbMode.ToLower();
                if (dbMode == "loc")
                {
                    return new SqliteSyntaxConverter();
                }
                else if (dbMode == "ext")
                {
                    return SqlSyntaxConverter.GetConverterForExternalDB();
                }
            }
            DateTime dbDateTimeEnd = (DateTime)endDB;
            DateTime dbDateTimeStart = (DateTime)startDB;
            // The external database is used when the period starts before its data begins or ends
            // no later than its data ends.
            if (dateStartPeriod < dbDateTimeStart || dateEndPeriod <= dbDateTimeEnd)
            {
                return SqlSyntaxConverter.GetConverterForExternalDB();
            }
            // Long periods go external too. With DBLocDays 2, a period from 10:00 on day 1 to
            // 08:00 on day 4 has start plus 2 days at 10:00 on day 3, which is earlier than the
            // end.
            if (dateStartPeriod.AddDays(DBLocDays) < dateEndPeriod)
            {
                return SqlSyntaxConverter.GetConverterForExternalDB();
            }
            // Only a period that starts at or after the external start, ends after the external
            // end and lasts at most DBLocDays reaches here.
            return new SqliteSyntaxConverter();
        }

        public static SqlSyntaxConverter GetConverter(string dateStartPeriod, string dateEndPeriod)
        {
            // Trim throws on null arguments. An empty start gives SQLite, and an empty end means
            // now.
            string startPeriod = dateStartPeriod.Trim();
            string endPeriod = dateEndPeriod.Trim();

            if(string.IsNullOrEmpty(startPeriod))
            {
                return new SqliteSyntaxConverter();
            }
            // Dates are parsed with the current culture, and text that does not parse throws
            // FormatException.
            DateTime dtStart = DateTime.Parse(startPeriod);
            DateTime dtEnd = (string.IsNullOrEmpty(endPeriod)) ? DateTime.Now : DateTime.Parse(endPeriod);
            return SqlSyntaxConverter.GetConverter(dtStart, dtEnd);
        }
        
        /// <summary>
        /// A time as ISO text (yyyy-MM-dd HH:mm:ss), which every database reads alike.
        /// </summary>
        public static string DateTimeToISO(DateTime datetime)
        {
            return datetime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        public DateTime SQLStrToDateTime(string value)
        {
            // When IsGMTTimeInDB is set, ToLocalTime takes text without a zone as UTC.
            DateTime dtTemp = DateTime.Parse(value);
            if (IsGMTTimeInDB)
            {
                return dtTemp.ToLocalTime();
            }
            return dtTemp;
        }

        #endregion        

        #region String-concatenation methods

        /// <summary>
        /// Gets rightSide after leftSide separated by adjoint point, e.g. table.field
        /// </summary>
        /// <param name="leftSide">left part</param>
        /// <param name="rightSide">right part</param>
        /// <returns>preprocessed concatenation</returns>
        public string ConcatThroughDot(string leftSide, string rightSide)
        {
            return leftSide + "." + rightSide;
        }

        /// <summary>
        /// Gets concatenation of table and field in proper way
        /// </summary>
        /// <param name="table">name of table</param>
        /// <param name="field">name of field</param>
        public string ConcatTableWithFieldThroughDot(string table, string field)
        {
            return table + "." + field;
        }

        public string GetFieldAliasInQuotes(string field)
        {
            return " as \"" + field + "\"";
        }

        /// <summary>
        /// A field in this dialect's brackets, e.g. "RxBytes" on PostgreSQL.
        /// </summary>
        public string GetFieldNameWithQuote(string field)
        {
            // For example, RxBytes becomes [RxBytes] on SQL Server and `RxBytes` on MySQL, and
            // stays bare on SQLite, whose brackets are empty.
            return GetOpeningBracket() + field + GetClosingBracket();
        }

        public string GetFieldNameWithTableName(string field, string table)
        {
            return table + "." + GetFieldNameWithQuote(field);
        }

        /// <summary>
        /// The field named by a double-quoted alias, as a case expression compares it (the gateway
        /// renames the alias "GUID").
        /// </summary>
        public virtual string FieldForCase(string field)
        {
            return "\"" + field + "\"";
        }

        /// <summary>
        /// The prefix of the gateway's SQL functions, e.g. "dbo." where they have an owner.
        /// </summary>
        public string GetFunObject()
        {
            // SQL Server and PostgreSQL give "dbo."; MySQL and SQLite keep the empty base owner
            // and so give no prefix.
            string owner = GetObjectOwnerName();
            return string.IsNullOrEmpty(owner) ? string.Empty : owner + ".";
        }

        public virtual string GetCastInteger()
        {
            return "integer";
        }

        public virtual string GetCastBigint()
        {
            return "bigint";
        }

        public virtual string GetCastFloat()
        {
            return "float";
        }

        #endregion

        #region SQLGuids

        /// <summary>
        /// All the overloads end in the four-argument form, with a null table and the alias on
        /// unless told otherwise.
        /// </summary>
        public string SQLGuidToString(string fieldName)
        {
            return SQLGuidToString(null, fieldName, true);
        }

		public string SQLGuidToString(string fieldName, bool IsUseAlias)
		{
			return SQLGuidToString(null, fieldName, IsUseAlias);
		}

        public string SQLGuidToString(string table, string fieldName)
		{
			return SQLGuidToString(table, fieldName, true);
		}

		public virtual string SQLGuidToString(string table, string fieldName, bool IsUseAlias)
		{
            // ("CNT", "GUID") gives CNT.GUID as "GUID"; without the alias, the null adds nothing.
            // PostgreSQL overrides this with a braced form.
            return ((string.IsNullOrEmpty(table)) ? fieldName : (table + "." + fieldName)) + ((IsUseAlias) ? " as \"" + fieldName + "\"" : null);
		}

        public virtual string SQLGuidValueToString(string guidValue)
        {
            // Puts the value between single quotes as it stands, so {A} becomes '{A}'.
            return "'" + guidValue + "'";
        }

        #endregion
    }
}
