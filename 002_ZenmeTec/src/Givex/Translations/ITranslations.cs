/*
 * Lists the localized texts for the Givex flow: error messages, one TXT_ name per TransactionType
 * member, receipt field labels and result texts. Each language supplies its own implementation of
 * these read-only properties.
 */
namespace ZenmeTec.Givex.Translations {
    public interface ITranslations {
        string ERR_TIMEDOUT { get; }
        string MSG_INVALID_RESPONSE { get; }
        string MSG_INTERNAL_ERROR { get; }

		string TXT_FORCEDREDEMPTION { get; }
		string TXT_SECUREBALANCE { get; }
		string TXT_CANCEL { get; }
		string TXT_ACTIVATE { get; }
		string TXT_REGISTER { get; }
		string TXT_INCREMENT { get; }

		string LBL_DATETIME { get; }
		string LBL_USER { get; }
		string LBL_CHECK { get; }
		string LBL_TRANSACTION { get; }
		string LBL_CARD { get; }
		string LBL_PIN { get; }
		string LBL_EXPIRY { get; }
		string LBL_BALANCE { get; }
		string LBL_AMOUNT_REDEEMED { get; }

		string TXT_APPROVED { get; }
		string TXT_DECLINED { get; }
		string TXT_THANKYOU { get; }
	}
}
