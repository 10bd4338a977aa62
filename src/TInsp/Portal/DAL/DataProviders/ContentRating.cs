/*
 * Builds and runs the content rating report against the RatingReport database through the paged
 * provider base class. GetData stores the filter and sort parameters, then calls base.GetData,
 * which calls back into GetSQL. GetSQL builds either a detail query over RatingLog joined to
 * users, or a grouped sum of request counts per content category. When the base class calls GetSQL
 * with a sender other than this object, the detail query selects strSQLSecondary instead of its
 * columns and drops the ORDER BY. The record count reported by the base class decides whether the
 * result is marked as available.
 */
using System;
using System.Data;
using TInsp.Portal.DAL;
using TInsp.Portal.Common;
using TInsp.Portal.DAL.Converters;
using TInsp.Portal.Common.Parameters;
using TrafInsp;

namespace TInsp.Portal.DAL.DataProviders
{
    public class ContentRating : PagedDataProvider
    {

        /// <summary>
        /// Copy of the base class converter, taken in Init. BuildWhereClause uses it to render
        /// server-ID filters and date literals.
        /// </summary>
        SqlSyntaxConverter _converter;
        ContentRatingFilterParams filterParams;
        SortParams sortParams;

        /// <summary>
        /// Set from recordsCount after each GetData call; it is 0 until then.
        /// </summary>
        int _itemsCount;

        private ReportMessages _messages;
        public ReportMessages Messages
        {
            get { return _messages; }
            set { _messages = value; }
        }

        public int ItemsCount()
        {
            return _itemsCount;
        }

        /// <summary>
        /// Holds the last SQL text built by GetSQL.
        /// </summary>
        private string _query = string.Empty;
        public ContentRating(AdditionalParams addParams, DateTime startDate, DateTime endDate)
            : base(PageCounterMode.Numeric, startDate, endDate, APIDBType.RatingReport)
        {
            Init();
        }



        private void Init()
        {
            _converter = converter;
        }

        /// <summary>
        /// Reads filterParams and sortParams, so GetData must set them first. A call made earlier
        /// reaches BuildSelectClause with null filters and fails on filterParams.ReportType.
        /// </summary>
        protected override String GetSQL(string sortExpression, int startRowIndex, int maximumRows, BaseDataProvider sender)
        {
            return _query = BuildSelectClause(filterParams, sortParams, sender != this);
        }

        /// <summary>
        /// исполнительный метод для получения отчета ContentRating
        /// </summary>
        /// <returns></returns>
        public OutputParams GetData(ContentRatingParams contentRatingParams)
        {
            // These fields must be assigned before base.GetData, which calls GetSQL and reads
            // them.
            filterParams = contentRatingParams.FilterParams;
            sortParams = contentRatingParams.SortParams;
            AdditionalParams addParams = contentRatingParams.AdditionalParams;


            int startRowIndex = addParams.StartRowIndex;
            int maximumRows = addParams.MaximumRows;
            DataSet ds = base.GetData(sortParams.SortExpression, startRowIndex, maximumRows);

            // recordsCount comes from the base class after the query. Both 0 and -1 mark the
            // result as having no data, and in that case the DataSet is not attached, although
            // messages are attached either way.
            _itemsCount = recordsCount;

            OutputParams output = new OutputParams();
            if (recordsCount != 0 && recordsCount != -1)
            {
                output.IsDataAvailable = true;
                output.Dataset = ds;
                output.ItemsCount = recordsCount;
                output.Messages = this.messages;
            }
            else
            {
                output.IsDataAvailable = false;
                output.Messages = this.messages;
            }
            return output;
        }



        /// <summary>
        /// отдельный класс для генерации полей выборки
        /// </summary>
        /// <param name="secondaryQuery"></param>
        /// <returns></returns>
        private string BuildFieldsClause(bool secondaryQuery)
        {
            string fieldsClause = " RatingLog.GUID as \"GUID\", RatingLog.Engine \"Engine\", RatingLog.Time \"Time\", UserGUID, UsersAndGroups.DisplayName as \"UserName\", Host, ContentName, IsBlocked, FilterName, Size, RequestCount ";

            // A secondary query replaces the whole column list with strSQLSecondary, so it returns
            // that expression instead of report rows.
            if (secondaryQuery)
                return strSQLSecondary;

            return fieldsClause;
        }



