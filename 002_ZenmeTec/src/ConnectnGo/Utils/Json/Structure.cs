/*
 * Property bags for JSON payloads, with no logic of their own. Transaction embeds one Sale, and
 * Account holds a string-keyed map of Addons. Both carry their own Success flag and Error text.
 */
using System.Collections.Generic;

namespace ZenmeTec.ConnectnGo.Utils.Json;

/// <summary>
/// Amount, Tip, Void and Amount_Paid are integers, while Created_At stays a string, so any date
/// handling is left to the reader.
/// </summary>
public class Sale
{
    public int Id { get; set; }
    public string Terminal_Number { get; set; }
    public string Invoice_Number { get; set; }
    public int Amount { get; set; }
    public int Tip { get; set; }
    public int Void { get; set; }
    public string Status { get; set; }
    public int Amount_Paid { get; set; }
    public string Created_At { get; set; }
}
/// <summary>
/// Nearly every field here is a string, including MaxOpenLoopOfflineAmount and the sector and block
/// values, so numeric use needs parsing first.
/// </summary>
public class Transaction
{
    public bool Success { get; set; }
    public string Access_Token { get; set; }
    public string User_Id { get; set; }
    public string Seller_Id { get; set; }
    public string Seller_Name { get; set; }
    public string Vendor_Id { get; set; }
    public string Vendor_Name { get; set; }
    public string MaxOpenLoopOfflineAmount { get; set; }
    public string Chip_Support_Name { get; set; }
    public string Id_Event { get; set; }
    public string Pos_Sector { get; set; }
    public string Pos_Block { get; set; }
    public string Pos_Key { get; set; }
    public string Ac_Key { get; set; }
    public string Ac_Sector { get; set; }
    public string Key_A { get; set; }
    public string Ac_Block { get; set; }
    public string Id_Access_Point { get; set; }
    public string Username { get; set; }
    public string Name { get; set; }
    public string Ticket_Picture_Base_Path { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Photo { get; set; }
    public string Error { get; set; }
    public Sale Sale { get; set; }
}

public class Addons
{
    public string Name { get; set; }
    public string Value { get; set; }

}
/// <summary>
/// Balance and Discount are strings here, unlike the integer amounts on Sale.
/// </summary>
public class Account
{
    public bool Success { get; set; }
    public string Access_Token { get; set; }
    public string Firstname { get; set; }
    public string Lastname { get; set; }
    public string Photo { get; set; }
    public string Discount { get; set; }
    public string Balance { get; set; }
    public string Invoice_Id { get; set; }
    public string Pos_Transaction_Id { get; set; }
    public string Addon_Transaction_Id { get; set; }
    public string Message { get; set; }
    public string Error { get; set; }
    /// <summary>
    /// Keys follow the default case-sensitive string comparison, and each maps to one Name and
    /// Value pair.
    /// </summary>
    public Dictionary<string, Addons> Addons { get; set; }
}
