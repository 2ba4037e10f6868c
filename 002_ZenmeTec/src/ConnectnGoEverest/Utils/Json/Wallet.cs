/*
 * Describes a wallet as read through Newtonsoft.Json. Wallet links an account, an avatar, tickets
 * and three balance lists (cashless amounts, pre-purchase items and benefits), and small Type
 * records name each kind. Pre-purchase items and benefits point to external products or categories
 * whose EngineType can report whether its name starts with a fixed prefix.
 */
using Newtonsoft.Json;
using System;

namespace ZenmeTec.ConnectnGoEverest.Utils.Json
{
    public class Wallet
    {
        public int Wallet_Id { get; set; }
        /// <summary>
        /// Type here is the Type class declared in this namespace, not System.Type, because members
        /// of the enclosing namespace are looked up before the using directives.
        /// </summary>
        public Type Wallet_Type { get; set; }
        public string UID { get; set; }
        public Account Account { get; set; }
        public Avatar Avatar { get; set; }
        public Tickets[] Tickets { get; set; }
        public Cashless[] Cashless { get; set; }
        public PrePurchaseItems[] PrePurchaseItems { get; set; }
        public Benefits[] Benefits { get; set; }       
    }

    public class Avatar
    {
        public int Id { get; set; }
        public bool Active { get; set; }
        public string Picture { get; set; }
    }

    public class Tickets
    {
        public uint Id { get; set; }
        public Type Ticket_Type { get; set; }
    }

    public class Type
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class EngineType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Lower-cases Name and tests for the fixed prefix only at its start, so a null Name gives
        /// false and so does a name with the prefix only in the middle.
        /// </summary>
        public bool IsLanvalia()
        {
            return this.Name?.ToLower().StartsWith("lanvalia") ?? false;
        }
    }

    public class Cashless
    {
        public double Balance { get; set; }
        public Type Cashless_Type { get; set; }
    }

    public class PrePurchaseItems
    {
        public bool Unlimited { get; set; }
        public int Balance { get; set; }
        public Ppi_Type PrePurchaseItem_Type { get; set; }
    }

    public class Ppi_Type
    {
        public int Id { get; set; }
        public string External_Id { get; set; }
        public string Name { get; set; }
        public EngineType ProductEngine { get; set; }
    }

    public class ExternalCategory
    {
        public int Id { get; set; }
        public string External_Id { get; set; }
        public string Name { get; set; }
        public EngineType ProductEngine { get; set; }
    }

    public class Benefits
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Discount Discount { get; set; }
        public Ppi_Type[] External_Products { get; set; }
        public ExternalCategory[] External_Categories { get; set; }
        public int Balance { get; set; }
        public bool Unlimited { get; set; }
    }
}
