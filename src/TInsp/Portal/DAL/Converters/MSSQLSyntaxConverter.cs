/*
 * SQL Server dialect: square-bracket quoting, the dbo owner for functions, convert(datetime, ...)
 * for date text, and a ServerID filter. The constructor marks the database as external and asks
 * the TI service for this server's ServerID and display name, which the filters read later.
 */
using System;

namespace TInsp.Portal.DAL.Converters
{
    public class MSSQLSyntaxConverter : SqlSyntaxConverter
    {
        /// <summary>
        /// The external database: this server's rows carry the ServerID that the gateway gives.
        /// </summary>
        public MSSQLSyntaxConverter()
        {
            IsExternalDB = true;
            // GetExtDBInfo fills the inherited ServerID and TIServerDisplayName fields through out
            // parameters.
            TrafInsp.TIIdentity.Current.TIService().GetExtDBInfo(out ServerID, out TIServerDisplayName);
            ExternalDBType = TrafInsp.APIDBExtType.DBExtType_MSSQL;
        }
    
        public override string WhereServerID ()
        {
            if (IsExternalDB)
            {
				// A positive ServerID from the service wins, while 0 or less falls back to
				// TIIdentity.Current.ServerID; for example, ServerID 0 with identity 3 gives
				// ([ServerID]=3).
				return string.Format("([ServerID]={0})", 
					this.ServerID > 0 ? this.ServerID : TrafInsp.TIIdentity.Current.ServerID);
            }
            // Always true, so callers can append it after where or and in every case.
            return "(0=0)"; 
        }

		public override string WhereServerID(string tableName)
		{
			return string.Format("({0}.[ServerID]={1})", tableName,
				this.ServerID > 0 ? this.ServerID : TrafInsp.TIIdentity.Current.ServerID);
		}

        public override string DefaultOrder()
        {
            return "[Time]";
        }

        public override string IsNull(string nullValue)
        {
            // External example: "dbo.Max(x, '') = ''"; otherwise "max(x, '') = ''".
            return this.GetMaxFunc() + "(" + nullValue + ", '') = ''";
        }

        public override string GetMaxFunc()
        {
            if (IsExternalDB)
            {
                return "dbo.Max";
            }
            return "max";
        }

        public override string GetObjectOwnerName()
        {
            return "dbo";
        }

		public override string GetOpeningBracket()
		{
			return "[";
		}

		public override string GetClosingBracket()
		{
			return "]";
		}

        public override string StringToSqlDateTime(string value)
        {
            return "convert(datetime, " + WrapInSingleQuotes(value) + ")";
        }

        public override string DateTimeToSqlString(DateTime datetime)
        {
            string format = "yyyy-MM-dd HH:mm:ss";
            // With IsGMTTimeInDB, which is true by default, the value becomes UTC before
            // formatting.
            if (IsGMTTimeInDB)
            {
                return datetime.ToUniversalTime().ToString(format, System.Globalization.CultureInfo.InvariantCulture);
            }
            return datetime.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override string GetMaxFunc(string argument1, string argument2)
        {
            if (IsExternalDB)
            {
                return GetMaxFunc() + "(" + argument1 + ", " + argument2 + ")";
            }
            else
            {
                // Without the external function, a literal null argument in any case yields the
                // other argument. Two real expressions give a case; for example, a and b become
                // "case when a>=b then a else b end".
                if (argument1.ToLower() == "null")
                {
                    return argument2;
                }
                else if (argument2.ToLower() == "null")
                {
                    return argument1;
                }
                else
                {
                    return "case when " + argument1 + ">=" + argument2 + " then " + argument1 + " else " + argument2 + " end";
                }
            }
        }
    }
}
