/*
 * Supplies receipt and message text for Freebees transactions in French or English. For maps the
 * card language to one of two ITranslations structs whose properties each return a fixed string.
 * Labels mostly end with a colon and a space, so a value can be appended directly, as the receipt
 * code does with LBL_BALANCE followed by a formatted amount.
 */
using System;

using ZenmeTec.FreebeesLegacy.Client;

namespace ZenmeTec.FreebeesLegacy.Translations
{
	public static class Translation
	{
		public static ITranslations For(LanvaliaEftCardLanguage lang)
		{
			// VEL_ENG shares the default branch, so any language other than VEL_FRE, including
			// values outside the enum, yields English.
			switch (lang)
			{
				case LanvaliaEftCardLanguage.VEL_FRE: return new French();
				case LanvaliaEftCardLanguage.VEL_ENG: 
				default: return new English();
			}
		}
	}

	/// <summary>
	/// Stateless value type; returning it from For boxes it as ITranslations, and since every
	/// property is a constant, copies behave identically.
	/// </summary>
	public struct French : ITranslations
	{
		public string MSG_INVALIDRESPONSE { get { return "Erreur lors de la réception des données de Freebees"; } }
		public string LBL_GIFTCARD_ID { get { return "Carte cadeau Freebees: "; } }
		public string LBL_POINTCARD_ID { get { return "Carte Freebees: "; } }
		public string LBL_AUTHORIZATION { get { return "Autorisation: "; } }
		public string LBL_BALANCE { get { return "Solde: "; } }
		/// <summary>
		/// No colon here: the label is followed directly by the number, e.g. "Facture #1234".
		/// </summary>
		public string LBL_CHECK { get { return "Facture #"; } }

		public string TXT_APPROVED { get { return "Approuvée"; } }
		public string TXT_DECLINED { get { return "Refusée"; } }

		// Freebees Card
		public string TXT_CARDACTIVE { get { return "Carte active"; } }
		/// <summary>
		/// TXT_CARDACTIVE and TXT_CARDINACTIVE are plain status words with no trailing separator,
		/// unlike the LBL_ members.
		/// </summary>
		public string TXT_CARDINACTIVE { get { return "Carte inactive"; } }

		public string TXT_PURCHASE { get { return "Achat"; } }
		public string TXT_REFUND { get { return "Remboursement"; } }

		public string TXT_ACTIVATE { get { return "Activation"; } }

		public string TXT_LOAD { get { return "Ajouter fonds"; } }
		public string TXT_WITHDRAW { get { return "Retirer fonds"; } }

		public string TXT_VOID_PURCHASE { get { return "Annul. achat"; } }
		public string TXT_VOID_REFUND { get { return "Annul. remboursement"; } }

		public string TXT_VOID_ACTIVATE { get { return "Annul. activation"; } }

		public string TXT_VOID_LOAD { get { return "Annul. ajout fonds"; } }
		public string TXT_VOID_WITHDRAW { get { return "Annul. retire fonds"; } }

		// Post-Transaction Ballance
		public string LBL_EXCLUSIVE_ADDED { get { return "Exclusif reçu: "; } }
		public string LBL_EXCLUSIVE_USED { get { return "Exclusif utilisé: "; } }
		public string LBL_EXCLUSIVE_BALANCE { get { return "Solde exclusif: "; } }
		public string LBL_FREEBEES_ADDED { get { return "Freebees reçu: "; } }
		public string LBL_FREEBEES_USED { get { return "Freebees utilisé: "; } }
		public string LBL_FREEBEES_BALANCE { get { return "Solde Freebees: "; } }
		public string LBL_TOTAL_BALANCE { get { return "Total: "; } }
	}

	/// <summary>
	/// Mirrors French member for member; a property added to ITranslations has to be implemented in
	/// both structs for them to compile.
	/// </summary>
	public struct English : ITranslations
	{
		public string MSG_INVALIDRESPONSE { get { return "Error receiving data from Freebees"; } }

		public string LBL_GIFTCARD_ID { get { return "Freebees gift card: "; } }
		public string LBL_POINTCARD_ID { get { return "Freebees card: "; } }
		public string LBL_AUTHORIZATION { get { return "Authorization: "; } }
		public string LBL_BALANCE { get { return "Balance: "; } }
		/// <summary>
		/// Same pattern as the French label: no separator before the number.
		/// </summary>
		public string LBL_CHECK { get { return "Check #"; } }

		public string TXT_APPROVED { get { return "Approved"; } }
		public string TXT_DECLINED { get { return "Declined"; } }

		// Freebees Card
		public string TXT_CARDACTIVE { get { return "Active card"; } }
		public string TXT_CARDINACTIVE { get { return "Inactive card"; } }

		public string TXT_PURCHASE { get { return "Purchase"; } }
		public string TXT_REFUND { get { return "Refund"; } }

		public string TXT_ACTIVATE { get { return "Activation"; } }

		public string TXT_LOAD { get { return "Add funds"; } }
		public string TXT_WITHDRAW { get { return "Withdraw funds"; } }

		public string TXT_VOID_PURCHASE { get { return "Void purchase"; } }
		public string TXT_VOID_REFUND { get { return "Void refund"; } }

		public string TXT_VOID_ACTIVATE { get { return "Void activation"; } }

		public string TXT_VOID_LOAD { get { return "Void add funds"; } }
		public string TXT_VOID_WITHDRAW { get { return "Void withdraw"; } }

		// Post-Transaction Ballance
		public string LBL_EXCLUSIVE_ADDED { get { return "Exclusive added: "; } }
		public string LBL_EXCLUSIVE_USED { get { return "Exclusive spent: "; } }
		public string LBL_EXCLUSIVE_BALANCE { get { return "Exclusive balance: "; } }
		public string LBL_FREEBEES_ADDED { get { return "Freebees added: "; } }
		public string LBL_FREEBEES_USED { get { return "Freebees spent: "; } }
		public string LBL_FREEBEES_BALANCE { get { return "Freebees balance: "; } }
		public string LBL_TOTAL_BALANCE { get { return "Total: "; } }
	}
}