        /// <summary>
        /// Компилятор запросов. Собирает строку для запроса для отчета.
        /// </summary>
        /// <param name="filterParams">фильтр полей выборки</param>
        /// <param name="sortParams"></param>
        /// <returns></returns>
        private string BuildSelectClause(ContentRatingFilterParams filterParams, SortParams sortParams, bool secondaryQuery)
        {
            string query;

            //Choose the query type 
            if (filterParams.ReportType == "svTable")
            {
                // sortParams apply only to this detail query.
                query =
                        "SELECT " +
                            BuildFieldsClause(secondaryQuery) +
                        " FROM RatingLog inner join UsersAndGroups on RatingLog.UserGUID = UsersAndGroups.GUID " +
                        BuildWhereClause(filterParams) +
                        // The count query has no order: PostgreSQL refuses one beside count(*).
                        (secondaryQuery ? string.Empty : BuildOrderByClause(filterParams, sortParams));
            }
            else
            {
                // The grouped form ignores both sortParams and secondaryQuery. It always orders by
                // the summed RequestCount, largest first, so a secondary call sends this same
                // query. The left join keeps items whose ContentId has no ContentCategory row, and
                // each such ContentId gives a row with a null name.
                query =
                        "SELECT ContentCategory.DisplayName as ContentName, Sum(RatingLog.RequestCount) as RequestCount " +
                        "FROM RatingLog " +
                        "inner  join RatingItem on RatingItem.LogRef = RatingLog.GUID " +
                        "left join ContentCategory on ContentCategory.ContentCategoryId = RatingItem.ContentId  " +
                        BuildWhereClause(filterParams) +
                        " group by ContentId, ContentCategory.DisplayName order by RequestCount desc";
            }
            return query;
            }




        /// <summary>
        /// определение сортировки записей в выборке
        /// </summary>
        /// <param name="filterParams">зависимость от типа отчета (svTable, svDiagram)</param>
        /// <returns></returns>
        private string BuildOrderByClause(ContentRatingFilterParams filterParams, SortParams sortParams)
        {
            // Only the listed sort expressions add their column. Any other value, such as Engine,
            // sorts by Time.
            string OrderByClause = " order by ";
            // Example: SortExpression "Host" with direction "descending" gives " order by  Host
            // DESC". An empty expression with any non-descending direction gives " order by  Time
            // ASC".
            string direction = GetSortDirection(sortParams.SortDirection);

            if (string.IsNullOrEmpty(sortParams.SortExpression))
                OrderByClause += " Time " + direction;
            else
            {
                if (sortParams.SortExpression == "Time")
                    OrderByClause += " RatingLog.Time " + direction;

                if (sortParams.SortExpression == "ContentName")
                    OrderByClause += " ContentName " + direction;

                // UserName sorts by UsersAndGroups.UserName, not by the DisplayName column that
                // the query selects as UserName.
                if (sortParams.SortExpression == "UserName")
                    OrderByClause += " UsersAndGroups.UserName " + direction;

                if (sortParams.SortExpression == "FilterName")
                    OrderByClause += " FilterName " + direction;

                if (sortParams.SortExpression == "IsBlocked")
                    OrderByClause += " IsBlocked " + direction;

                if (sortParams.SortExpression == "Host")
                    OrderByClause += " Host " + direction;

                if (sortParams.SortExpression == "Size")
                    OrderByClause += " Size " + direction;

                if (sortParams.SortExpression == "RequestCount")
                    OrderByClause += " RequestCount " + direction;

                if (OrderByClause == " order by ")
                    OrderByClause += " Time " + direction;
            }

            return OrderByClause;
            }



