/*
 * Builds PostgreSQL-flavoured SQL fragments for the portal's data layer by overriding
 * SqlSyntaxConverter hooks: server filters, double-quoted ORDER BY field lists, quoted and cast
 * literals, and date text. The constructor loads ServerID and TIServerDisplayName from the admin
 * service. Every later WHERE fragment embeds that ServerID, so the converter must be constructed
 * under a current identity before any method is used.
 */
using System;

using TInsp.Portal.Common.Traffic;
using TrafInsp;

namespace TInsp.Portal.DAL.Converters
{
    public partial class PostgreSyntaxConverter : SqlSyntaxConverter
    {
        /// <summary>
        /// Marks the converter as external and fills both ServerID and TIServerDisplayName through
        /// out parameters of one GetExtDBInfo call on the current identity's service.
        /// </summary>
        public PostgreSyntaxConverter() : base()
        {
            IsExternalDB = true;
            ITrafInspAdmin tiService = TIIdentity.Current.TIService();
            tiService.GetExtDBInfo(out ServerID, out TIServerDisplayName);
            ExternalDBType = APIDBExtType.DBExtType_PostgreSQL;
        }

        public override string WhereServerID()
        {
            // ServerID is concatenated as-is, producing for example "(ServerID = 5)" when ServerID
            // is 5.
            return "(ServerID = " + ServerID + ")";
        }

        public override string WhereServerID(string tableName)
        {
            // A null or empty table name falls back to the unqualified column; otherwise the
            // result is, for example, "(t.ServerID = 5)".
            if (String.IsNullOrEmpty(tableName))
                return WhereServerID();
            return "(" + tableName + ".ServerID = " + ServerID + ")";
        }

        public override string DefaultOrder()
        {
            return "Time";
        }


        public override string IsNull(string nullValue)
        {
            return "(" + nullValue + " is null)";
        }

        protected string GetFieldName(string fieldName, bool findDesc)
        {
            // Wraps the name in double quotes so PostgreSQL matches it with its exact case, then
            // appends Desc only when the caller found it in the input.
            return '"' + fieldName + '"' + (findDesc ? Desc : String.Empty);
        }

        protected string GetFieldWithoutDesc(string fieldName, out bool find)
        {
            find = false;
            // Cuts at the first occurrence of Desc and trims the text before it, reporting through
            // find that a descending marker was present. Input without Desc is only trimmed.
            if (fieldName.Contains(Desc))
            {
                find = true;
                return fieldName.Substring(0, fieldName.IndexOf(Desc)).Trim();
            }
            return fieldName.Trim();
        }

        public override string GetOrderFields(string fieldNames)
        {
            // Splits the list on commas and rebuilds it with each field quoted and its Desc marker
            // kept. Tracing "A,B": the first pass takes "A" and sets startDelimiter to 2. The
            // second pass appends a comma, shortens the text to "B", takes it whole because
            // IndexOf returns -1, and stops because no comma remains. The result is "\"A\",\"B\"".
            string delimiter = ",";
            string fld = null;
            bool find;
            if (fieldNames.Contains(delimiter))
            {
                string result = null;
                int startDelimiter = 0;
                do
                {
                    if (startDelimiter > 0)
                    {
                        result += delimiter;
                        fieldNames = fieldNames.Substring(startDelimiter);
                    }
                    int curr = fieldNames.IndexOf(delimiter);
                    fld = (curr > 0) ? (fieldNames.Substring(0, curr)) : fieldNames;
                    fld = GetFieldWithoutDesc(fld, out find);
                    result += GetFieldName(fld, find);
                    startDelimiter = curr + 1;
                } while (fieldNames.Contains(delimiter));
                return result;
            }
            else
            {
                fld = GetFieldWithoutDesc(fieldNames, out find);
                return GetFieldName(fld, find);
            }
        }

        public override string StringToSqlDateTime(string value)
        {
            // A null value becomes an empty literal, and single quotes are doubled so the text
            // stays one SQL string before the cast to timestamp.
            return "(cast('" + (value ?? String.Empty).Replace("'", "''") + "' as timestamp))";
        }

        public override string DateTimeToSqlString(DateTime datetime)
        {
            // When the database stores GMT, the local time is converted to UTC before ISO
            // formatting so comparisons match the stored values.
            if (IsGMTTimeInDB)
                return SqlSyntaxConverter.DateTimeToISO(datetime.ToUniversalTime());
            return SqlSyntaxConverter.DateTimeToISO(datetime);
        }

        public override string SelectTOP(int limit)
        {
            // Returns nothing because this dialect takes no TOP prefix after SELECT.
            return String.Empty;
        }

        public override string SQLGuidValueToString(string guidValue)
        {
            // Same quoting as StringToSqlDateTime, but the literal is cast to uuid so it can be
            // compared with uuid columns.
            return "cast('" + (guidValue ?? String.Empty).Replace("'", "''") + "' as uuid)";
        }
    }
}
