namespace TInsp.Portal.Common.Traffic
{
    /// <summary>
    /// The period that one row of a traffic-over-time report covers.
    /// </summary>
    public enum GroupingType
    {
        Hour,
        Day,
        Month
    }

    public class TrafTimeCommon
    {
        /// <summary>
        /// The titles of the value columns: received, sent, cache, mail, accrued.
        /// </summary>
        public static string[] ColumnLabels
        {
            get
            {
                return new string[] { Resources.tiportal.Rep_RxTitle, Resources.tiportal.Rep_TxTitle,
                    Resources.tiportal.Rep_CacheTitle, Resources.tiportal.Rep_MailTitle, Resources.tiportal.Rep_AccruedTitle };
            }
        }
    }
}
