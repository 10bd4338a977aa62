// Stand-in for the gateway service API (TrafInsp): the interfaces and enums that the portal
// calls, called members only. TrafInspAdmin.cs implements ITrafInspAdmin.
using System;

namespace TrafInsp
{
    public enum APIDBType
    {
        tiInternal,
        tiExternal,
        tiSMTPTraceLog,
        RatingReport,
        DBType_PostgreSQL,
        URLLogClickHouse,
        TraffLogClickHouse,
        ExceptLogClickHouse,
        URLDayLogClickHouse,
        SpamLogClickHouse,
        EmailLogClickHouse,
        SearchLogClickHouse,
        MessageLogClickHouse,
        FTPLogClickHouse,
        RatingLogClickHouse
    }

    public enum APIDBExtType
    {
        DBExtType_Noext,
        DBExtType_MSSQL,
        DBExtType_MySQL,
        DBExtType_PostgreSQL
    }

    public enum APIPermLevel
    {
        NINJA,
        PermLevel_AdminUser
    }

    public enum TAVServiceType
    {
        stINHTTP,
        stMail
    }

    /// <summary>
    /// The rights of the user whom the gateway has authorized at an address.
    /// </summary>
    public interface IPermissions
    {
        /// <summary>The user's GUID in braces, empty for an account that is no gateway user.</summary>
        string TIUserGUID();
        APIPermLevel PermLevel();
    }

    public interface ITrafInspAdmin
    {
        string DBQuery2(APIDBType dbType, string sql, int maximumRows, int startRowIndex, int priority,
            out bool cancelled, out bool timedout, out int rows);
        void DBSetTimeout(int timeout);
        APIDBExtType GetExtDBType();
        void GetDBInfo(out bool extDB, out object startDB, out object endDB);
        /// <summary>This server's ID and name in the external database.</summary>
        void GetExtDBInfo(out int serverID, out string serverDisplayName);
        string IDNToUnicode(string host);
        /// <summary>The named attributes of the user's tariff, null where there is none.</summary>
        string[] GetTariffAttributes(string userGuid, string[] names);

        string GetServerName();
        int GetServerID();
        /// <summary>The user authorized at the client address, or null when nobody is.</summary>
        IPermissions GetAuthorizedUser(string address);
        /// <summary>Drops the authorization at the client address.</summary>
        void Logoff(string address);
    }
}
