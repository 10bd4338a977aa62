using System;

/// <summary>
/// The events of a user's billing history (bit flags of ChangeFlag).
/// </summary>
[Flags]
public enum BillingEventTypes
{
    BL_ET_EverladingAccountsPrivelegeSet = 1,
    BL_ET_EverladingAccountsPrivelegeDel = 2,
    BL_ET_AccessPrivilegeUpd = 4,
    BL_ET_AccessPrivilegeDel = 8,
    BL_ET_AccessPrivilegeAdd = 16,
    BL_ET_GeneralInfoChanged = 32,
    BL_ET_CashAdded = 64,
    BL_ET_BalanceResetted = 128,
    BL_ET_EverladingAccountsPrivelegePartlyCostEditing = 256,
    BL_ET_ExternalCashAdded = 512,
    BL_ET_OfflineCashAdded = 1024
}

/// <summary>
/// Why a user's access is blocked.
/// </summary>
public enum BlockReason
{
    ByAdmin,
    ByPrepayed,
    ByIPAddress,
    ByMACAddress,
    ByDragon,
    ByNoTrafficFlag,
    ByOrange,
    ByCaption,
    ByPendingExists,
    BySwearLimitExceeded,
    ByExpiration
}
