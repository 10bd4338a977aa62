/*
 * Builds one SQL statement for a traffic and billing report and reads its result into a DataSet.
 * GetSQL walks _licTypesLst, where each item's Text picks a kind of row and its Value holds a
 * quoted GUID list, and joins the parts with union. Every part returns the same columns (GUID,
 * DisplayName, five byte sums, BillTraffic, MoneyTraffic, MoneyTime), so the union lines up. The
 * result is ordered by position in _licSelectedCounters or by the caller's sort. Types 4 and 6 add
 * a zero row plus a flag, which GetData reads and clears while FillSelItem writes the totals of
 * the listed rows into that row.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.Data;
using TrafInsp;
using TInsp.Portal.DAL.Converters;
using System.Web.UI.WebControls;

namespace TIDataObjects
{
    public class TrafData2 : BaseTrafData
    {
        /// <summary>
        /// Marks an empty GUID inside a quoted GUID list; when present, GetGuidCond also takes
        /// users with no owner group.
        /// </summary>
        private const string cstrVoidGuid = "''";
        /// <summary>
        /// Sort expression kept by GetSQL when the caller asks for a non-base sort.
        /// </summary>
        private string strSortExpr;
        private bool IsAfterSort = false;

        /// <summary>
        /// When true, a bad result from the database is only recorded in queryResult and errorStr,
        /// and SetError is not called.
        /// </summary>
        public bool IsTableMode = false;

        /// <summary>
        /// Собирает условие отбора по группам-владельцам для списка GUID
        /// </summary>
        protected string GetGuidCond(string strUList)
        {
            // Three shapes come out. With no marker: "UsersAndGroups.OwnerGroup in (<list>)". With
            // the marker among GUIDs: "... in (<rest>) or (<null test> and
            // UsersAndGroups.IsGroup=0 ...)". With only the marker: "(<null test> and
            // UsersAndGroups.IsGroup=0 ...)". The IsGroup check keeps group entries out of the
            // ungrouped part.
            string strWbrak = null;
            string strGuidOpr = "UsersAndGroups.OwnerGroup";

            // Only a list that is exactly "''" counts as marker-only; any other content goes
            // through GetGuidListWithOutVoid.
            bool IsListWithVoidEmpty = strUList == cstrVoidGuid;
            int nVoid = strUList.LastIndexOf(cstrVoidGuid);
            if (nVoid >= 0)
            {
                strWbrak = _dc.IsNull(strGuidOpr);
                if (!IsListWithVoidEmpty)
                {
                    // GetGuidListWithOutVoid rewrites strUList by reference, given the marker's
                    // last position, before it goes into the in (...) list.
                    GetGuidListWithOutVoid(ref strUList, nVoid);
                    strGuidOpr = strGuidOpr + " in (" + strUList + ") or (" + strWbrak;
                }
                else
                {
                    strGuidOpr = "(" + strWbrak;
                }
                strGuidOpr = strGuidOpr + " and UsersAndGroups.IsGroup=0 /*and UsersAndGroups.IsAccGroup=0*/)";
            }
            else
            {
                strGuidOpr = strGuidOpr + " in (" + strUList + ")";
            }
            return strGuidOpr;
        }

        protected string GetClientsQuery(string strUList, bool IsForGroup)
        {
            // Returns a three-level aggregate. The inner select takes one row per traffic log
            // entry in the period. The middle level groups by GUID and tariff parameters and
            // computes BillTime and BillTraffic with the database functions GetBillTime and
            // GetBillTraffic. The outer level sums per user, or per owner group with IsForGroup,
            // pricing traffic as BillTraffic*Price and time as BillTime*PriceTime.
            string strQuery;
            string strSel;
            string strJoin;
            string strWhereUList;
            string strUG;

            if (!IsForGroup)
            {
                // Per user, GID is the user's GUID. The closing parenthesis in strWhereUList ends
                // the "and (" that the where clause opens at its end.
                strSel = "GID as \"GUID\", " + _dc.GetFieldNameWithQuote("DisplayName") + " as \"DisplayName\"";
                strJoin = "";
                strWhereUList = "UsersAndGroups.GUID in (" + strUList + "))";
                strUG = "GUID";
            }
            else
            {
                // Per group, the outer join to UsersAndGroups supplies the group's GUID and name.
                // Rows whose owner group has no match get a constant GUID and the Admin_OutOfGroup
                // text. On PostgreSQL the GUID goes through _dc.SQLGuidToString; elsewhere a case
                // also maps an empty GUID.
                strSel = (GetDBType() == APIDBType.DBType_PostgreSQL ? _dc.SQLGuidToString("coalesce(UsersAndGroups.GUID, '{00000000-0000-0000-0000-000000000000}')", false) : "case UsersAndGroups.GUID when '' then '{00000000-0000-0000-0000-000000000000}' else Coalesce(UsersAndGroups.GUID, '{00000000-0000-0000-0000-000000000000}') end") + " as \"GUID\", \r\n                    coalesce(UsersAndGroups.DisplayName, '" + Resources.tiportal.Admin_OutOfGroup + "') as \"DisplayName\"";
                strJoin = "left join UsersAndGroups on ResTable.GID=UsersAndGroups.GUID";
                // IsNoGuidFilter is set only around one call in GetSelGroupsQuery. When it is set,
                // no GUID list applies, and the where clause ends with "and
                // (UsersAndGroups.IsAccGroup = 0)", opening no parenthesis.
                if (IsNoGuidFilter)
                {
                    strWhereUList = "";
                }
                else
                {
                    strWhereUList = GetGuidCond(strUList) + ")";
                }
                // The inner select exposes OwnerGroup as GUID, so the middle level groups the
                // members' traffic under their group.
                strUG = "OwnerGroup";
            }

            // Log rows are taken with Time >= _strDate1 and Time < _strDate2, each parsed and
            // written by _dc.DateTimeToSqlString; a non-null tariffGUID narrows them to one
            // tariff. Session values in UserStopSessLog win over TariffDesc defaults through
            // Coalesce. DayWork and TimeWork count only when the session's or description's tariff
            // is the log row's tariff, else 0. Users without log rows still appear through the
            // left joins.
            strQuery = "Select \r\n\t\t\t\t\t" + strSel + ", coalesce(Sum(" + _dc.GetFieldNameWithQuote("RxBytes") + "), 0) as \"RxBytes\", coalesce(Sum(" + _dc.GetFieldNameWithQuote("TxBytes") + "), 0) as \"TxBytes\", coalesce(Sum(" + _dc.GetFieldNameWithQuote("CacheBytes") + "), 0) as \"CacheBytes\", coalesce(Sum(" + _dc.GetFieldNameWithQuote("RxMailBytes") + "), 0) as \"RxMailBytes\", coalesce(Sum(" + _dc.GetFieldNameWithQuote("TxMailBytes") + "), 0) as \"TxMailBytes\", coalesce(Sum(BillTraffic), 0) as \"BillTraffic\", coalesce(Sum(BillTraffic*Price), 0) as \"MoneyTraffic\", coalesce(Sum(BillTime*PriceTime), 0) as \"MoneyTime\" \r\n\t\t\t\tfrom (                   \r\n\t\t\t\t\tSelect \r\n\t\t\t\t\t\tGUID as GID, " + _dc.GetFieldNameWithQuote("DisplayName") + " as \"DisplayName\", coalesce(Sum(RxBytes), 0) as \"RxBytes\", coalesce(Sum(TxBytes), 0) as \"TxBytes\", coalesce(Sum(CacheBytes), 0) as \"CacheBytes\", \r\n\t\t\t\t\t\tcoalesce(Sum(RxMailBytes), 0) as \"RxMailBytes\", coalesce(Sum(TxMailBytes), 0) as \"TxMailBytes\", \r\n\t\t\t\t\t\t" + _dc.GetFunObject() + 
                "GetBillTime(Cast(coalesce(Sum(DayWork), 0) as " + _dc.GetCastInteger() + "), Cast(coalesce(Sum(TimeWork), 0) as " + _dc.GetCastInteger() + "), Cast(coalesce(TimeDaily, 0) as " + _dc.GetCastInteger() + "), 0) as BillTime, " +
                "\r\n\t\t\t\t\t\t" + _dc.GetFunObject() + "GetBillTraffic(" +
                "Cast(Sum(RxBytes) as " + _dc.GetCastBigint() + "), Cast(Sum(TxBytes) as " + _dc.GetCastBigint() + 
                "), Cast(Sum(CacheBytes) as " + _dc.GetCastBigint() + "), Cast(Sum(RxMailBytes) as " + _dc.GetCastBigint() +
                "), Cast(Sum(TxMailBytes) as " + _dc.GetCastBigint() + 
                "), Cast(coalesce(ProxyCacheCorr, 0) as " + _dc.GetCastInteger() + "), Cast(coalesce(MailCorr, 0) as " + _dc.GetCastInteger() + "), Cast(coalesce(TxCorr, 0) as " + _dc.GetCastInteger() + "), Cast(coalesce(BillType, 0) as " + _dc.GetCastInteger() + "), Cast(coalesce(TrafExclude, 0) as " + _dc.GetCastFloat() + "" +
                ")) as BillTraffic,\r\n\t\t\t\t\t\tPrice, PriceTime\r\n\t\t\t\t\tfrom\r\n\t\t\t\t\t\t(           \r\n\t\t\t\t\t\t\tSelect \r\n\t\t\t\t\t\t\t\tUsersAndGroups." + strUG + " as GUID, UsersAndGroups.DisplayName as \"DisplayName\", RxBytes, TxBytes, CacheBytes, RxMailBytes, TxMailBytes, \r\n\t\t\t\t\t\t\t\tCoalesce(UserStopSessLog.Price, TariffDesc.Price) as Price, Coalesce(UserStopSessLog.PriceTime, TariffDesc.PriceTime) as PriceTime,                                 \r\n\t\t\t\t\t\t\t\tCase when UserStopSessLog.tariff=UserTrafficLog.Tariff or " + _dc.GetFieldNameWithTableName("GUID", "TariffDesc") + "=UserTrafficLog.Tariff then UserTrafficLog.DayWork else 0 end as DayWork, \r\n\t\t\t\t\t\t\t\tCase when UserStopSessLog.tariff=UserTrafficLog.Tariff or " + _dc.GetFieldNameWithTableName("GUID", "TariffDesc") + "=UserTrafficLog.Tariff then UserTrafficLog.TimeWork else 0 end as TimeWork, \r\n\t\t\t\t\t\t\t\tCoalesce(UserStopSessLog.TimeDaily, TariffDesc.TimeDaily) as TimeDaily,                                \r\n\t\t\t\t\t\t\t\tCoalesce(UserStopSessLog.ProxyCacheCorr, TariffDesc.ProxyCacheCorr) as ProxyCacheCorr, \r\n\t\t\t\t\t\t\t\tCoalesce(UserStopSessLog.MailCorr, TariffDesc.MailCorr) as MailCorr,  \r\n\t\t\t\t\t\t\t\tCoalesce(UserStopSessLog.TxCorr, TariffDesc.TxCorr) as TxCorr, \r\n\t\t\t\t\t\t\t\tCoalesce(UserStopSessLog.BillType, TariffDesc.BillType) as BillType, \r\n\t\t\t\t\t\t\t\tCoalesce(UserStopSessLog.TrafExclude, TariffDesc.TrafExclude) as TrafExclude\r\n\t\t\t\t\t\t\tfrom \r\n\t\t\t\t\t\t\t\tUsersAndGroups \r\n                                left join UserTrafficLog on UsersAndGroups.GUID=UserTrafficLog.GUID and UserTrafficLog.Time>='" + _dc.DateTimeToSqlString(DateTime.Parse(_strDate1)) + "' and UserTrafficLog.Time<'" + _dc.DateTimeToSqlString(DateTime.Parse(_strDate2)) + "'" +
                                (tariffGUID == null ? "" : " and UserTrafficLog.Tariff='" + tariffGUID + "'") + " \r\n                                left join UserStopSessLog on UserTrafficLog.Tariff=UserStopSessLog.Tariff and UserStopSessLog." + _dc.GetOpeningBracket() + "user" + _dc.GetClosingBracket() + "=UserTrafficLog.GUID and UserStopSessLog.StartSession=UserTrafficLog.StartSession\r\n                                left join TariffDesc on UserTrafficLog.Tariff=TariffDesc.GUID \r\n                                where " + _dc.WhereServerID("UsersAndGroups") + (IsNoGuidFilter ? " and (UsersAndGroups.IsAccGroup = 0) " : " and (");
            // Grouping by the tariff parameters keeps each price and correction set apart. A user
            // on two tariffs gets two middle rows, each billed with its own values, and the outer
            // level adds them.
            strQuery = strQuery + strWhereUList + "\r\n\t\t\t\t\t\t) as ResTableDetal                    \r\n\t\t\t\t\tgroup by GUID, \"DisplayName\", TimeDaily, ProxyCacheCorr, MailCorr, TxCorr, BillType," +
                "TrafExclude, Price, PriceTime";
            // Groups are keyed by the joined UsersAndGroups.GUID, users by GID and name.
            strQuery = strQuery + "\r\n                    ) as ResTable\r\n                    " + strJoin + "\r\n              group by " + (IsForGroup ? "UsersAndGroups.GUID, UsersAndGroups.DisplayName" : "GID, \"DisplayName\"");
            return strQuery;
        }

        protected string GetGroupsQuery(string strGroupGuid)
        {
            return GetClientsQuery(strGroupGuid, true);
        }

        protected string GetGroupsQuery2(ListItem liGr)
        {
            // The virtual row's GUID is the item's VirtCntGuid attribute. _licSelectedCounters
            // must hold an item with that value, or liAgr is null and reading Text throws
            // NullReferenceException.
            string strGrCntGuid = liGr.Attributes["VirtCntGuid"];
            ListItem liAgr = _licSelectedCounters.FindByValue(strGrCntGuid);
            // All sums are 0 here until FillSelItem overwrites them after the read. Single quotes
            // in the name are doubled so it stays one SQL literal.
            string strQuery = @"
                  Select 
                     " + _dc.SQLGuidValueToString(strGrCntGuid) + @" as ""GUID"", '" + liAgr.Text.Replace("'", "''") + @"' as ""DisplayName"", 0 as ""RxBytes"", 0 as ""TxBytes"", 0 as ""CacheBytes"", 0 as ""RxMailBytes"", 0 as ""TxMailBytes"", 
                     0 as ""BillTraffic"", 0 as ""MoneyTraffic"", 0 as ""MoneyTime""";
            return strQuery;
        }

        protected string GetSelGroupsQuery(ListItem liSelGr)
        {
            // Returns one row under the VirtCntGuid GUID that sums, column by column, the
            // per-group rows GetClientsQuery produces for liSelGr.Value. {0} and {1} are _dc's
            // brackets, matching how the inner aliases are quoted.
            string strSelGrCntGuid = liSelGr.Attributes["VirtCntGuid"];
            ListItem liSgr = _licSelectedCounters.FindByValue(strSelGrCntGuid);
            string strSelGrQuery = @"Select 
                     " + _dc.SQLGuidValueToString(strSelGrCntGuid) + @" as ""GUID"", '" + liSgr.Text.Replace("'", "''") + String.Format(@"' as ""DisplayName"", coalesce(Sum({0}RxBytes{1}), 0) as ""RxBytes"", coalesce(Sum({0}TxBytes{1}), 0) as ""TxBytes"", 
                     coalesce(Sum({0}CacheBytes{1}), 0) as ""CacheBytes"", coalesce(Sum({0}RxMailBytes{1}), 0) as ""RxMailBytes"", coalesce(Sum({0}TxMailBytes{1}), 0) as ""TxMailBytes"", 
                     coalesce(Sum({0}BillTraffic{1}), 0) as ""BillTraffic"", coalesce(Sum({0}MoneyTraffic{1}), 0) as ""MoneyTraffic"", coalesce(Sum({0}MoneyTime{1}), 0) as ""MoneyTime"" 
                  from 
                    (", _dc.GetOpeningBracket(), _dc.GetClosingBracket());

            // For these two fixed counter GUIDs, an admin user gets the group query without a GUID
            // filter.
            if (strSelGrCntGuid == "{04148472-37F5-4B8C-AE21-DC56C255D862}" || strSelGrCntGuid == "{13C1DB6B-5E3C-4994-AF15-D439E826DB75}")
            {
                if (TIIdentity.Current.PermLevel == APIPermLevel.PermLevel_AdminUser)
                {
                    IsNoGuidFilter = true;
                }
            }
            strSelGrQuery += GetClientsQuery(liSelGr.Value, true);
            strSelGrQuery += @"
                    ) as L3";
            // Reset at once so later parts built in the same GetSQL pass filter by their GUID
            // lists again.
            IsNoGuidFilter = false;
            return strSelGrQuery;
        }

        protected string GetCountersQuery(string strUList)
        {
            string strQueryResult = null;
            // An external database adds ServerID to the CNT derived table, so
            // _dc.WhereServerID("CNT") in the where clause has a column to test.
            string strSrvID = _dc.IsExternalDB ? ", ServerID" : "";

            // The left join keeps every requested counter even without log rows in the period, and
            // coalesce turns its missing sums into 0. The remaining columns are constant 0 so the
            // part fits the union.
            strQueryResult = @"
                Select 
                   " + _dc.SQLGuidToString("CNT", "GUID") + @", CNT.DisplayName as ""DisplayName"", coalesce(SUM(CounterTrafficLog.RxBytes), 0) as ""RxBytes"", coalesce(SUM(CounterTrafficLog.TxBytes), 0) as ""TxBytes"", 
                   0 as ""CacheBytes"", 0 as ""RxMailBytes"", 0 as ""TxMailBytes"", 0 as ""BillTraffic"", 0 as ""MoneyTraffic"", 0 as ""MoneyTime""  
                from (Select GUID, DisplayName" + strSrvID + @" from ExtCounterDesc ) as CNT 
                left join CounterTrafficLog on CounterTrafficLog.Time>='" + _dc.DateTimeToSqlString(DateTime.Parse(_strDate1)) +
                "' and CounterTrafficLog.Time<'" + _dc.DateTimeToSqlString(DateTime.Parse(_strDate2)) + "' and " + _dc.WhereServerID("CounterTrafficLog") + @" and CNT.GUID=CounterTrafficLog.GUID 
                where " + _dc.WhereServerID("CNT") + " and CNT.GUID in (" + strUList + @")
                group by CNT.GUID, CNT.DisplayName";
            return strQueryResult;
        }

        protected string GetCountersQuery2(ListItem liCnt)
        {
            string strCntGuid = liCnt.Attributes["VirtCntGuid"];
            ListItem liCnts = _licSelectedCounters.FindByValue(strCntGuid);
            // Same wrapper as GetSelGroupsQuery, but over GetCountersQuery. The listed counters
            // are summed into one row named by the matching _licSelectedCounters item, which must
            // exist.
            string strQuery = @"Select 
                      " + _dc.SQLGuidValueToString(strCntGuid) + @" as ""GUID"", '" + liCnts.Text.Replace("'", "''") + String.Format(@"' as ""DisplayName"", coalesce(Sum({0}RxBytes{1}), 0) as ""RxBytes"", coalesce(Sum({0}TxBytes{1}), 0) as ""TxBytes"", 
                      coalesce(Sum({0}CacheBytes{1}), 0) as ""CacheBytes"", coalesce(Sum({0}RxMailBytes{1}), 0) as ""RxMailBytes"", coalesce(Sum({0}TxMailBytes{1}), 0) as ""TxMailBytes"", 
                      coalesce(Sum({0}BillTraffic{1}), 0) as ""BillTraffic"", coalesce(Sum({0}MoneyTraffic{1}), 0) as ""MoneyTraffic"", coalesce(Sum({0}MoneyTime{1}), 0) as ""MoneyTime"" 
                   from 
                     (", _dc.GetOpeningBracket(), _dc.GetClosingBracket());
            strQuery += GetCountersQuery(liCnt.Value);
            strQuery += @"
                     ) as ResTbl";
            return strQuery;
        }

        #region TI Business Logic methods

        private bool IsNoSort = true;

        protected override string GetSQL(string sortExpression, int startRowIndex, int maximumRows, TIBasicDataObject sender)
        {
            // Each recognised item adds one part: 0 for users, 1 for groups, 2 for counters, 3 and
            // 5 for summed groups, 7, 8 and 9 for summed counters, and 4 and 6 for a zero row.
            // Parts are appended to _strQuery, which starts a new statement only when it is null.
            if (_licTypesLst != null)
            {
                string strQueryPart = null;
                foreach (ListItem li in _licTypesLst)
                {
                    if (li.Value != null)
                    {
                        if (li.Text == "0")
                        {
                            strQueryPart = GetClientsQuery(li.Value, false);
                        }
                        else if (li.Text == "1")
                        {
                            strQueryPart = GetGroupsQuery(li.Value);
                        }
                        else if (li.Text == "2")
                        {
                            strQueryPart = GetCountersQuery(li.Value);
                        }
                        else if (li.Text == "4" || li.Text == "6")
                        {
                            strQueryPart = GetGroupsQuery2(li);
                            if (li.Text == "4")
                            {
                                // Tells GetData which list item, 4 or 6, needs its zero row
                                // filled.
                                IsSelClientsBuild = true;
                            }
                            else
                            {
                                IsSelGroupsBuild = true;
                            }
                        }
                        else if (li.Text == "3" || li.Text == "5")
                        {
                            strQueryPart = GetSelGroupsQuery(li);
                        }
                        else if (li.Text == "7")
                        {
                            strQueryPart = GetCountersQuery2(li);
                        }
                        else if (li.Text == "8" || li.Text == "9")
                        {
                            strQueryPart = GetCountersQuery2(li);
                        }
                        if (strQueryPart != null)
                        {
                            if (_strQuery == null)
                            {
                                _strQuery = strQueryPart;
                            }
                            else
                            {
                                // union, unlike union all, also drops rows that match another row
                                // in every column.
                                _strQuery = _strQuery + @" 
                                union 
                               " + strQueryPart;
                            }
                        }
                    }
                }
                if (_licTypesLst != null)
                {
                    // IsNoSort records whether the base order was chosen: an empty sortExpression
                    // or _IsBaseSort.
                    if ((IsNoSort = (sortExpression == "" || _IsBaseSort)))
                    {
                        // Base order follows _licSelectedCounters. A case maps each listed GUID to
                        // its index, so values A, B, C give Row 0, 1, 2. The union is wrapped as
                        // T1 and ordered by Row, and a GUID not in the list gets a null Row.
                        string strOrderList = @"
                      Select *, 
                         case " + _dc.FieldForCase("GUID") + @" ";
                        for (int i = 0; i < _licSelectedCounters.Count; i++)
                        {
                            strOrderList += @" 
                              when '" + _licSelectedCounters[i].Value + @"' then " + i;
                        }
                        _strQuery = strOrderList + @" 
                         end as ""Row""
                      from (" + _strQuery + @"
                           ) as T1 
                           order by " + _dc.GetOrderFields("Row");
                    }
                    else
                    {
                        // Kept for GetData and passed through _dc.GetOrderFields before being
                        // appended.
                        this.strSortExpr = sortExpression;
                        _strQuery = _strQuery + "\r\n                   order by " + _dc.GetOrderFields(sortExpression);
                    }
                }
            }
            // With no _licTypesLst, _strQuery comes back as it was.
            return _strQuery;
        }

        public override System.Data.DataSet GetData(string sortExpression)
        {
            // The query runs with start row and row count both 0, and its result is read as XML.
            System.Data.DataSet dsResult = new System.Data.DataSet();
            TextReader txtReader = DoQuery(sortExpression, 0, 0);
            if (txtReader != null)
            {
                try
                {
                    // Any exception while reading becomes the Rep_DBIncorrectData error plus one
                    // empty table, so no partial data comes back.
                    dsResult.ReadXml(txtReader);
                }
                catch
                {
                    string strMessage = Resources.tiportal.Rep_DBIncorrectData;
                    this.queryResult = TIBasicDataObject.QueryResult.Error;
                    this.errorStr = strMessage;
                    if (!IsTableMode)
                    {
                        SetError(strMessage);
                    }
                    dsResult.Tables.Clear();
                    dsResult.Tables.Add(new System.Data.DataTable());
                    return dsResult;
                }
                // Each flag is cleared before FillSelItem runs, so the fill happens once per read;
                // both fills can apply to the same result.
                if (dsResult.Tables.Count > 0)
                {
                    if (IsSelClientsBuild)
                    {
                        IsSelClientsBuild = false;
                        FillSelItem(dsResult.Tables[0], "4");
                    }
                    if (IsSelGroupsBuild)
                    {
                        IsSelGroupsBuild = false;
                        FillSelItem(dsResult.Tables[0], "6");
                    }
                    if (IsAfterSort)
                    {
                        DataView dv = new DataView(dsResult.Tables[0]);
                        dv.Sort = strSortExpr.Replace("\"", String.Empty);
                        DataTable dt = dv.ToTable();
                        dsResult.Tables.Clear();
                        dsResult.Tables.Add(dt);
                    }
                }
            }
            // Callers always get at least one table, which is empty when the query gave nothing.
            if (dsResult.Tables.Count == 0)
            {
                dsResult.Tables.Add(new System.Data.DataTable());
            }
            return dsResult;
        }

        protected void FillSelItem(DataTable dt, string strType)
        {
            // strType is the list code, "4" or "6". The item with that Text holds the member GUID
            // list in Value and the row to fill in its VirtCntGuid attribute; without such an item
            // nothing changes.
            ListItem liSelItem = _licTypesLst.FindByText(strType);
            if (liSelItem != null)
            {
                string strList = liSelItem.Value;
                int nVoid = strList.LastIndexOf(cstrVoidGuid);
                // With the empty-GUID marker, the list loses it and gains the constant GUID that
                // GetClientsQuery gives rows with no owner group, so those rows count too. A list
                // left empty becomes that GUID alone.
                if (nVoid >= 0)
                {
                    GetGuidListWithOutVoid(ref strList, nVoid);
                    strList = strList + (strList != "" ? ", " : "") + "'{00000000-0000-0000-0000-000000000000}'";
                }
                DataRow[] drs = dt.Select("_GUID_GUID in(" + strList + ")");
                if (drs != null && drs.GetLength(0) > 0)
                {
                    string[] arrFields = new string[] { "RxBytes", "TxBytes", "CacheBytes", "RxMailBytes", "TxMailBytes", "BillTraffic", "MoneyTraffic", "MoneyTime" };
                    double[] arrVals = new double[arrFields.Length];
                    foreach (DataRow dr in drs)
                    {
                        for (int i = 0; i < arrFields.Length; i++)
                        {
                            double nSum = 0;
                            // Values that do not parse, such as DBNull, add 0 because TryParse
                            // sets its output to 0 on failure; for example, RxBytes of 100, empty
                            // and 250 sum to 350.
                            double.TryParse(dr[arrFields[i]].ToString(), out nSum);
                            arrVals[i] += nSum;
                        }
                    }

                    // Only the first row with the VirtCntGuid GUID is updated; if the result has
                    // none, the sums are dropped.
                    drs = dt.Select("_GUID_GUID='" + liSelItem.Attributes["VirtCntGuid"] + "'");
                    if (drs != null && drs.GetLength(0) > 0)
                    {
                        DataRow row = drs[0];
                        for (int i = 0; i < arrFields.Length; i++)
                        {
                            row[arrFields[i]] = arrVals[i];
                        }
                    }
                }
            }
        }

        #endregion // TI Business Logic methods 
    }


}
