// Stand-in for the gateway service (TrafInsp). It keeps the gateway's database in one SQLite file:
// the environment variable TRAFINSP_DB names it, else the appSettings key "TrafInsp.Database"
// ("~/..." is mapped to the web application's folder). A missing file is created from schema.sql
// and seed.sql, which are built into this assembly.
// DBQuery2 runs the SQL on that database and answers <Root><Row Col="value" .../></Root>; null
// columns are left out.
// SQL functions of the gateway's database, registered here:
//   StrToGUID(s) = upper(s), GUIDs are kept as upper-case text in braces.
//   GetBillTime(dayWork, timeWork, timeDaily, reserved) = max(0, timeWork - dayWork * timeDaily) / 3600:
//     the hours worked beyond the daily allowance (times in seconds, dayWork in days).
//   GetBillTraffic(rx, tx, cache, rxMail, txMail, cacheCorr, mailCorr, txCorr, billType, trafExclude)
//     = max(0, rx + tx * txCorr / 100 - cache * cacheCorr / 100 - (rxMail + txMail) * mailCorr / 100
//     - trafExclude) / 1048576: the billed megabytes (corrections in percent; billType not used).
// The client addresses at which the gateway has authorized a user are kept in the table
// Authorizations; the settings (ServerName, ServerID) in the table Settings.
// The external database: the settings ExtDBType ("MySQL" or "PostgreSQL", none when absent) and
// ExtDBConnection (its connection string: MariaDB through MySqlConnector, PostgreSQL through
// Npgsql); GetDBInfo answers the local database's range from LocalDBStart and LocalDBEnd.
// DBQuery2 with tiExternal runs the SQL there.
using System;
using System.Configuration;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Hosting;
using System.Xml;
using Mono.Data.Sqlite;

namespace TrafInsp
{
    public class TrafInspAdmin : ITrafInspAdmin
    {
        private static readonly object createLock = new object();
        private static bool functionsRegistered;
        private readonly string dbPath;
        private int timeout = 30;

        public TrafInspAdmin()
        {
            string path = Environment.GetEnvironmentVariable("TRAFINSP_DB");
            if (String.IsNullOrEmpty(path))
                path = ConfigurationManager.AppSettings["TrafInsp.Database"];
            if (path.StartsWith("~"))
                path = HostingEnvironment.MapPath(path);
            dbPath = path;
        }

        private SqliteConnection Open()
        {
            lock (createLock)
            {
                if (!functionsRegistered)
                {
                    SqliteFunction.RegisterFunction(typeof(StrToGUIDFunction));
                    SqliteFunction.RegisterFunction(typeof(GetBillTimeFunction));
                    SqliteFunction.RegisterFunction(typeof(GetBillTrafficFunction));
                    functionsRegistered = true;
                }
                bool create = !File.Exists(dbPath);
                SqliteConnection conn = new SqliteConnection("Data Source=" + dbPath + ";Version=3");
                conn.Open();
                if (create)
                {
                    Execute(conn, ReadScript("schema.sql"));
                    Execute(conn, ReadScript("seed.sql"));
                }
                return conn;
            }
        }

        private static string ReadScript(string name)
        {
            using (StreamReader reader = new StreamReader(typeof(TrafInspAdmin).Assembly.GetManifestResourceStream(name)))
            {
                return reader.ReadToEnd();
            }
        }

