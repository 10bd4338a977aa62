/*
 * Reformats an XML billing-statistics result for display and returns it as a string.
 * GetFormattedData loads the XML and first moves each Row's ChangeFlag attribute to the end of
 * that Row's attribute list. It then walks the Rows in document order: it rewrites times as local
 * strings, appends the tariff currency to money amounts, and collects BillState, BlockReason,
 * AddCash, Date1 and Date2 so that GetChangeFlag can turn the ChangeFlag bit mask into a localized
 * description. The currency is fetched per tariff GUID through TIPortal.ClientUI and reused while
 * consecutive rows share that GUID.
 */
using System;
using System.Xml;
using System.IO;


public class AdminBillingStatisticsDataFormatter
{
    string _userId;
    string _currentUser;
    TrafInsp.IPermissions _perm = TrafInsp.TIIdentity.Current.Permissions();

    public AdminBillingStatisticsDataFormatter()
    {
    }

    /// <summary>
    /// Only the direct children named Row of each top-level node are changed; other nodes and
    /// attributes pass through unchanged, and the edited document is returned through InnerXml.
    /// Malformed XML makes Load throw. A Row with no _GUID_GUID attribute fails, because
    /// GetNamedItem returns null before .Value is read.
    /// </summary>
    public string GetFormattedData(string xml)
    {
        TextReader txr = new StringReader(xml);
        XmlDocument doc = new XmlDocument();
        doc.Load(txr);

        foreach (XmlNode node in doc.ChildNodes)
        {
            foreach (XmlNode cnode in node)
            {
                if (cnode.Name != "Row") continue;
                // Appending an attribute that is already in the collection removes it and adds it
                // at the end, so ChangeFlag becomes the last attribute of its Row. The second pass
                // depends on this: it must read the values GetChangeFlag needs from the same Row
                // before it reaches ChangeFlag. The break stops the foreach right after the
                // collection changes.
                foreach (XmlAttribute attr in cnode.Attributes)
                {
                    if (attr.Name == "ChangeFlag")
                    {
                        cnode.Attributes.Append(attr);
                        break;
                    }
                }
            }
        }

        // These values are not reset per Row, so a Row whose attribute is missing or empty keeps
        // the value from an earlier Row. They are used only to build the ChangeFlag text.
        int blockReason = 0;
        int billState = 0;
        double addCash = 0.0;
        string date1 = "";
        string date2 = "";

        // prevGuid starts as null, so the first Row always triggers a currency lookup.
        string prevGuid = null;
        string curr = string.Empty;

        foreach (XmlNode node in doc.ChildNodes)
        {
            foreach (XmlNode cnode in node)
            {
                if (cnode.Name != "Row") continue;

                string guid = cnode.Attributes.GetNamedItem("_GUID_GUID").Value;
                // The lookup runs only when the GUID differs from the previous Row's. For example,
                // GUIDs A, A, B, A cause three calls.
                if (prevGuid != guid)
                {
                    curr = TIPortal.ClientUI.GetDBTariffAttr(guid, new string[] { "Currency" })[0];
                    prevGuid = guid;
                }

                foreach (XmlAttribute attr in cnode.Attributes)
                {
                    // Time has no empty check. An empty or unparsable value makes DateTime.Parse
                    // throw, and the whole call fails.
                    if (attr.Name == "Time")
                    {
                        attr.Value = TIPortal.CommonUtil.GetLocalDateTimeString(DateTime.Parse(attr.Value));
                    }

                    if (attr.Name == "BillState" && !string.IsNullOrEmpty(attr.Value))
                        billState = int.Parse(attr.Value);

                    if (attr.Name == "BlockReason" && !string.IsNullOrEmpty(attr.Value))
                        blockReason = int.Parse(attr.Value);

                    // When the text is not a number, TryParse sets addCash to 0 instead of
                    // throwing, unlike the integer fields, which use int.Parse.
                    if (attr.Name == "AddCash" && !string.IsNullOrEmpty(attr.Value))
                        double.TryParse(attr.Value, out addCash);

                    if (attr.Name == "Date1" && !string.IsNullOrEmpty(attr.Value))
                        date1 = attr.Value;

                    if (attr.Name == "Date2" && !string.IsNullOrEmpty(attr.Value))
                        date2 = attr.Value;

                    // Balance, Cash and MoneyTraffic share one pattern: parse the value, format it
                    // with the resource currency format, then append a space and the current
                    // tariff currency. Empty values stay empty, and a non-numeric value throws.
                    if (attr.Name == "Balance" && !string.IsNullOrEmpty(attr.Value))
                    {
                        double v = double.Parse(attr.Value);
                        attr.Value = v.ToString(Resources.tiportal.CurFormatString) + " " + curr;
                    }

                    if (attr.Name == "Cash" && !string.IsNullOrEmpty(attr.Value))
                    {
                        double v = double.Parse(attr.Value);
                        attr.Value = v.ToString(Resources.tiportal.CurFormatString) + " " + curr;
                    }

                    if (attr.Name == "MoneyTraffic" && !string.IsNullOrEmpty(attr.Value))
                    {
                        double v = double.Parse(attr.Value);
                        attr.Value = v.ToString(Resources.tiportal.CurFormatString) + " " + curr;
                    }

                    // MoneyTime blanks zero, negative and empty values and shows only positive
                    // amounts. For example, 0 becomes an empty string, while 12.5 becomes the
                    // formatted amount plus the currency.
                    if (attr.Name == "MoneyTime")
                    {
                        if (!string.IsNullOrEmpty(attr.Value))
                        {
                            double v = double.Parse(attr.Value);
                            if (v > 0)
                                attr.Value = v.ToString(Resources.tiportal.CurFormatString) + " " + curr;
                            else
                                attr.Value = string.Empty;
                        }
                        else
                            attr.Value = string.Empty;
                    }



                    // ChangeFlag was moved to the end of the Row, so this Row's BillState,
                    // BlockReason, AddCash and dates have already been read when this runs.
                    if (attr.Name == "ChangeFlag" && !string.IsNullOrEmpty(attr.Value))
                    {
                        attr.Value = GetChangeFlag(int.Parse(attr.Value), blockReason, billState, _currentUser, addCash, date1, date2);
                    }

                    if (attr.Name == "AdminNote" && !string.IsNullOrEmpty(attr.Value))
                    {
                        // Only one leading exclamation mark is removed: "!!note" becomes "!note".
                        if (attr.Value.StartsWith("!"))
                            attr.Value = attr.Value.Substring(1);
                    }
                }
            }
        }

        return doc.InnerXml;
    }

