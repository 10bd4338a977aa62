/*
 * Local database dialect: no server filter, empty quoting brackets, a coalesce null test and
 * SQLite's two-argument Max.
 */
using System;

namespace TInsp.Portal.DAL.Converters
{
    public class SqliteSyntaxConverter : SqlSyntaxConverter
    {        
        public override string WhereServerID()
        {
            return "(0=0)";
        }

		public override string WhereServerID(string tableName)
		{
			// The table name is not used, so the filter stays (0=0).
			return this.WhereServerID();
		}

        public override string DefaultOrder()
        {
            return "[Time]";
        }

        public override string IsNull(string nullValue)
        {
            // For example: "(coalesce(x, '') = '')".
            return "(coalesce(" + nullValue + ", '') = '')";
        }

		public override string GetOpeningBracket()
		{
			return string.Empty;
		}

		public override string GetClosingBracket()
		{
			return string.Empty;
		}

        public override string StringToSqlDateTime(string value)
        {
            return WrapInSingleQuotes(value);
        }

        public override string DateTimeToSqlString(DateTime datetime)
        {
            string format = "yyyy-MM-dd HH:mm:ss";
            // Each call also sets ExternalDBType to DBExtType_Noext.
            ExternalDBType = TrafInsp.APIDBExtType.DBExtType_Noext;

			if (IsGMTTimeInDB)
			{
				return datetime.ToUniversalTime().ToString(format, System.Globalization.CultureInfo.InvariantCulture);
			}
            return datetime.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override string GetMaxFunc(string argument1, string argument2)
        {
            // SQLite's Max with two arguments returns the larger one, so the no-argument form
            // below is not needed for it.
            return "Max(" + argument1 + ", " + argument2 + ")";
        }

        public override string GetMaxFunc()
        {
            return string.Empty;
        }
    }
}