        private static void Execute(SqliteConnection conn, string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>A command of the SQL with its one parameter @p.</summary>
        private static SqliteCommand Command(SqliteConnection conn, string sql, string parameter)
        {
            SqliteCommand cmd = new SqliteCommand(sql, conn);
            cmd.Parameters.Add(new SqliteParameter("@p", parameter));
            return cmd;
        }

        private object Scalar(string sql, string parameter)
        {
            using (SqliteConnection conn = Open())
            using (SqliteCommand cmd = Command(conn, sql, parameter))
            {
                return cmd.ExecuteScalar();
            }
        }

        #region ITrafInspAdmin

        public string DBQuery2(APIDBType dbType, string sql, int maximumRows, int startRowIndex, int priority,
            out bool cancelled, out bool timedout, out int rows)
        {
            cancelled = false;
            timedout = false;
            rows = 0;
            StringBuilder sb = new StringBuilder();
            using (DbConnection conn = dbType == APIDBType.tiExternal ? OpenExternal() : Open())
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.CommandTimeout = timeout;
                using (DbDataReader reader = cmd.ExecuteReader())
                using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    writer.WriteStartElement("Root");
                    for (int skipped = 0; skipped < startRowIndex && reader.Read(); skipped++)
                    {
                    }
                    while ((maximumRows <= 0 || rows < maximumRows) && reader.Read())
                    {
                        writer.WriteStartElement("Row");
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (reader.IsDBNull(i))
                                continue;
                            object value = reader.GetValue(i);
                            writer.WriteAttributeString(XmlConvert.EncodeLocalName(reader.GetName(i)), value is DateTime
                                ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value, CultureInfo.InvariantCulture));
                        }
                        writer.WriteEndElement();
                        rows++;
                    }
                    writer.WriteEndElement();
                }
            }
            return rows == 0 ? String.Empty : sb.ToString();
        }

        private string Setting(string name)
        {
            return (string)Scalar("select Value from Settings where Name = @p", name);
        }

        private DbConnection OpenExternal()
        {
            DbConnection conn;
            if (GetExtDBType() == APIDBExtType.DBExtType_MySQL)
                conn = new MySqlConnector.MySqlConnection(Setting("ExtDBConnection"));
            else
                conn = new Npgsql.NpgsqlConnection(Setting("ExtDBConnection"));
            conn.Open();
            return conn;
        }

        public void DBSetTimeout(int timeout)
        {
            this.timeout = timeout;
        }

        public APIDBExtType GetExtDBType()
        {
            switch (Setting("ExtDBType"))
            {
                case "MySQL": return APIDBExtType.DBExtType_MySQL;
                case "PostgreSQL": return APIDBExtType.DBExtType_PostgreSQL;
                default: return APIDBExtType.DBExtType_Noext;
            }
        }

        public void GetDBInfo(out bool extDB, out object startDB, out object endDB)
        {
            extDB = GetExtDBType() != APIDBExtType.DBExtType_Noext;
            string start = Setting("LocalDBStart"), end = Setting("LocalDBEnd");
            startDB = start == null ? null : (object)DateTime.Parse(start, CultureInfo.InvariantCulture);
            endDB = end == null ? null : (object)DateTime.Parse(end, CultureInfo.InvariantCulture);
        }

        public void GetExtDBInfo(out int serverID, out string serverDisplayName)
        {
            serverID = GetServerID();
            serverDisplayName = GetServerName();
        }

        public string IDNToUnicode(string host)
        {
            try
            {
                return new IdnMapping().GetUnicode(host);
            }
            catch (ArgumentException)
            {
                return host;
            }
        }

        public string[] GetTariffAttributes(string userGuid, string[] names)
        {
            string[] values = new string[names.Length];
            using (SqliteConnection conn = Open())
            using (SqliteCommand cmd = Command(conn,
                "select * from TariffDesc where GUID = (select Tariff from UsersAndGroups where GUID = @p)", userGuid))
            {
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return values;
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        int index = Array.FindIndex(names, name => String.Equals(name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                        if (index >= 0 && !reader.IsDBNull(i))
                            values[index] = Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                    }
                }
            }
            return values;
        }

        public string GetServerName()
        {
            return Setting("ServerName");
        }

        public int GetServerID()
        {
            return Convert.ToInt32(Setting("ServerID"));
        }

        public IPermissions GetAuthorizedUser(string address)
        {
            using (SqliteConnection conn = Open())
            using (SqliteCommand cmd = Command(conn,
                "select UserGUID, PermLevel from Authorizations where Address = @p", address))
            {
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    return new Permissions(reader.IsDBNull(0) ? String.Empty : reader.GetString(0),
                        (APIPermLevel)reader.GetInt32(1));
                }
            }
        }

        public void Logoff(string address)
        {
            Scalar("delete from Authorizations where Address = @p", address);
        }

        #endregion

        private class Permissions : IPermissions
        {
            private readonly string userGuid;
            private readonly APIPermLevel permLevel;

            public Permissions(string userGuid, APIPermLevel permLevel)
            {
                this.userGuid = userGuid;
                this.permLevel = permLevel;
            }

            public string TIUserGUID()
            {
                return userGuid;
            }

            public APIPermLevel PermLevel()
            {
                return permLevel;
            }
        }

        [SqliteFunction(Name = "StrToGUID", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class StrToGUIDFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] == null || args[0] is DBNull ? args[0] : Convert.ToString(args[0]).ToUpperInvariant();
            }
        }

        [SqliteFunction(Name = "GetBillTime", Arguments = 4, FuncType = FunctionType.Scalar)]
        private class GetBillTimeFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                double dayWork = Convert.ToDouble(args[0]), timeWork = Convert.ToDouble(args[1]), timeDaily = Convert.ToDouble(args[2]);
                return Math.Max(0, timeWork - dayWork * timeDaily) / 3600;
            }
        }

        [SqliteFunction(Name = "GetBillTraffic", Arguments = 10, FuncType = FunctionType.Scalar)]
        private class GetBillTrafficFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                double[] v = new double[args.Length];
                for (int i = 0; i < args.Length; i++)
                    v[i] = args[i] is DBNull ? 0 : Convert.ToDouble(args[i], CultureInfo.InvariantCulture);
                return Math.Max(0, v[0] + v[1] * v[7] / 100 - v[2] * v[5] / 100 - (v[3] + v[4]) * v[6] / 100 - v[9]) / 1048576;
            }
        }
    }
}
