using System;
using TrafInsp;

namespace TIPortal
{
    public class ClientUI
    {
        /// <summary>
        /// The attributes (e.g. Currency) of the user's tariff, null where there is none.
        /// </summary>
        public static string[] GetDBTariffAttr(string userGuid, string[] attributeNames)
        {
            return TIIdentity.Current.TIService().GetTariffAttributes(userGuid, attributeNames);
        }
    }

    public class CommonUtil
    {
        /// <summary>
        /// A time of the gateway's database (UTC) as local date and time text.
        /// </summary>
        public static string GetLocalDateTimeString(DateTime utcTime)
        {
            return DateTime.SpecifyKind(utcTime, DateTimeKind.Utc).ToLocalTime().ToString("G");
        }
    }
}