        /// <summary>
        /// Convert.ToString turns a null object into an empty string and an enum value into its
        /// name, so an enum member named Descending maps to DESC. Only DESC or Descending, in any
        /// case and with surrounding spaces trimmed, gives DESC; everything else, null included,
        /// gives ASC.
        /// </summary>
        private static string GetSortDirection(object direction)
        {
            string value = Convert.ToString(direction);
            value = value == null ? string.Empty : value.Trim();
            if (string.Equals(value, "DESC", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(value, "Descending", StringComparison.OrdinalIgnoreCase))
                return "DESC";
            return "ASC";
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal; for example,
        /// a'b becomes a''b. Null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// определение фильтра на выборку
        /// </summary>
        /// <param name="filterParams">задается в codebehind</param>
        /// <returns></returns>
        private string BuildWhereClause(ContentRatingFilterParams filterParams)
        {
            // Both branches start with the server-ID filter and a half-open time range, with the
            // start inclusive and the end exclusive.
            string whereClause;

            ContentRatingMessageType messageType = filterParams.ContentRatingMessageType;
            DateTime startDate = filterParams.DateStart;
            DateTime endDate = filterParams.DateEnd;

            if (filterParams.ReportType == "svTable")
            {
                whereClause =
                    "WHERE " + _converter.WhereServerID("RatingLog") + " AND (Time >= '" + _converter.DateTimeToSqlString(startDate) +
                           "') AND (Time < '" + _converter.DateTimeToSqlString(endDate) + "') ";
            
                // Only Blocked adds a condition, and a null IsBlocked counts as 0, which fails the
                // test. Other message types add nothing.
                switch (messageType)
                {
                    case ContentRatingMessageType.Blocked:
                        whereClause += " AND (Coalesce(IsBlocked, 0) = 1) ";
                        break;
                    case ContentRatingMessageType.All:
                        break;
                }


                if (!string.IsNullOrEmpty(filterParams.UserGUID))
                {
                    whereClause += string.Format(" and (UserGUID = '{0}')", EscapeSql(filterParams.UserGUID));
                }


                // A GroupGUID other than the fixed literal limits rows to ordinary users, not
                // groups, whose OwnerGroup equals that value. The literal instead selects ordinary
                // users with no owner group: OwnerGroup IS NULL for an external database, and null
                // or empty text for others.
                if (!string.IsNullOrEmpty(filterParams.GroupGUID))
                {
                    if (filterParams.GroupGUID != "{00000000-0000-0000-0000-000000000000}")
                    {
                        whereClause += string.Format(" and (UserGUID in (Select GUID from UsersAndGroups where UsersAndGroups.OwnerGroup = '{0}' and UsersAndGroups.IsAccGroup=0 and UsersAndGroups.IsGroup=0))",
                           EscapeSql(filterParams.GroupGUID));
                    }
                    else
                        if (_converter.IsExternalDB)
                            whereClause += " and (UserGUID in (Select GUID from UsersAndGroups where (UsersAndGroups.OwnerGroup is null) and UsersAndGroups.IsAccGroup=0 and UsersAndGroups.IsGroup=0))";
                        else
                            whereClause += " and (UserGUID in (Select GUID from UsersAndGroups where coalesce(UsersAndGroups.OwnerGroup, '') = '' and UsersAndGroups.IsAccGroup=0 and UsersAndGroups.IsGroup=0))";
                }

                if (!string.IsNullOrEmpty(filterParams.Host))
                {
                    // Host matches by suffix, so a filter of abc matches any host ending in abc,
                    // such as xabc.
                    whereClause += string.Format("and (Host like '%{0}')", EscapeSql(filterParams.Host));
                }

                // Unclassified keeps only log rows that have no RatingItem at all, and in that
                // case ContentTypeId is ignored.
                if (filterParams.Unclassified)
                {
                    whereClause += " and not exists (Select * from RatingItem where RatingItem.LogRef = RatingLog.GUID)";
                }
                else
                {
                        if (!string.IsNullOrEmpty(filterParams.ContentTypeId))
                        {
                            try
                            {
                                // ContentTypeId is inserted as a parsed integer. A non-numeric
                                // value throws inside the try, and the filter is silently left
                                // out.
                                whereClause += string.Format(" and exists (Select * from RatingItem where RatingItem.LogRef = RatingLog.GUID and RatingItem.ContentID = {0})",
                                       int.Parse (filterParams.ContentTypeId));
                            }
                            catch (Exception)
                            {

                            }
                        }
                }
            }
            else
            {
                // Columns are qualified with RatingLog because this form also joins RatingItem and
                // ContentCategory. The grouped form has no message-type, unclassified or
                // content-type filters.
                whereClause =
                    "WHERE " + _converter.WhereServerID("RatingLog") + " AND (RatingLog.Time >= '" + _converter.DateTimeToSqlString(startDate) +
                                "') AND (RatingLog.Time < '" + _converter.DateTimeToSqlString(endDate) + "') ";

                if (!string.IsNullOrEmpty(filterParams.Host))
                {
                    whereClause += string.Format("and (RatingLog.Host like '%{0}')", EscapeSql(filterParams.Host));
                }

                if (!string.IsNullOrEmpty(filterParams.UserGUID))
                {
                    // The user and group filters here use an EXISTS subquery on RatingLog, matched
                    // to RatingItem.LogRef, rather than a direct column test.
                    whereClause += string.Format("AND Exists (Select * from RatingLog where RatingLog.GUID = RatingItem.LogRef and UserGUID  = '{0}')"
                      , EscapeSql(filterParams.UserGUID));
                }

                if (!string.IsNullOrEmpty(filterParams.GroupGUID))
                {
                    if (filterParams.GroupGUID != "{00000000-0000-0000-0000-000000000000}")
                    {
                        whereClause += string.Format(" AND Exists (Select * from RatingLog where RatingLog.GUID = RatingItem.LogRef and  UserGUID in (Select GUID from UsersAndGroups where UsersAndGroups.OwnerGroup = '{0}' and UsersAndGroups.IsAccGroup=0 and UsersAndGroups.IsGroup=0))",
                           EscapeSql(filterParams.GroupGUID));
                    }
                    else
                        if (_converter.IsExternalDB)
                            whereClause += " AND Exists (Select * from RatingLog where RatingLog.GUID = RatingItem.LogRef and UserGUID in (Select GUID from UsersAndGroups where (UsersAndGroups.OwnerGroup is null) and UsersAndGroups.IsAccGroup=0 and UsersAndGroups.IsGroup=0))";
                        else
                            whereClause += " AND Exists (Select * from RatingLog where RatingLog.GUID = RatingItem.LogRef and UserGUID in (Select GUID from UsersAndGroups where coalesce(UsersAndGroups.OwnerGroup, '') = '' and UsersAndGroups.IsAccGroup=0 and UsersAndGroups.IsGroup=0))";
                }
            }

            if (!string.IsNullOrEmpty(whereClause))
                return whereClause;
            else
                return string.Empty;
        }
    }
}
