namespace ZenmeTec;

/// <summary>
/// 0–1 mean approved (1 is partial), 10–18 are declines and errors, and 30 and up are terminal or
/// parameter conditions. Keep the existing numbers.
/// </summary>
public enum LanvaliaEftTransactionStatus
{
  Approved = 0,
  Partial_Approved = 1,
  Declined_By_Acquirer = 10, // 0x0000000A
  Communication_Error = 11, // 0x0000000B
  Cancelled_By_User = 12, // 0x0000000C
  Timed_Out_On_User_Input = 13, // 0x0000000D
  Transaction_Not_Completed = 14, // 0x0000000E
  Batch_Empty = 15, // 0x0000000F
  Declined_By_Merchant = 16, // 0x00000010
  Record_Not_Found = 17, // 0x00000011
  Transaction_Already_Voided = 18, // 0x00000012
  Invalid_Ecr_Parameter = 30, // 0x0000001E
  Battery_Low = 31, // 0x0000001F
}
