/*
 * Builds the text frames sent to a payment terminal and turns its numeric reply codes into display
 * text, with language 0 giving English and 1 French. Each EFT_ and Admin_ builder picks a layout
 * from request.DeviceModel (8, 9 or 16), separates fields with ASCII 28 (file separator) and, on
 * models 9 and 16, ends the frame with ASCII 4 (end of transmission); a builder returns an empty
 * string for a model it does not handle. Frames go out through WriteDataP400Pospad and replies
 * come back through ReadDataP400Pospad, both using the TcpClient when request.CommunicationType is
 * 1 and the SerialPort otherwise. SendTerminalInitialization chains these steps: it writes the
 * initialization frame, reads until reply bytes arrive, and counts a decoded status of 099 as
 * success. The lookup helpers log to activeLogPath and fall back to a fixed text on error, while
 * the I/O helpers log to request.LogPath.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace ZenmeTec
{
	public partial class EftMonerisCANProcess : EftProcessTools
	{
		/// <summary>
		/// Maps a numeric terminal status to a message in the chosen language. Codes 0 and 10 to 39
		/// are listed, plus 95; any other number gives the language's unknown-status text.
		/// </summary>
		private string GetMessageFromTransactionStatus(int language, string transactionStatus)
		{
			string result = "";
			// The text is parsed to an int before the lookup, so leading zeros do not matter:
			// "010" and "10" both become 10 and give DECLINED.
			int status = Convert.ToInt32(transactionStatus);
			try
			{
				switch (language)
				{
					case 0:
						switch (status)
						{
							case 0:
								result = "APPROVED";
								break;
							case 34:
								result = "APPLICATION BLOCKED";
								break;
							case 13:
								result = "CANCELLED BY USER";
								break;
							case 33:
								result = "CARD BLOCKED";
								break;
							case 16:
								result = "CARD REMOVED";
								break;
							case 17:
								result = "CHIP MALFUNCTION";
								break;
							case 12:
								result = "COMMUNICATION ERROR";
								break;
							case 22:
								result = "CONTROLLER REVERSAL";
								break;
							case 10:
								result = "DECLINED";
								break;
							case 18:
								result = "DECLINED BY CARD OFFLINE";
								break;
							case 11:
								result = "DECLINED BY CARD ONLINE";
								break;
							case 37:
								result = "DEFAULT CLERK ID";
								break;
							case 32:
								result = "INVALID ECR PARAMETER";
								break;
							case 36:
								result = "INVALID TENDER TYPE";
								break;
							case 21:
								result = "MAC REVERSAL";
								break;
							case 19:
								result = "NOT COMPLETED CARD REMOVED";
								break;
							case 23:
								result = "PARTIAL APPROVAL CANCELLED";
								break;
							case 39:
								result = "PASSWORD LOCKED";
								break;
							case 38:
								result = "RATE LOOKUP FAILED";
								break;
							case 35:
								result = "REFUND LIMIT EXCEEDED";
								break;
							case 20:
								result = "SYSTEM PROBLEM";
								break;
							case 95:
								result = "TERMINAL NOT IDLE";
								break;
							case 14:
								result = "TIMED OUT ON USER INPUT";
								break;
							case 31:
								result = "TRANSACTION NOT ALLOWED";
								break;
							case 15:
								result = "TRANSACTION NOT COMPLETED";
								break;
							case 30:
								result = "TRANSACTION NON SUPPORTED";
								break;
							default:
								result = "UNKNOWN STATUS";
								break;
						}
						break;
					case 1:
						switch (status)
						{
							case 0:
								result = "APPROUVEE";
								break;
							case 34:
								result = "APPLICATION BLOQUEE";
								break;
							case 13:
								result = "ANNULEE PAR L'USAGER";
								break;
							case 33:
								result = "CARTE BLOQUEE";
								break;
							case 16:
								result = "CARTE RETIREE";
								break;
							case 17:
								result = "DEFAILLANCE DE LA PUCE";
								break;
							case 12:
								result = "ERREUR DE COMMUNICATION";
								break;
							case 22:
								result = "RENVERSEMENT DU CONTROLEUR";
								break;
							case 10:
								result = "REFUSEE";
								break;
							case 18:
								result = "REFUSEE PAR LA CARTE HORS LIGNE";
								break;
							case 11:
								result = "REFUSEE PAR LA CARTE EN LIGNE";
								break;
							case 37:
								result = "CODE CAISSIER PAR DEFAUT";
								break;
							case 32:
								result = "MAUVAIS PARAMETRE ECR";
								break;
							case 36:
								result = "TYPE DE CARTE INVALIDE";
								break;
							case 21:
								result = "RENVERSEMENT DU MAC";
								break;
							case 19:
								result = "NON COMPLETE CARTE RETIREE";
								break;
							case 23:
								result = "APPROBATION PARTIELLE ANNULEE";
								break;
							case 39:
								result = "MOT DE PASSE VERROUILLE";
								break;
							case 38:
								result = "ECHEC DE LA RECHERCHE";
								break;
							case 35:
								result = "LIMITE DE REMBOURSEMENT DEPASSEE";
								break;
							case 20:
								result = "PROBLEME SYSTEME";
								break;
							case 95:
								result = "TERMINAL NON DISPONIBLE";
								break;
							case 14:
								result = "DELAI DE TEMPS DEPASSE SUR LA SAISIE PAR L'UTILISATEUR";
								break;
							case 31:
								result = "TRANSACTION NON PERMISE";
								break;
							case 15:
								result = "TRANSACTION NON COMPLETEE";
								break;
							case 30:
								result = "TRANSACTION NON SUPPORTEE";
								break;
							default:
								result = "STATUT INCONNU";
								break;
						}
						break;
				}
			}
			catch (Exception ex)
			{
				// The raw status text goes into the log line so the failing value can be seen, and
				// the caller then gets the English unknown-status text whatever language was asked
				// for.
				EftProcessTools.LogToFile("***Erreur avec " + transactionStatus + ": " + ex.ToString(), this.activeLogPath);
				result = "UNKNOWN STATUS";
			}
			return result;
		}

		/// <summary>
		/// Gives the transaction name for a code, keyed first by device model because each model
		/// numbers its transactions differently. For example, a refund is 3 on model 8 but 4 on
		/// models 9 and 16, the same codes that EFT_Refund writes for those models.
		/// </summary>
		private string GetTransactionDescriptionFromCode(int language, string transactionCode, int deviceModel)
		{
			string result = "";
			int code = Convert.ToInt32(transactionCode);
			try
			{
				// A device model other than 8, 9 or 16 gives "PURCHASE" without looking at the
				// language or the code.
				switch (deviceModel)
				{
					case 8:
						switch (language)
						{
							case 0:
								switch (code)
								{
									case 0:
										result = "PURCHASE";
										break;
									case 3:
										result = "REFUND";
										break;
									case 5:
										result = "PURCHASE CORRECTION";
										break;
									// On model 8, codes 5 and 30 both give the purchase correction
									// text.
									case 30:
										result = "PURCHASE CORRECTION";
										break;
									case 6:
										result = "REFUND CORRECTION";
										break;
									// An unlisted code is shown as a purchase, not as an unknown
									// transaction, on every model and in both languages.
									default:
										result = "PURCHASE";
										break;
								}
								break;
							case 1:
								switch (code)
								{
									case 0:
										result = "ACHAT";
										break;
									case 3:
										result = "REMISE D'ACHAT";
										break;
									case 5:
										result = "CORRECTION D'ACHAT";
										break;
									case 30:
										result = "CORRECTION D'ACHAT";
										break;
									case 6:
										result = "CORRECTION DE REMISE";
										break;
									default:
										result = "ACHAT";
										break;
								}
								break;
							// A language other than 0 or 1 falls back to the English "PURCHASE".
							default:
								result = "PURCHASE";
								break;
						}
						break;
					case 9:
						switch (language)
						{
							case 0:
								switch (code)
								{
									case 0:
										result = "PURCHASE";
										break;
									case 4:
										result = "REFUND";
										break;
									case 11:
										result = "PURCHASE CORRECTION";
										break;
									case 12:
										result = "REFUND CORRECTION";
										break;
									default:
										result = "PURCHASE";
										break;
								}
								break;
							case 1:
								switch (code)
								{
									case 0:
										result = "ACHAT";
										break;
									case 4:
										result = "REMISE D'ACHAT";
										break;
									case 11:
										result = "CORRECTION D'ACHAT";
										break;
									case 12:
										result = "CORRECTION DE REMISE";
										break;
									default:
										result = "ACHAT";
										break;
								}
								break;
							default:
								result = "PURCHASE";
								break;
						}
						break;
					case 16:
						switch (language)
						{
							case 0:
								switch (code)
								{
									case 0:
										result = "PURCHASE";
										break;
									case 4:
										result = "REFUND";
										break;
									case 11:
										result = "PURCHASE VOID";
										break;
									case 12:
										result = "REFUND VOID";
										break;
									// Codes 58 and 65 are listed only for model 16, matching the
									// codes written by EFT_GetReceipt and by the model 9 and 16
									// branch of EFT_Close_Batch.
									case 58:
										result = "GET RECEIPT";
										break;
									case 65:
										result = "BATCH CLOSE";
										break;
									default:
										result = "PURCHASE";
										break;
								}
								break;
							case 1:
								switch (code)
								{
									case 0:
										result = "ACHAT";
										break;
									case 4:
										result = "REMISE D'ACHAT";
										break;
									case 11:
										result = "CORRECTION D'ACHAT";
										break;
									case 12:
										result = "CORRECTION DE REMISE";
										break;
									case 58:
										result = "OBTENIR UN RECU";
										break;
									case 65:
										result = "BATCH CLOSE";
										break;
									default:
										result = "ACHAT";
										break;
								}
								break;
							default:
								result = "PURCHASE";
								break;
						}
						break;
					default:
						result = "PURCHASE";
						break;
				}
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("***Erreur avec " + transactionCode + ": " + ex.ToString(), this.activeLogPath);
				result = "PURCHASE";
			}
			return result;
		}

		/// <summary>
		/// Has the signature of a RemoteCertificateValidationCallback. It accepts the server only
		/// when SslPolicyErrors is None, so a name mismatch, a chain error or a missing certificate
		/// rejects the connection.
		/// </summary>
		private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			bool result;
			if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Maps card type codes 0 to 12 to a name. Brand names are the same in both languages, and
		/// an unlisted code or an unknown language gives "UNKNOWN", or "INCONNU" in French.
		/// </summary>
		private string GetCustomerCardFromCode(int language, string transactionCode)
		{
			string result = "";
			int code = Convert.ToInt32(transactionCode);
			try
			{
				switch (language)
				{
					case 0:
						switch (code)
						{
							case 0:
								result = "DEBIT";
								break;
							case 1:
								result = "VISA";
								break;
							case 2:
								result = "MASTERCARD";
								break;
							case 3:
								result = "AMERICAN EXPRESS";
								break;
							case 4:
								result = "DINERS CLUB";
								break;
							case 5:
								result = "DISCOVER CARD";
								break;
							case 6:
								result = "JCB";
								break;
							case 7:
								result = "UNION PAY CARD";
								break;
							case 8:
								result = "CREDIT CARD";
								break;
							case 9:
								result = "GIFT CARD";
								break;
							case 10:
								result = "CASH";
								break;
							case 11:
								result = "EBT FOOD STAMP";
								break;
							case 12:
								result = "EBT CASH BENEFIT";
								break;
							default:
								result = "UNKNOWN";
								break;
						}
						break;
					case 1:
						switch (code)
						{
							case 0:
								result = "DEBIT";
								break;
							case 1:
								result = "VISA";
								break;
							case 2:
								result = "MASTERCARD";
								break;
							case 3:
								result = "AMERICAN EXPRESS";
								break;
							case 4:
								result = "DINERS CLUB";
								break;
							case 5:
								result = "CARTE DISCOVER";
								break;
							case 6:
								result = "JCB";
								break;
							case 7:
								result = "CARTE UNION PAY";
								break;
							case 8:
								result = "CARTE DE CREDIT";
								break;
							case 9:
								result = "CARTE CADEAU";
								break;
							case 10:
								result = "COMPTANT";
								break;
							case 11:
								result = "EBT FOOD STAMP";
								break;
							case 12:
								result = "EBT CASH BENEFIT";
								break;
							default:
								result = "INCONNU";
								break;
						}
						break;
					default:
						result = "UNKNOWN";
						break;
				}
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("***Erreur avec " + transactionCode + ": " + ex.ToString(), this.activeLogPath);
				result = "UNKNOWN";
			}
			return result;
		}

		/// <summary>
		/// Uses exact string comparison, so only the two-character codes 00, 01, 08, 10 and 77
		/// count as approved; "0" or " 00" gives false. The approved set must match the one in
		/// GetDescTransactionStatusFromIsoCode, or the flag and the shown text will disagree.
		/// </summary>
		private bool IsApprovedFromIsoCode(string transactionStatus)
		{
			bool result = false;
			try
			{
				if (transactionStatus == "00" || transactionStatus == "01" || transactionStatus == "08" || transactionStatus == "10" || transactionStatus == "77")
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("***Erreur avec " + transactionStatus + ": " + ex.ToString(), this.activeLogPath);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Sorts a two-character host code into one of three texts: the five approved codes give
		/// the thank-you text, 12, 41, 51, 55 and 75 give the not-approved text, and every other
		/// code, including 52 and 63, gives the not-completed text.
		/// </summary>
		private string GetDescTransactionStatusFromIsoCode(int language, string transactionStatus)
		{
			string result = "";
			try
			{
				switch (language)
				{
					case 0:
						switch (transactionStatus)
						{
							case "00":
								result = "APPROVED - THANK YOU";
								break;
							case "01":
								result = "APPROVED - THANK YOU";
								break;
							case "08":
								result = "APPROVED - THANK YOU";
								break;
							case "10":
								result = "APPROVED - THANK YOU";
								break;
							case "77":
								result = "APPROVED - THANK YOU";
								break;
							case "12":
								result = "TRANSACTION NOT APPROVED";
								break;
							case "41":
								result = "TRANSACTION NOT APPROVED";
								break;
							case "51":
								result = "TRANSACTION NOT APPROVED";
								break;
							case "55":
								result = "TRANSACTION NOT APPROVED";
								break;
							case "75":
								result = "TRANSACTION NOT APPROVED";
								break;
							case "52":
								result = "TRANSACTION NOT COMPLETED";
								break;
							case "63":
								result = "TRANSACTION NOT COMPLETED";
								break;
							default:
								result = "TRANSACTION NOT COMPLETED";
								break;
						}
						break;
					case 1:
						switch (transactionStatus)
						{
							case "00":
								result = "APPROUVEE - MERCI";
								break;
							case "01":
								result = "APPROUVEE - MERCI";
								break;
							case "08":
								result = "APPROUVEE - MERCI";
								break;
							case "10":
								result = "APPROUVEE - MERCI";
								break;
							case "77":
								result = "APPROUVEE - MERCI";
								break;
							case "12":
								result = "OPERATION REFUSEE";
								break;
							case "41":
								result = "OPERATION REFUSEE";
								break;
							case "51":
								result = "OPERATION REFUSEE";
								break;
							case "55":
								result = "OPERATION REFUSEE";
								break;
							case "75":
								result = "OPERATION REFUSEE";
								break;
							case "52":
								result = "OPERATION NON COMPLETEE";
								break;
							case "63":
								result = "OPERATION NON COMPLETEE";
								break;
							default:
								result = "OPERATION NON COMPLETEE";
								break;
						}
						break;
					// Any language other than 0 or 1 gets the English not-completed text, even for
					// an approved code.
					default:
						result = "TRANSACTION NOT COMPLETED";
						break;
				}
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("***Erreur avec " + transactionStatus + ": " + ex.ToString(), this.activeLogPath);
				result = "TRANSACTION NOT COMPLETED";
			}
			return result;
		}

		/// <summary>
		/// Maps account type codes 0 to 2 to names in the chosen language. A language other than 0
		/// or 1 gives "SAVINGS" for any code.
		/// </summary>
		private string GetAccountTypeFromCode(int language, string accountType)
		{
			string result = "";
			int code = Convert.ToInt32(accountType);
			try
			{
				switch (language)
				{
					case 0:
						switch (code)
						{
							case 0:
								result = "FLASH DEFAULT";
								break;
							case 1:
								result = "SAVINGS";
								break;
							case 2:
								result = "CHEQUING";
								break;
						}
						break;
					case 1:
						switch (code)
						{
							case 0:
								result = "FLASH DEFAUT";
								break;
							case 1:
								result = "EPARGNE";
								break;
							case 2:
								result = "CHEQUE";
								break;
						}
						break;
					default:
						result = "SAVINGS";
						break;
				}
			}
			catch (Exception ex)
			{
				EftProcessTools.LogToFile("***Erreur avec " + accountType + ": " + ex.ToString(), this.activeLogPath);
				result = "SAVINGS";
			}
			return result;
		}

		/// <summary>
		/// Removes the " - " inside the approval text wherever it appears in the string. For
		/// example, "APPROVED - THANK YOU" becomes "APPROVED THANK YOU", and other text is left
		/// unchanged.
		/// </summary>
		private static string ModifyResultForShortReceipt(string result)
		{
			result = result.Replace("APPROVED - THANK YOU", "APPROVED THANK YOU");
			result = result.Replace("APPROUVEE - MERCI", "APPROUVEE MERCI");
			return result;
		}

		/// <summary>
		/// Builds the purchase frame: code 00 on every model, in one of three layouts.
		/// request.Amount is appended as it is, with no formatting or padding.
		/// </summary>
		private string EFT_Purchase(IVelbeTecRequest request)
		{
			string result = "";
			string entryMethod = "";

			if (request.DeviceModel == 8)
			{
				// The model 8 layout has no end marker. With Amount "1250" the frame is "00", FS,
				// "0011250", FS, "0020", where FS is ASCII 28.
				result = 0.ToString("00")
					+ Convert.ToChar(28).ToString()
					+ 1.ToString("000")
					+ request.Amount
					+ Convert.ToChar(28).ToString()
					+ 2.ToString("000") + "0";
			}
			else if (request.DeviceModel == 9 || request.DeviceModel == 16)
			{
				// The entry method field holds "M" whenever manual entry is anything but Disabled.
				// Otherwise it stays empty, but its separators stay, so the later fields keep
				// their positions.
				if (request.ManualEntry != App.MiriRenTerminal.ManualEntry.Disabled)
				{
					entryMethod = "M";
				}

				// Model 16 uses this longer layout only when TipEntry is set and marked
				// tip-before-tax. Counting the code as field 1, the amount is field 2, the entry
				// method field 6, the check number field 7 and TotalBeforeTaxes field 16, with
				// every field between them empty.
				if (request.DeviceModel == 16 && request.TipEntry != null && request.TipEntry.IsTipBeforeTax)
				{
					result = 0.ToString("00")
						+ Convert.ToChar(28).ToString()
						+ request.Amount
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ entryMethod
						+ Convert.ToChar(28).ToString()
						+ request.NoCheck
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ request.TotalBeforeTaxes
						+ Convert.ToChar(4).ToString();
				}
				else
				{
					// The usual model 9 and 16 layout has seven fields: code, amount, three empty
					// fields, entry method and check number, followed by the end marker.
					result = 0.ToString("00")
						+ Convert.ToChar(28).ToString()
						+ request.Amount
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ Convert.ToChar(28).ToString()
						+ entryMethod
						+ Convert.ToChar(28).ToString()
						+ request.NoCheck
						+ Convert.ToChar(4).ToString();
				}
			}
			return result;
		}

		/// <summary>
		/// Builds the refund frame with code 03 on model 8 and 04 on models 9 and 16. It uses the
		/// same layouts as a purchase, without the tip variant.
		/// </summary>
		private string EFT_Refund(IVelbeTecRequest request)
		{
			string result = "";
			string entryMethod = "";
			if (request.DeviceModel == 8)
			{
				result = 3.ToString("00")
					+ Convert.ToChar(28).ToString()
					+ 1.ToString("000")
					+ request.Amount
					+ Convert.ToChar(28).ToString()
					+ 2.ToString("000") + "0";
			}
			else if (request.DeviceModel == 9 || request.DeviceModel == 16)
			{
				if (request.ManualEntry != App.MiriRenTerminal.ManualEntry.Disabled)
				{
					entryMethod = "M";
				}
				result = 4.ToString("00")
					+ Convert.ToChar(28).ToString()
					+ request.Amount
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ entryMethod
					+ Convert.ToChar(28).ToString()
					+ request.NoCheck
					+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the purchase correction frame with code 05 on model 8 and 11 on models 9 and 16.
		/// The model 9 and 16 frame adds request.NoTransaction as field 10, after two empty fields
		/// that follow the check number.
		/// </summary>
		private string EFT_Purchase_Correction(IVelbeTecRequest request)
		{
			string result = "";
			string entryMethod = "";
			if (request.DeviceModel == 8)
			{
				result = 5.ToString("00")
					+ Convert.ToChar(28).ToString()
					+ 1.ToString("000")
					+ request.Amount
					+ Convert.ToChar(28).ToString()
					+ 2.ToString("000") + "0";
			}
			else if (request.DeviceModel == 9 || request.DeviceModel == 16)
			{
				if (request.ManualEntry != App.MiriRenTerminal.ManualEntry.Disabled)
				{
					entryMethod = "M";
				}
				result = 11.ToString("00")
					+ Convert.ToChar(28).ToString()
					+ request.Amount
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ entryMethod
					+ Convert.ToChar(28).ToString()
					+ request.NoCheck
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ request.NoTransaction
					+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the refund correction frame with code 06 on model 8 and 12 on models 9 and 16.
		/// Its layout is the same as EFT_Purchase_Correction, so NoTransaction is again field 10.
		/// </summary>
		private string EFT_Refund_Correction(IVelbeTecRequest request)
		{
			string result = "";
			string entryMethod = "";
			if (request.DeviceModel == 8)
			{
				result = 6.ToString("00")
					+ Convert.ToChar(28).ToString()
					+ 1.ToString("000")
					+ request.Amount
					+ Convert.ToChar(28).ToString()
					+ 2.ToString("000") + "0";
			}
			else if (request.DeviceModel == 9 || request.DeviceModel == 16)
			{
				if (request.ManualEntry != App.MiriRenTerminal.ManualEntry.Disabled)
				{
					entryMethod = "M";
				}
				result = 12.ToString("00")
					+ Convert.ToChar(28).ToString()
					+ request.Amount
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ entryMethod
					+ Convert.ToChar(28).ToString()
					+ request.NoCheck
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(28).ToString()
					+ request.NoTransaction
					+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the batch close frame. On model 8 it is "20", FS, "0071", with no end marker. On
		/// models 9 and 16 it is "65" followed by the end marker, which matches the BATCH CLOSE
		/// entry for code 65.
		/// </summary>
		private string EFT_Close_Batch(IVelbeTecRequest request)
		{
			string result = "";
			if (request.DeviceModel == 8)
			{
				result = 20.ToString("00")
					+ Convert.ToChar(28).ToString()
					+ 7.ToString("000") + "1";
			}
			else if (request.DeviceModel == 9 || request.DeviceModel == 16)
			{
				result = "65"
					+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the reprint frame. Model 8 gets a bare "91" with no separator or end marker, and
		/// models 9 and 16 get "79" followed by the end marker.
		/// </summary>
		private string EFT_Reprint_Receipt(IVelbeTecRequest request)
		{
			string result = "";
			if (request.DeviceModel == 8)
			{
				result = 91.ToString("00");
			}
			else if (request.DeviceModel == 9 || request.DeviceModel == 16)
			{
				result = 79.ToString("00")
					+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the status query frame. Models 9 and 16 send "97" followed by the end marker.
		/// </summary>
		private string EFT_State(IVelbeTecRequest request)
		{
			string result = "";
			if (request.DeviceModel == 8)
			{
				result = 91.ToString("00");
			}
			else if (request.DeviceModel == 9 || request.DeviceModel == 16)
			{
				result = 97.ToString("00")
					+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the receipt request frame, on model 16 only: "58", FS, then "C" when
		/// bCustomerCopy is true or "M" otherwise, then the end marker. Any other model gets an
		/// empty string.
		/// </summary>
		private string EFT_GetReceipt(IVelbeTecRequest request, bool bCustomerCopy)
		{
			string result = "";
			if (request.DeviceModel == 16)
			{
				result = "58"
				+ Convert.ToChar(28).ToString()
				+ (bCustomerCopy ? "C" : "M")
				+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the initialization frame that SendTerminalInitialization sends: "90", the device
		/// number and the merchant number, separated by FS. It is built for models 9 and 16 only,
		/// so model 8 gets an empty string.
		/// </summary>
		private string EFT_Initialization(IVelbeTecRequest request)
		{
			string result = "";
			if (request.DeviceModel == 9 || request.DeviceModel == 16)
			{
				result = "90"
					+ Convert.ToChar(28).ToString()
					+ request.NoDevice
					+ Convert.ToChar(28).ToString()
					+ request.NoMerchant
					+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the extended configuration frame, on model 9 only. request.ExtConfig is copied in
		/// as it is, between the FS after "87" and the end marker.
		/// </summary>
		private string EFT_ExtendedConfiguration(IVelbeTecRequest request)
		{
			string result = "";
			if (request.DeviceModel == 9)
			{
				result = "87"
					+ Convert.ToChar(28).ToString()
					+ request.ExtConfig
					+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the tip configuration frame, on model 16 only. With Tip on, OpenTip false,
		/// presets 10, 15 and 20 and tip before tax, the frame is "57", "1", "0", "1", "10", "15",
		/// "20", "0", "1", separated by FS, followed by the end marker.
		/// </summary>
		private string EFT_TipConfiguration(IVelbeTecRequest request)
		{
			string result = "";
			if (request.DeviceModel == 16)
			{
				// When Tip converts to true, TipEntry must not be null, because its OpenTip,
				// Presets and IsTipBeforeTax are read without a check.
				if (Convert.ToBoolean(request.Tip))
				{
					result = "57"
						+ Convert.ToChar(28).ToString()
						+ "1"
						+ Convert.ToChar(28).ToString()
						+ (request.TipEntry.OpenTip ? "1" : "0")
						+ Convert.ToChar(28).ToString()
						+ "1"
						+ Convert.ToChar(28).ToString();
					// The presets always take at least three fields, each ending in FS, so the
					// fields after them stay in place.
					result = AddPredefinedTipRange(result, request.TipEntry.Presets);
					// Convert.ToString((byte)0) gives "0", so a fixed "0" field follows the
					// presets.
					result = result
						+ Convert.ToString((byte)0)
						+ Convert.ToChar(28).ToString();
					// The last field is "1" only for tip-before-tax and is left empty otherwise.
					// The same flag makes EFT_Purchase send TotalBeforeTaxes.
					if (request.TipEntry.IsTipBeforeTax)
					{
						result += "1";
					}
					result += Convert.ToChar(4).ToString();
				}
				else
				{
					// With tips off, the frame is just "57", FS, "0", then the end marker.
					result = "57"
						+ Convert.ToChar(28).ToString()
						+ "0"
						+ Convert.ToChar(4).ToString();
				}
			}
			return result;
		}

		/// <summary>
		/// Appends each preset whose Percent is between 1 and 99 inclusive, each followed by FS,
		/// and skips any other value. For example, presets 15, 0, 120 and 20 give "15", FS, "20",
		/// FS, plus one padding "0", FS.
		/// </summary>
		private string AddPredefinedTipRange(string value, TipPreset[] presets)
		{
			int presetCount = 0;
			if (presets != null)
			{
				foreach (TipPreset tipPreset in presets)
				{
					if (tipPreset.Percent >= 1 && tipPreset.Percent <= 99)
					{
						value = value + Convert.ToString(tipPreset.Percent) + Convert.ToChar(28);
						presetCount++;
					}
				}
			}

			// Pads with "0" fields up to three presets. With more than three valid presets, 3 -
			// presetCount is negative, so no padding is added and every valid preset stays in the
			// frame.
			for (int i = 0; i < 3 - presetCount; i++)
			{
				value = value + Convert.ToString((byte)0) + Convert.ToChar(28);
			}

			return value;
		}

		/// <summary>
		/// Builds the card data request for models 9 and 16, with the fixed fields "2" and "YNN"
		/// between code 41 and the end marker.
		/// </summary>
		private string EFT_RetrieveCardData(IVelbeTecRequest request)
		{
			string result = "";
			if (request.DeviceModel == 9 || request.DeviceModel == 16)
			{
				result = 41.ToString("00")
					+ Convert.ToChar(28).ToString()
					+ "2"
					+ Convert.ToChar(28).ToString()
					+ "YNN"
					+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the BIN range frame, on model 16 only. The second field is always "A", and the
		/// low and high bounds are copied in as they are, in that order.
		/// </summary>
		private string EFT_AddDeleteBINRange(IVelbeTecRequest request, string lowBinRange, string highBinRange)
		{
			string result = "";
			if (request.DeviceModel == 16)
			{
				result = 77.ToString("00") +
					Convert.ToChar(28).ToString() +
					"A" +
					Convert.ToChar(28).ToString() + 
					lowBinRange + 
					Convert.ToChar(28).ToString() + 
					highBinRange + 
					Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the remote code download frame, on model 16 only: "85", "R", CfgAddressB,
		/// CfgPortB and "1", where the int 1 becomes "1" through string concatenation.
		/// </summary>
		private string Admin_RemoteCodeDownload(IVelbeTecRequest request)
		{
			string result = "";
			if (request.DeviceModel == 16)
			{
				result = 85.ToString("00")
					+ Convert.ToChar(28).ToString()
					+ "R"
					+ Convert.ToChar(28).ToString()
					+ request.CfgAddressB
					+ Convert.ToChar(28).ToString()
					+ request.CfgPortB
					+ Convert.ToChar(28).ToString()
					+ 1
					+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Builds the local code download frame. It ends with FS before the end marker, which
		/// leaves an empty third field.
		/// </summary>
		private string Admin_LocalCodeDownload(IVelbeTecRequest request)
		{
			string result = "";
			if (request.DeviceModel == 16)
			{
				result = 85.ToString("00")
					+ Convert.ToChar(28).ToString()
					+ "L"
					+ Convert.ToChar(28).ToString()
					+ Convert.ToChar(4).ToString();
			}
			return result;
		}

		/// <summary>
		/// Runs on model 16 only. It finds an update package in a fixed install folder, then starts
		/// the downloader through cmd.exe on a new thread and returns at once, without waiting for
		/// the update or reporting its result.
		/// </summary>
		private void PerformUSBUpdate(IVelbeTecRequest request)
		{
			if (request.DeviceModel == 16)
			{
				string updateFileDir = @"C:\Program Files (x86)\Verifone\MxDownloader\";
				string updateFullPath = null;
				
				try
				{                 
					// When several *.signed.tgz files are present, the one used is whichever
					// Directory.GetFiles lists first; the list is not sorted here.
					var firstFile = Directory.GetFiles(updateFileDir, "*.signed.tgz").Select(Path.GetFileName).FirstOrDefault();
					updateFullPath = Path.Combine(updateFileDir, firstFile); 
				}
				catch (Exception ex)
				{
					// A missing folder ends the update here. So does a folder with no matching
					// file, because Path.Combine throws when the file name is null.
					EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), this.activeLogPath);
					return;
				}

			if (string.IsNullOrEmpty(updateFullPath))
			{
				EftProcessTools.LogToFile("***Erreur: PerformUSBUpdate called with no update file in 'moneris' folder.", this.activeLogPath);
				return;
			}


			// The update runs on its own thread so the caller is not blocked while it runs. A new
			// Thread is a foreground thread by default, so it keeps the process alive until
			// cmd.exe exits.
			Thread startScriptThread = new Thread(() =>
			{
				try
				{
					Process process = new Process();
					ProcessStartInfo startInfo = new ProcessStartInfo();
					string echoMsg = "echo Moneris P400 is currently updating. Check the progress on the terminal... It can take up to 30 minutes.";
					string mxDownloaderPath = "\"" + Path.Combine(updateFileDir, "MxDownloader.exe") + "\"";
					string quotedUpdatePath = "\"" + updateFullPath + "\"";

					startInfo.FileName = "cmd.exe";
					// cmd /c first echoes the notice and, through &&, runs the downloader only if
					// the echo succeeds. The downloader gets the package path, request.NoPort and
					// request.BaudRate. Both paths are quoted because the install folder contains
					// spaces.
					startInfo.Arguments = string.Format("/c {0} && {1} -s {2} -port {3} -baud {4} -send -silent", echoMsg, mxDownloaderPath, quotedUpdatePath, request.NoPort, request.BaudRate);
					startInfo.WorkingDirectory = Directory.GetCurrentDirectory();
					// Shell execution with CreateNoWindow false opens a visible console, so the
					// echoed notice stays on screen during the update.
					startInfo.UseShellExecute = true;
					startInfo.CreateNoWindow = false;

					process.StartInfo = startInfo;

					if (!process.Start())
					{
						EftProcessTools.LogToFile("***Erreur: Failed to start MxDownloader: ", this.activeLogPath);
					}
					else
					{
						// WaitForExit blocks only this worker thread, which holds it until the
						// downloader finishes.
						process.WaitForExit();
					}
				}
				catch (Exception ex)
				{
					// Unlike the other handlers, this one logs only ex.Message, so the stack trace
					// is not kept.
					EftProcessTools.LogToFile("***Erreur: Exception in PerformUSBUpdate: " + ex.Message, this.activeLogPath);
				}
			});
			startScriptThread.Start();
			}
		}

		/// <summary>
		/// Writes the retry frame "98" and the end marker, logged first, and returns whether the
		/// write succeeded. It does not read a reply.
		/// </summary>
		private bool SendRetryTransaction(IVelbeTecRequest request, TcpClient client, SerialPort port)
		{
			string str = "";
			str = 98.ToString("00")
				+ Convert.ToChar(4).ToString();
			EftProcessTools.LogToFile("Terminal <- " + str, request.LogPath);

			return this.WriteDataP400Pospad(request, str, client, port);
		}

		/// <summary>
		/// Returns true only when the initialization frame was written and the first reply decodes
		/// to status 099. A failed write, a read exception or any other status gives false.
		/// </summary>
		private bool SendTerminalInitialization(IVelbeTecRequest request, TcpClient client, SerialPort port, Moneris_POSPAD_Mode modePOSPAD)
		{
			bool initialized = false;
			string requestData = "";
			List<byte> replyBytes = new List<byte>();
			string statusCode = "";
			requestData = this.EFT_Initialization(request);
			EftProcessTools.LogToFile("Terminal <- " + requestData, request.LogPath);
			initialized = this.WriteDataP400Pospad(request, requestData, client, port);
			// Keeps reading until at least one byte has arrived or a read fails; nothing is read
			// when the request could not be sent.
			bool replyRead = !initialized;
			while (!replyRead)
			{
				try
				{
					string chunk = "";
					// In SPT mode over serial, the reply comes through
					// DoHostCommunicationP400Pospad rather than a plain read. TCP, and serial
					// outside SPT mode, use ReadDataP400Pospad.
					if (modePOSPAD == Moneris_POSPAD_Mode.SPT_MODE && request.CommunicationType == 0)
					{
						chunk = this.DoHostCommunicationP400Pospad(request, port);
					}
					else
					{
						chunk = this.ReadDataP400Pospad(request, client, port);
					}
					if (chunk != string.Empty)
					{
						// The text that was read is encoded back to UTF-8 bytes, because
						// FormatFromPospadToMoneris and the log helper take a byte list.
						byte[] bytes = Encoding.UTF8.GetBytes(chunk);
						replyBytes.AddRange(bytes);
					}
				}
				catch (Exception ex)
				{
					// A read exception ends the loop and reports failure, even if the write had
					// succeeded.
					EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
					replyRead = true;
					initialized = false;
				}
				if (replyBytes.Count > 0)
				{
					EftProcessTools.LogToFile("Terminal -> " + EftProcessTools.BytesConvertedToString(replyBytes), request.LogPath);
					replyRead = true;
					// Only the first non-empty reply is decoded. After it the loop ends, and the
					// status code decides the result.
					this.FormatFromPospadToMoneris(replyBytes, out statusCode);
					if (statusCode == "099")
					{
						initialized = true;
					}
					else
					{
						initialized = false;
					}
				}
			}
			return initialized;
		}

		/// <summary>
		/// Sends one frame over TCP when CommunicationType is 1 or over serial when it is 0, and
		/// returns true only when the write completes. Any other CommunicationType returns false
		/// without writing.
		/// </summary>
		private bool WriteDataP400Pospad(IVelbeTecRequest request, string requestData, TcpClient client, SerialPort port)
		{
			bool result = false;
			if (request.CommunicationType == 1)
			{
				try
				{
					// A disconnected client returns false at once, with no log entry.
					if (!client.Connected)
					{
						return false;
					}
					// The TCP path sends UTF-8 bytes, while port.Write(string) below encodes with
					// the port's own Encoding setting.
					byte[] bytes = Encoding.UTF8.GetBytes(requestData);
					client.GetStream().Write(bytes, 0, bytes.Length);
					result = true;
				}
				catch (Exception ex)
				{
					EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
				}
			}
			else if (request.CommunicationType == 0)
			{
				try
				{
					if (!port.IsOpen)
					{
						return false;
					}
					// A write that runs past 2000 ms throws, and the catch below logs it and
					// returns false.
					port.WriteTimeout = 2000;
					// Clears stale input before sending, so the next read returns only the reply
					// to this frame; moving it after the write could drop that reply.
					port.DiscardInBuffer();
					port.Write(requestData);
					result = true;
				}
				catch (Exception ex2)
				{
					EftProcessTools.LogToFile("***Erreur: " + ex2.ToString(), request.LogPath);
				}
			}
			return result;
		}

		/// <summary>
		/// Reads over TCP when CommunicationType is 1 and over serial for any other value, so the
		/// read side has no case that does nothing, unlike WriteDataP400Pospad.
		/// </summary>
		private string ReadDataP400Pospad(IVelbeTecRequest request, TcpClient client, SerialPort port)
		{
			string result;
			if (request.CommunicationType == 1)
			{
				result = this.ReadDataP400Ethernet(client);
			}
			else
			{
				result = ReadDataP400PospadSerial(request, port);
			}
			return result;
		}
	}
}
