using System;
using TrafInsp;

namespace TInsp.Portal.DAL.Converters
{
    public class PostgreSyntaxConverter : SqlSyntaxConverter
    {
        public override string WhereServerID()
        {
            if (IsExternalDB)
            {
				return string.Format("(\"ServerID\"={0})",
					this.ServerID > 0 ? this.ServerID : TrafInsp.TIIdentity.Current.ServerID);
            }
            return "(0=0)";
        }

		public override string WhereServerID(string tableName)
		{
			return string.Format("({0}.\"ServerID\"={1})", tableName, 
				this.ServerID > 0 ? this.ServerID : TrafInsp.TIIdentity.Current.ServerID);
		}
 
        public override string DefaultOrder()
        {
            return "\"Time\"";
        }

        public override string IsNull(string nullValue)
        {
            return string.Format("(COALESCE({0}.\"ServerID\", {1})=(coalesce({0}.\"ServerID\", {1})))", nullValue, this.ServerID > 0 ? this.ServerID : TrafInsp.TIIdentity.Current.ServerID);
        }

        public override string GetMaxFunc()
        {

            return "greatest";
        }

        public override string GetObjectOwnerName()
        {
            return "dbo";
        }

		public override string GetOpeningBracket()
		{
			return "\"";
		}

		public override string GetClosingBracket()
		{
			return "\"";
		}

        public override string StringToSqlDateTime(string value)
        {
            return WrapInSingleQuotes(value);
        }

        public override string DateTimeToSqlString(DateTime datetime)
        {
            string format = "MM/dd/yyyy HH:mm:ss";
            if (IsGMTTimeInDB)
            {
                return datetime.ToUniversalTime().ToString(format, System.Globalization.CultureInfo.InvariantCulture);
            }
            return datetime.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override string GetMaxFunc(string argument1, string argument2)
        {
            return GetMaxFunc() + "(" + argument1 + ", " + argument2 + ")";
        }

        #region SQLGuids

        public override string SQLGuidToString(string table, string fieldName, bool IsUseAlias)
        {
            return  (string.IsNullOrEmpty(table) ? string.Empty : (table + ".")) + "case " + fieldName + " when '{00000000-0000-0000-0000-000000000000}' then null else '{'||" + fieldName + " end" + 
                ((IsUseAlias) ? " as \"" + fieldName + "\"" : null);
        }

        public override string SQLGuidValueToString(string guidValue)
        {
            return "'{" + guidValue + "}'";
        }

        #endregion
    }
}
