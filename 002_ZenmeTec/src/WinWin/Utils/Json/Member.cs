/*
 * A property-only class for a member record: contact details, spouse data, loyalty balances and
 * totals, with no behaviour of its own. Dates and times are kept as unparsed strings, and
 * FamilyCount is a string too, so any number or date handling falls to the caller. The nested enum
 * gives the search modes explicit numeric values.
 */
using System;

namespace ZenmeTec.WinWin.Utils.Json
{
    public class Member
    {
        /// <summary>
        /// How the POS searches a member (request.SearchType, as LanvaliaSearchType).
        /// </summary>
        public enum enumSearchType
        {
            /// <summary>
            /// Numbering starts at 1, so the default value 0 of an uninitialized enumSearchType
            /// matches no named mode.
            /// </summary>
            BY_NUMBER = 1,
            BY_TELEPHONE = 2,
            BY_EMAIL = 3
        }

        public int Id { get; set; }
        public int MerchantId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Title { get; set; }
        public Boolean Active { get; set; }
        public string Language { get; set; }
        public string ExternalMemberId { get; set; }
        public string CreationTime { get; set; }
        public string LastModifiedDate { get; set; }
        public int EmployeeId { get; set; }
        public int BranchId { get; set; }
        public string Number { get; set; }
        public string Address { get; set; }
        public string Appartment { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string PostalCode { get; set; }
        public string Email { get; set; }
        public string Telephone { get; set; }
        public string TelephoneText { get; set; }
        public string Cellphone { get; set; }
        public string CellphoneText { get; set; }
        public Boolean EmailActive { get; set; }
        public string SpouseFirstName { get; set; }
        public string SpouseLastName { get; set; }
        public string SpouseEmail { get; set; }
        public string FamilyCount { get; set; }
        public string BirthdayDate { get; set; }
        public string WeddingDate { get; set; }
        public string SpouseBirthdayDate { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Point and Cash are doubles, so balances can be fractional, while TopAmount below is an
        /// int even though TotalAmount is a double.
        /// </summary>
        public double Point { get; set; }
        public double Cash { get; set; }
        public int ReferredBy { get; set; }
        public Boolean HasReferred { get; set; }
        public Boolean EmailHasBounce { get; set; }
        public Boolean LastEmailHasBounce { get; set; }
        public Boolean EmailInvalid { get; set; }
        public string LastOrderTime { get; set; }
        public string FirstRewardTime { get; set; }
        public string LastRewardTime { get; set; }
        public double TotalAmount { get; set; }
        public int TotalTransaction { get; set; }
        public int TopAmount { get; set; }
        public int TopTransaction { get; set; }
        public string FullTextData { get; set; }
        public Boolean CreatedByMerchant { get; set; }
        public string I18n { get; set; }

        /// <summary>
        /// The same Error field as the Errors class, so a single Member object can hold either
        /// member data or an error text.
        /// </summary>
        public string Error { get; set; }
    }
}
