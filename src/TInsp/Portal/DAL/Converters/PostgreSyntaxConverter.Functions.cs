/*
 * PostgreSQL parts of PostgreSyntaxConverter: greatest for the maximum, double-quote brackets, the
 * dbo function owner, and GUID fields shown in braces.
 */
using System;
using TrafInsp;

namespace TInsp.Portal.DAL.Converters
{
    public partial class PostgreSyntaxConverter : SqlSyntaxConverter
    {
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

        public override string GetMaxFunc(string argument1, string argument2)
        {
            return GetMaxFunc() + "(" + argument1 + ", " + argument2 + ")";
        }

        #region SQLGuids

        public override string SQLGuidToString(string table, string fieldName, bool IsUseAlias)
        {
            string field = (string.IsNullOrEmpty(table) ? string.Empty : (table + ".")) + fieldName;
            // Field CNT.GUID becomes case ... else '{'||CNT.GUID||'}' end, where one fixed GUID
            // text gives null. The alias is added only with IsUseAlias.
            return  "case " + field + " when '{00000000-0000-0000-0000-000000000000}' then null else '{'||" + field + "||'}' end" + 
                ((IsUseAlias) ? " as \"" + fieldName + "\"" : null);
        }

        #endregion
    }
}