    /// <summary>
    /// Reduces the event bit mask to a single event type, then maps that type to a resource text,
    /// which some cases refine or extend with row values. The result is an empty string when no
    /// tested flag matches or when the chosen type has no case.
    /// </summary>
    private static string GetChangeFlag(int eventType, int blockReason, int billState, string currentUser, double addCash, string date1, string date2)
    {
        int index = 0;
        string result = "";

        // A flag counts only when all of its bits are set in eventType. The chain is a priority
        // order in which the first match wins, so a mask carrying both the ExternalCashAdded and
        // CashAdded bits reports ExternalCashAdded. If nothing matches, index stays 0.
        if ((eventType & (int)BillingEventTypes.BL_ET_ExternalCashAdded) == (int)BillingEventTypes.BL_ET_ExternalCashAdded)
            index = (int)BillingEventTypes.BL_ET_ExternalCashAdded;
        else
            if ((eventType & (int)BillingEventTypes.BL_ET_OfflineCashAdded) == (int)BillingEventTypes.BL_ET_OfflineCashAdded)
                index = (int)BillingEventTypes.BL_ET_OfflineCashAdded;
            else
                if ((eventType & (int)BillingEventTypes.BL_ET_EverladingAccountsPrivelegePartlyCostEditing) == (int)BillingEventTypes.BL_ET_EverladingAccountsPrivelegePartlyCostEditing)
                    index = (int)BillingEventTypes.BL_ET_EverladingAccountsPrivelegePartlyCostEditing;
                else
                    if ((eventType & (int)BillingEventTypes.BL_ET_BalanceResetted) == (int)BillingEventTypes.BL_ET_BalanceResetted)
                        index = (int)BillingEventTypes.BL_ET_BalanceResetted;
                    else
                        if ((eventType & (int)BillingEventTypes.BL_ET_CashAdded) == (int)BillingEventTypes.BL_ET_CashAdded)
                            index = (int)BillingEventTypes.BL_ET_CashAdded;
                        else
                            if ((eventType & (int)BillingEventTypes.BL_ET_EverladingAccountsPrivelegeSet) == (int)BillingEventTypes.BL_ET_EverladingAccountsPrivelegeSet)
                                index = (int)BillingEventTypes.BL_ET_EverladingAccountsPrivelegeSet;
                            else
                                if ((eventType & (int)BillingEventTypes.BL_ET_EverladingAccountsPrivelegeDel) == (int)BillingEventTypes.BL_ET_EverladingAccountsPrivelegeDel)
                                    index = (int)BillingEventTypes.BL_ET_EverladingAccountsPrivelegeDel;
                                else
                                    if ((eventType & (int)BillingEventTypes.BL_ET_GeneralInfoChanged) == (int)BillingEventTypes.BL_ET_GeneralInfoChanged)
                                        index = (int)BillingEventTypes.BL_ET_GeneralInfoChanged;
                                    else
                                        if ((eventType & (int)BillingEventTypes.BL_ET_AccessPrivilegeUpd) == (int)BillingEventTypes.BL_ET_AccessPrivilegeUpd)
                                            index = (int)BillingEventTypes.BL_ET_AccessPrivilegeUpd;
                                        else
                                            if ((eventType & (int)BillingEventTypes.BL_ET_AccessPrivilegeDel) == (int)BillingEventTypes.BL_ET_AccessPrivilegeDel)
                                                index = (int)BillingEventTypes.BL_ET_AccessPrivilegeDel;
                                            else
                                                if ((eventType & (int)BillingEventTypes.BL_ET_AccessPrivilegeAdd) == (int)BillingEventTypes.BL_ET_AccessPrivilegeAdd)
                                                    index = (int)BillingEventTypes.BL_ET_AccessPrivilegeAdd;


        switch (index)
        {
            case (int)BillingEventTypes.BL_ET_EverladingAccountsPrivelegeSet: result = Resources.tiportal.Rep_EventTypeInfo1; break;
            case (int)BillingEventTypes.BL_ET_EverladingAccountsPrivelegeDel: result = Resources.tiportal.Rep_EventTypeInfo2; break;
            // The generic text is kept only when billState is not 0, 1 or 2.
            case (int)BillingEventTypes.BL_ET_AccessPrivilegeUpd:
                result = Resources.tiportal.Rep_EventTypeInfo3;
                switch (billState)
                {
                    case 0: result = Resources.tiportal.Rep_BillStateInfo0; break;
                    case 1: result = Resources.tiportal.Rep_BillStateInfo1; break;
                    case 2: result = Resources.tiportal.Rep_BillStateInfo2; break;
                } 
                break;
            case (int)BillingEventTypes.BL_ET_AccessPrivilegeDel: result = Resources.tiportal.Rep_EventTypeInfo4; break;
            // A known blockReason replaces the generic text with that reason's text. Any other
            // value keeps Rep_EventTypeInfo5.
            case (int)BillingEventTypes.BL_ET_AccessPrivilegeAdd:
                result = Resources.tiportal.Rep_EventTypeInfo5;
                switch (blockReason)
                {
                    case (int)BlockReason.ByAdmin: result = Resources.tiportal.UserDefault_BlockReasonInfo0; break;
                    case (int)BlockReason.ByPrepayed: result = Resources.tiportal.UserDefault_BlockReasonInfo1; break;

                    case (int)BlockReason.ByIPAddress: result = Resources.tiportal.UserDefault_BlockReasonInfo2; break;
                    case (int)BlockReason.ByMACAddress: result = Resources.tiportal.UserDefault_BlockReasonInfo3; break;
                    case (int)BlockReason.ByDragon: result = Resources.tiportal.UserDefault_BlockReasonInfo4; break;
                    case (int)BlockReason.ByNoTrafficFlag: result = Resources.tiportal.UserDefault_BlockReasonInfo5; break;
                    case (int)BlockReason.ByOrange: result = Resources.tiportal.UserDefault_BlockReasonInfo6; break;
                    case (int)BlockReason.ByCaption: result = Resources.tiportal.UserDefault_BlockReasonInfo7; break;
                    case (int)BlockReason.ByPendingExists: result = Resources.tiportal.UserDefault_BlockReasonInfo8; break;
                    case (int)BlockReason.BySwearLimitExceeded: result = Resources.tiportal.UserDefault_BlockReasonInfo9; break;
                    case (int)BlockReason.ByExpiration: result = Resources.tiportal.UserDefault_BlockReasonInfo10; break;
                }
                break;
            // Unlike the other cases, the amount is always appended, so an addCash of 0 still
            // prints a formatted zero before currentUser.
            case (int)BillingEventTypes.BL_ET_GeneralInfoChanged: result = Resources.tiportal.Rep_EventTypeInfo6; result += ": " + addCash.ToString(Resources.tiportal.CurFormatString) + " " + currentUser; break;
            case (int)BillingEventTypes.BL_ET_CashAdded:
                result = Resources.tiportal.Rep_EventTypeInfo7; break;
            case (int)BillingEventTypes.BL_ET_BalanceResetted: 
                // Each date is optional. A value that DateTime.Parse rejects is swallowed by its
                // catch and left out, and a date with a year of 1899 or earlier is also left out.
                // ToLocalTime treats a value parsed without zone information as UTC before
                // converting it.
                result = Resources.tiportal.Rep_EventTypeInfo8;
                try
                {
                    DateTime dt1 = DateTime.Parse(date1);
                    if (dt1.Year > 1899)
                        result = result + "От - " + dt1.ToLocalTime().ToShortDateString();
                }
                catch
                {
                }
                try
                {
                    DateTime dt2 = DateTime.Parse(date2);
                    if (dt2.Year > 1899)
                        result = result + "До - " + dt2.ToLocalTime().ToShortDateString();
                }
                catch
                {
                }
                break;
            case (int)BillingEventTypes.BL_ET_OfflineCashAdded: result = Resources.tiportal.Rep_EventTypeInfo11; break;
            case (int)BillingEventTypes.BL_ET_ExternalCashAdded: result = Resources.tiportal.Rep_EventTypeInfo10; break;
        }
        return result;
    }
}
