/*
 * MySQL dialect: backtick quoting, greatest for the maximum, limit for row caps, and the cast
 * names MySQL accepts. As in the SQL Server converter, the constructor marks the database external
 * and reads ServerID and the display name from the TI service.
 */
using System;

namespace TInsp.Portal.DAL.Converters
{
    public class MySqlSyntaxConverter : SqlSyntaxConverter
    {
        /// <summary>
        /// The external database: this server's rows carry the ServerID that the gateway gives.
        /// </summary>
        public MySqlSyntaxConverter()
        {
            IsExternalDB = true;
            TrafInsp.TIIdentity.Current.TIService().GetExtDBInfo(out ServerID, out TIServerDisplayName);
            ExternalDBType = TrafInsp.APIDBExtType.DBExtType_MySQL;
        }

        public override string WhereServerID()
        {
            if (IsExternalDB)
            {
                // Built from TIIdentity.Current.ServerID; for example, identity 3 gives
                // (`ServerID`=3).
                return "(`ServerID`=" + TrafInsp.TIIdentity.Current.ServerID + ")";
            }
            return "(0=0)";
        }

        public override string WhereServerID(string tableName)
        {
            return "(" + tableName + ".`ServerID`=" + TrafInsp.TIIdentity.Current.ServerID + ")";
        }

        public override string SelectTOP(int limit)
        {
            // The base returns an empty string, so only here does the call produce a clause, e.g.
            // "limit 50".
            return "limit " + limit.ToString();
        }

        public override string DefaultOrder()
        {
            return "`Time`";
        }

        public override string IsNull(string nullValue)
        {
            // For example: "(greatest(x, '') = '')".
            return "(" + GetMaxFunc() + "(" + nullValue + ", '') = '')";
        }

        public override string GetMaxFunc()
        {
            return "greatest";
        }

        public override string GetOpeningBracket()
        {
            return "`";
        }

        public override string GetClosingBracket()
        {
            return "`";
        }

        public override string StringToSqlDateTime(string value)
        {
            return WrapInSingleQuotes(value);
        }

        public override string DateTimeToSqlString(DateTime datetime)
        {
            if (IsGMTTimeInDB)
            {
                // Converts to UTC first when IsGMTTimeInDB is set, as the other dialects do.
                return datetime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
            return datetime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// MySQL's CAST takes SIGNED rather than INTEGER or BIGINT, so both integer casts map to
        /// signed, and float maps to double.
        /// </summary>
        public override string GetCastInteger()
        {
            return "signed";
        }

        public override string GetCastBigint()
        {
            return "signed";
        }

        public override string GetCastFloat()
        {
            return "double";
        }

        public override string GetMaxFunc(string argument1, string argument2)
        {
            return GetMaxFunc() + "(" + argument1 + ", " + argument2 + ")";
        }
    }
}
