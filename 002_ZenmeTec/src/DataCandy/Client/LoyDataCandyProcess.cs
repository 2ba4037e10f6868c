/*
 * Runs loyalty transactions for a point-of-sale client against a remote loyalty host. Each request
 * is built as an ampersand-separated query string and posted through the shared HTTP client
 * helper. The reply is parsed into the static mValues dictionary, and the parsed values are mapped
 * onto the response object, including hand-built JSON strings for profiles, rewards, progress and
 * discounts and two tagged receipts. SendLoyaltyTransaction clears mValues once and may chain
 * several requests whose replies accumulate in that same dictionary. BuildReceipt reads mValues
 * directly, so it only sees correct data when it runs inside the same SendLoyaltyTransaction call,
 * right after those requests. LoyaltyConfig stores host settings in pipeValues, and
 * ReturnLoyaltyConfig serializes them back out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using ZenmeTec;
using ZenmeTec.DataCandy;
using ZenmeTec.DataCandy.Client;
using ZenmeTec.DataCandy.Utils.Http;

namespace ZenmeTec.DataCandy.Client
{
	/// <summary>
	/// Inherits LogToFile, ReplaceCommaByDot, TextWithSpaceAtTheEnd, DateCourante, HeureCourante
	/// and RemplaceCaracteresChaineXml from EftProcessTools. All state between calls lives in the
	/// static mValues dictionary and in the pipeValues object that callers pass in.
	/// </summary>
	public class LoyDataCandyProcess : EftProcessTools
	{
        #region attributes

		/// <summary>
		/// Holds the parsed reply of the host. Keys are stored uppercased with square brackets
		/// removed, so a reply key PRL[0][cid] is stored as PRL0CID. Values are stored as received.
		/// The field is static, so every instance and every call reads and writes the same
		/// dictionary. It is cleared at the start of SendLoyaltyTransaction. Chained requests then
		/// overwrite keys with the same name and leave other keys from earlier replies in place.
		/// </summary>
		private static Dictionary<string,string> mValues = new Dictionary<string,string>();

        #endregion

        /// <summary>
        /// Stores the loyalty settings of request into pipeValues so that later calls, such as
        /// ReturnLoyaltyConfig, can read them back. It always reports success.
        /// </summary>
        public bool LoyaltyConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
		{
			bool processOK;
			string message;

			processOK = true;	//  Traitement OK
			message = "";
		
			// The message is only filled for EFT_LOY_CONFIG requests in English or French. Any
			// other type or language leaves it empty, but the result is still success.
			if (request.TransactionType == (int)eTransaction.EFT_LOY_CONFIG)
			{
				if (request.Language == (int)eLanguage.ENGLISH)
				{
					message = "SUCCESS";
				}
				else if (request.Language==(int)eLanguage.FRENCH)
				{
					message = "SUCCÈS";
				}
			}

			// Convert.ToInt32(true) gives 1, so Result is always 1 here because processOK is never
			// cleared.
			response.Result = Convert.ToInt32(processOK); //  Result = 1 = OK
			response.Message = message;
			response.Acquirer = request.Acquirer;
			response.NoPort = request.NoPort;
			response.TransactionType = request.TransactionType;
			response.DeviceModel = request.DeviceModel;

			if (processOK)
			{
				pipeValues.AcquirerLoy = request.Acquirer;
				// The stored language comes from OriginalLanguage, not from Language, so the value
				// kept in pipeValues is independent of the language used for this reply's message.
				pipeValues.Language = request.OriginalLanguage;
				pipeValues.LogPath = request.LogPath;
				pipeValues.LOY_Host1 = request.LOY_Host1;
				pipeValues.LOY_UserId = request.LOY_UserId;
				pipeValues.LOY_UserPw = request.LOY_UserPw;
				pipeValues.LOY_Branch = request.LOY_Branch;
				pipeValues.LOY_AppUser = request.LOY_AppUser;
				pipeValues.LOY_AppPw = request.LOY_AppPw;
				pipeValues.LOY_AppKey = request.LOY_AppKey;
				pipeValues.LOY_AppFormat = request.LOY_AppFormat;
			}

			return (processOK);
		}

		/// <summary>
		/// Serializes the settings and counters held in pipeValues into RewardsList as a sequence
		/// of "key": value fragments. Success is always reported.
		/// </summary>
		public bool ReturnLoyaltyConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues) 
		{
			bool	processOK;
			string	message;
			string	rewardsList; //  Liste de récompenses sous la forme d'une chaine JSON

			processOK		= true;	//  Traitement OK
			message			= "";
			rewardsList		= "";

			if (request.Language == (int)eLanguage.ENGLISH)
			{
				message = "SUCCESS";
			}
			else if (request.Language==(int)eLanguage.FRENCH)
			{
				message = "SUCCÈS";
			}

			// Every fragment starts with ", " and no braces are added, so the finished string
			// begins with a separator, for example ", \"Acquirer\": 3, \"Language\": 1, ...". A
			// consumer has to strip the leading separator and wrap the text itself. Numeric fields
			// are written without quotes and text fields inside quotes.
			rewardsList += ", \"Acquirer\": " + pipeValues.AcquirerLoy.ToString();
			rewardsList += ", \"Language\": " + pipeValues.Language.ToString();
			rewardsList += ", \"NoStation\": " + pipeValues.NoStation.ToString();							
			rewardsList += ", \"LogPath\": \"" + pipeValues.LogPath + "\"";										
			rewardsList += ", \"Loy_Timeout\": " + pipeValues.LOY_Timeout.ToString();	
			rewardsList += ", \"Loy_Host1\": \"" + pipeValues.LOY_Host1 + "\"";			
			rewardsList += ", \"Loy_UserId\": \"" + pipeValues.LOY_UserId + "\"";			
			rewardsList += ", \"Loy_UserPw\": \"" + pipeValues.LOY_UserPw + "\"";			
			rewardsList += ", \"Loy_Branch\": \"" + pipeValues.LOY_Branch + "\"";			
			rewardsList += ", \"Loy_AppHost\": \"" + pipeValues.LOY_AppHost + "\"";		
			rewardsList += ", \"Loy_AppUser\": \"" + pipeValues.LOY_AppUser + "\"";		
			rewardsList += ", \"Loy_AppPw\": \"" + pipeValues.LOY_AppPw + "\"";	
			rewardsList += ", \"Loy_AppKey\": \"" + pipeValues.LOY_AppKey + "\"";
			rewardsList += ", \"Loy_AppFormat\": \"" + pipeValues.LOY_AppFormat + "\"";
			rewardsList += ", \"Loy_PtsEarned\": " + pipeValues.LOY_PtsEarned.ToString();		
			rewardsList += ", \"Loy_PortionPromoPts\": " + pipeValues.LOY_PortionPromoPts.ToString();			
			rewardsList += ", \"Loy_PtsEarnedDollars\": " + pipeValues.LOY_PtsEarnedDollars.ToString();			
			rewardsList += ", \"Loy_RewardEarned\": " + pipeValues.LOY_RewardEarned.ToString();		
			rewardsList += ", \"Loy_PtsTotal\": " + pipeValues.LOY_PtsTotal.ToString();		
			rewardsList += ", \"Loy_PtsTotalDollars\": " + pipeValues.LOY_PtsTotalDollars.ToString();			
			rewardsList += ", \"Loy_PtsAvailable\": " + pipeValues.LOY_PtsAvailable.ToString();			
			rewardsList += ", \"Loy_PtsAvailableDollars\": " + pipeValues.LOY_PtsAvailableDollars.ToString();
			rewardsList += ", \"Loy_RewardAvailable\": " + pipeValues.LOY_RewardAvailable.ToString();			
			rewardsList += ", \"Loy_RewardProgress\": " + pipeValues.LOY_RewardProgress.ToString();
			rewardsList += ", \"Loy_PrintRewardReceipt\": " + pipeValues.LOY_PrintRewardReceipt.ToString();

			// Only these four response fields are set. Any other response field keeps its earlier
			// value.
			response.TransactionType = request.TransactionType;
			response.Result = Convert.ToInt32(processOK); //  Result = 1 = OK
			response.Message = message;
			response.Acquirer = request.Acquirer;
			response.RewardsList = rewardsList;
						
			return processOK;
		}

		/// <summary>
		/// Main entry point for loyalty operations. It normalizes the request, clears mValues, and
		/// posts one or more requests chosen by TransactionType. It then derives Result, Code and
		/// Message from RES and MSG in mValues, copies the fields that belong to the transaction
		/// type into response, and builds the receipts when the type qualifies. It always returns
		/// true. Success or failure is reported only through response.Result and response.Message.
		/// </summary>
		public bool SendLoyaltyTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues) 
		{
			int		result;
			int		code;
			string	message;
			bool	getMessage;
			bool	messageSet;
			bool	redeemableFound;
			int		loyPtsTotal;
			int		loyPtsTotalDollars;
			int		loyPtsAvailable;
			int		loyPtsAvailableDollars;
			int		loyRedeemable;
			string	accItemChain;
			string	rewards; 		//Liste de récompenses sous la forme d'une chaine JSON
			string	progressList; 	//Liste de progès sous la forme d'une chaine JSON
			int		progressCount;
			string	progressRatio;
			string	profilesList; 	//Liste de profils sous la forme d'une chaine JSON
			int		amount;
			int		printHeader;
			bool	printReceipt;
			bool	requestResult; 	// Success request
			string	discountsList;	//Liste de rabais et promotions sous la forme d'une chaine JSON
			int		nbrDiscount; 
			int		typeDiscount; 
			string	idDiscount; 
			string	valueDiscount; 
			string	discountDescription;
			string	rewardIsDesc;	//Description de la récompense
			int		rewardCount; 	//Nombre de récompenses
			string	rewardSKU; 		//SKU de la récompense
			string	rewardSubSKU; 	//SKU de la sous-récompense
			string	rewardInvID;	//ID d'inventaire
			string	rewardRRPID;	//ID de référence promotionnelles
			string	itemLabel;
			string	lastName;		//Nom de la personne
			int		subRewardCount;	//Nombre de sous récompenses
			int		itemIndex;
			int		i;
			string	noTransaction;
			string	tempString;
			string	message1;
			string	phone;
			string	firstName;
			int		promoCounter;
			int		continueLoop;
			int		continueItemLoop;
			int		contentLength;
			int		profilesCounter;
			int		profilesFound;
			int		tempResult;
			string	noCard;
			int		timeOut;

			result = 0;
			code = 0;
			message = "";
			getMessage = false;
			messageSet = false;
			redeemableFound = false;
			loyPtsTotal = 0;
			loyPtsTotalDollars = 0;
			loyPtsAvailable = 0;
			loyPtsAvailableDollars = 0;
			loyRedeemable = 0;
			accItemChain = "";
			rewards = "";
			progressList = "";
			progressCount = 0;
			progressRatio = "";
			profilesList = "";
			amount = 0;
			printHeader = 0;
			printReceipt = false;
			requestResult = false;
			discountsList = "";
			nbrDiscount = 0;
			typeDiscount = 0;
			idDiscount = "";
			valueDiscount = "";
			discountDescription = "";
			rewardIsDesc = "";
			rewardCount = 0;
			rewardSKU = "";
			rewardSubSKU = "";
			rewardInvID = "";
			rewardRRPID = "";
			itemLabel = "";
			lastName = "";
			subRewardCount = 0;
			itemIndex = 0;
			i = 0;
			noTransaction = "";
			tempString = "";
			message1 = "";
			phone = "";
			firstName = "";
			promoCounter = 0;
			continueLoop = 0;
			continueItemLoop = 0;
			contentLength = 0;
			profilesCounter = 0; 
			profilesFound = 0;
			tempResult = 0;
			noCard = "";

			// Five slots for the CTM0 to CTM4 custom messages. They are copied one-for-one into
			// response.CustomMessage, so slots that are never filled stay empty strings.
			string[] discountsMessage = new string[5];

			discountsMessage[0] = "";
			discountsMessage[1] = "";
			discountsMessage[2] = "";
			discountsMessage[3] = "";
			discountsMessage[4] = "";

			// A LOY_Timeout of 0 falls back to 15000. The value is passed unchanged as the timeout
			// argument of every HTTP post in this call.
			timeOut = request.LOY_Timeout;

			if (timeOut == 0)
			{
				timeOut = 15000;
			}

			// Enforces a minimum of 42 characters. The progress lines later reserve 16 characters
			// for the ratio, so at least 26 characters always remain for the program name. The
			// request object itself is changed, so the caller sees the raised value.
			if (request.AvailableScreenWidth < 42)	//	Nombre de caractéres par lignes sur l'afficheur client
			{
				request.AvailableScreenWidth = 42;
			}

			// Replace removes every "M" anywhere in the card number, not only a leading one. The
			// cleaned number is written back into request and reused by every query builder and by
			// the receipt mask.
			request.NoCard = request.NoCard.Replace("M", ""); //Sur le MFSR Apres la lecture on va chercher la valeur DecodedData qui contient, le type de carte en premier caractere(M, P), suivit des 13 caracteres de numéro de carte. Pour les numeros de cartes valups. Pour le reste des cas, le M sera egalement envoyé, il faut donc le retirer

			// Clearing mValues here keeps values from a previous transaction from leaking into
			// this one. It has to happen before any request, because ParseData only adds or
			// overwrites keys.
			mValues.Clear();

			// Each case puts a localized prefix ending in a tab into message and posts its request
			// or requests. Cases that are not listed, and the four empty cases at the end, post
			// nothing, so the common block below sees an empty mValues.
			switch (request.TransactionType) 
			{
				case (int)eTransaction.EFT_VALIDATE_MERCHANT: //50
					if (request.Language == (int)eLanguage.ENGLISH)
					{
						message = "Communication state: \t";
					}
					else if (request.Language == (int)eLanguage.FRENCH)
					{
						message = "État de la communication: \t";
					}

					// Only checks the host connection. Nothing is read back here, so Result and
					// Message come entirely from the RES and MSG handling after the switch. The
					// login password passed as the last argument is masked in the log.
					requestResult = MakeRequestFit(
						Fit_Loyalty_Transaction(request), 
						Build_Loyalty_Merchant_Info_Query(request), 
						request.LogPath, 
						"", 
						timeOut, 
						"", 
						"",
						request.LOY_UserPw);
					break;

				case (int)eTransaction.EFT_SEARCH_PROFILE: //41
					if (request.Language == (int)eLanguage.ENGLISH)
					{
						message = "Profile search: \t";
					}
					else if (request.Language == (int)eLanguage.FRENCH)
					{
						message = "Recherche de profil: \t";
					}

					// The search uses the SearchType and SearchString already set on the request.
					// The reply lists matching profiles as PRL0..., PRL1..., and so on.
					requestResult = MakeRequestFit(
						Fit_Loyalty_Transaction(request), 
						Build_Loyalty_Profile_Info_Query(request), 
						request.LogPath, 
						"", 
						timeOut,
						"",
						"",
						request.LOY_UserPw);

					// Walks PRL0CID, PRL1CID, and so on until the first missing index. A gap in
					// the numbering therefore ends the list early. Every other field of a profile
					// is optional and defaults to empty.
					profilesCounter = 0;

					do
					{
						tempResult = 0;
						lastName = "";
						firstName = "";
						noCard = "";
						phone = "";
						if (mValues.ContainsKey("PRL" + profilesCounter.ToString() + "CID")) 	// Le programme a trouvé au moins un profil correspondant à la recherche
						{
							continueLoop = 1;
							noCard = mValues["PRL" + profilesCounter.ToString() + "CID"];
							// Cuts the card number at its first comma. For example,
							// "780315166732100079," becomes "780315166732100079". A comma at
							// position 0 is not cut, because the test requires a position greater
							// than 0.
							contentLength = noCard.IndexOf(","); // Si la réponse est de type "cid":"780315166732100079,"
							if (contentLength > 0)
							{
								noCard = noCard.Substring(0, contentLength);
							}

							if (mValues.ContainsKey("PRL" + profilesCounter.ToString() + "LNM")) 
							{
								lastName = mValues["PRL" + profilesCounter.ToString() + "LNM"].ToUpper();
							}

							if (mValues.ContainsKey("PRL" + profilesCounter.ToString() + "FNM"))
							{
								firstName = mValues["PRL" + profilesCounter.ToString() + "FNM"].ToUpper();
							}
															
							if (mValues.ContainsKey("PRL" + profilesCounter.ToString() + "PHN"))
							{
								phone = mValues["PRL" + profilesCounter.ToString() + "PHN"];
								// Only exactly ten-digit numbers are reformatted as 3-3-4. For
								// example, "5145551234" becomes "514-555-1234". Any other length
								// is shown as received.
								if (phone.Length == 10)
								{
									phone = phone.Substring(0, 3) + "-" + phone.Substring(3, 3) + "-" + phone.Substring(6, 4);
								}
							}

							// Maps "fr" to 0 and "en" to 1. A missing or different value keeps the
							// 0 set at the top of the loop, so those profiles are reported as
							// French-coded 0.
							if (mValues.ContainsKey("PRL" + profilesCounter.ToString() + "LNG")) //	Langage
							{
								if(mValues["PRL" + profilesCounter.ToString() + "LNG"] == "fr")
								{
									tempResult = 0;
								}
								else if(mValues["PRL" + profilesCounter.ToString() + "LNG"] == "en")
								{
									tempResult = 1;
								}
							}

							// Each profile object is appended with a trailing comma. Names are
							// uppercased and joined as "FIRST LAST". With no first name this
							// leaves a leading space.
							profilesList += "{ \"NoCard\": \"" + noCard + "\", " +
								"\"Language\": " + tempResult.ToString() + ", " +
								"\"Name\": \"" + firstName + " " + lastName + "\", " +
								"\"Phone\": \"" + phone + "\"},"; 

							profilesFound++;
						}
						else
						{
							continueLoop = 0;
						}

						profilesCounter++;			
					} while (continueLoop == 1);	
					
					// Removes the final comma and wraps the list. Two matches give, for example, {
					// "NbProfiles": 2, "Profiles": [ {...},{...} ] }. With no match, profilesList
					// stays an empty string rather than an empty array.
					if (profilesList != "") 
					{
						profilesList = profilesList.Substring(0, profilesList.Length - 1); //on retire le dernier virgule
						profilesList = "{ \"NbProfiles\": " + profilesFound.ToString() + ", \"Profiles\": [" + profilesList + "] }";
					}
					break;

				case (int)eTransaction.EFT_CREATE_PROFILE: //53
					if (request.Language == (int)eLanguage.ENGLISH)
					{
						message = "Create profile: \t";
					}
					else if (request.Language == (int)eLanguage.FRENCH)
					{
						message = "Création du profil: \t";
					}

					requestResult = MakeRequestFit(
						Fit_Loyalty_Transaction(request), 
						Build_Loyalty_Create_Profile_Query(request), 
						request.LogPath, 
						"", 
						timeOut,
						"",
						"",
						request.LOY_UserPw);
					break;

				case (int)eTransaction.EFT_CREATE_VIRTUAL_CARD: //65
					if (request.Language == (int)eLanguage.ENGLISH)
					{
						message = "Create virtual card: \t";
					}
					else if (request.Language == (int)eLanguage.FRENCH)
					{
						message = "Création de carte virtuelle: \t";
					}

					// Uses the second host (LOY_AppHost) with basic credentials from LOY_AppUser
					// and LOY_AppPw. The reply is not passed through ParseData, so mValues only
					// gains card_id and holds no RES or MSG.
					requestResult = MakeRequestCpii(
						Cpii_Loyalty_Transaction(request) + Create_eLoyalty_Card_Header(), 
						Build_Loyalty_Create_eLoyalty_Card_Query(request), 
						request.LogPath, 
						"",
						timeOut,
						request.LOY_AppUser,
						request.LOY_AppPw);

					// Sets result directly, because the card-creation reply carries no RES key.
					// With result 1 and no MSG, the common block then appends the success text.
					if (requestResult && mValues.ContainsKey("card_id")) 
					{
						noCard = mValues["card_id"];
						result = 1;
					}
					break;

				case (int)eTransaction.EFT_COMPLETE_CANCEL: //57
				case (int)eTransaction.EFT_ACCUMULATION_CANCEL: //58
				case (int)eTransaction.EFT_REDEMPTION_CANCEL: //66
					// The three cancel types share one request. They differ only in the message
					// prefix and in whether a receipt is printed later: reward cancels print only
					// when LOY_PrintRewardReceipt is 1.
					if (request.TransactionType == (int)eTransaction.EFT_ACCUMULATION_CANCEL) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "Accumulation cancel: \t";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "Annulation d'accumulation: \t";
						}
					}
					else if (request.TransactionType == (int)eTransaction.EFT_REDEMPTION_CANCEL) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "Redemption cancel: \t";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "Annulation de rachat: \t";
						}
					}
					else if (request.TransactionType == (int)eTransaction.EFT_COMPLETE_CANCEL) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "Reward redemption cancel: \t";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "Annulation de récompense: \t";
						}
					}

					// The cancel query carries NoTransaction as TCR and Amount as AMT. When Amount
					// is 0, AMT is sent empty.
					requestResult = MakeRequestFit(
						Fit_Loyalty_Transaction(request), 
						Build_Loyalty_Complete_Cancel_Query(request), 
						request.LogPath, 
						"", 
						timeOut,
						"",
						"",
						request.LOY_UserPw);

					if (requestResult) 
					{
						if (mValues.ContainsKey("TCN"))
						{
							noTransaction = mValues["TCN"];
						}

						if (mValues.ContainsKey("AMT")) 
						{
							// Host amounts are decimal strings with a dot, converted to integer
							// cents. For example, "12.34" becomes 1234. The invariant culture
							// keeps the dot as the decimal separator on any machine locale.
							amount = Convert.ToInt32(Convert.ToDecimal(mValues["AMT"], CultureInfo.InvariantCulture) * 100);
						}
						printHeader = 1;
					} 
					break;

				case (int)eTransaction.EFT_REWARD_REDEMPTION: //62
					if (request.Language == (int)eLanguage.ENGLISH)
					{
						message = "Reward redemption: \t";
					}
					else if (request.Language == (int)eLanguage.FRENCH)
					{
						message = "Utilisation de récompense: \t";
					}

					tempResult = 0;
					// A reward code chosen from the RewardsList can have the form SKU;#$RID, as
					// built below for rewards with sub-items. The text is split so Reward keeps
					// the SKU and RewardDetail gets the part after the three-character marker. For
					// example, "ABC;#$77" gives Reward "ABC" and RewardDetail "77". Without the
					// marker both stay unchanged.
					tempResult = request.Reward.IndexOf(";#$");
					if (tempResult != -1)
					{
						request.RewardDetail = request.Reward.Substring(tempResult + 3);
						request.Reward = request.Reward.Substring(0, tempResult);
					}

					requestResult = MakeRequestFit(
						Fit_Loyalty_Transaction(request), 
						Build_Loyalty_Reward_Redemption_Query(request), 
						request.LogPath, 
						"", 
						timeOut,
						"",
						"",
						request.LOY_UserPw);

					if (requestResult)
					{
						if (mValues.ContainsKey("TCN"))
						{
							noTransaction = mValues["TCN"];
						}
						// lastName is reused to carry the reward label (RWILBL). It reaches
						// response.LastName in the cancel and reward branch of the mapping below.
						if (mValues.ContainsKey("RWILBL"))
						{
							lastName = mValues["RWILBL"];
						}
						printHeader = 1;
					}
					break;

				case (int)eTransaction.EFT_CARD_INFO: //52
				case (int)eTransaction.EFT_LOY_ACCUMULATION: //55
					if (request.TransactionType == (int)eTransaction.EFT_CARD_INFO) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "Card info: \t";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "Info carte: \t";
						}
					}
					else if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "Accumulation: \t";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "Accumulation: \t";
						}
					}

					// Accumulation sends the item list as an XML body next to the query. Card info
					// instead chains a profile search and a balance request, both without a body.
					if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION) 
					{
						requestResult = MakeRequestFit(
							Fit_Loyalty_Transaction(request), 
							Build_Loyalty_Accumulation_Query(request), 
							request.LogPath, 
							Build_Items_Accumulation_Body(request), 
							timeOut,
							"",
							"",
							request.LOY_UserPw);

						if (requestResult) 
						{
							if (mValues.ContainsKey("TCN")) 
							{
								noTransaction = mValues["TCN"];
							}

							if (mValues.ContainsKey("AMT")) 
							{
								amount = Convert.ToInt32(Convert.ToDecimal(mValues["AMT"], CultureInfo.InvariantCulture) * 100);
							}

							if (mValues.ContainsKey("PTT"))
							{
								loyPtsTotal = Convert.ToInt32(Convert.ToDecimal(mValues["PTT"], CultureInfo.InvariantCulture) * 100);
							}

							if (mValues.ContainsKey("BLT"))
							{
								loyPtsTotalDollars = Convert.ToInt32(Convert.ToDecimal(mValues["BLT"], CultureInfo.InvariantCulture) * 100);
							}

							if (mValues.ContainsKey("PTA"))
							{
								loyPtsAvailable = Convert.ToInt32(Convert.ToDecimal(mValues["PTA"], CultureInfo.InvariantCulture) * 100);
							}

							if (mValues.ContainsKey("BLA"))
							{
								loyPtsAvailableDollars = Convert.ToInt32(Convert.ToDecimal(mValues["BLA"], CultureInfo.InvariantCulture) * 100);
							}

							printHeader = 1;
							i = 0;

							// Copies CTM0, CTM1, ... into discountsMessage until the first missing
							// index. Because requestResult is true inside this block, the
							// conditional always sets continueLoop to 1.
							do 
							{
								if (mValues.ContainsKey("CTM" + i.ToString())) 
								{
									continueLoop = (requestResult == true) ? 1 : 0;

									discountsMessage[i] = mValues["CTM" + i.ToString()];
								} 
								else 
								{
									continueLoop = 0;
								}

								i++;

							} while (continueLoop == 1);
						} 
					} 
					else 
					{
						// Reuses the profile-search builder with SearchType 1 and the card number
						// as the search string. The request object is changed, so these values
						// stay on it after the call.
						request.SearchType = 1;
						request.SearchString = request.NoCard;

						requestResult = MakeRequestFit(
							Fit_Loyalty_Transaction(request), 
							Build_Loyalty_Profile_Info_Query(request), 
							request.LogPath, 
							"", 
							timeOut,
							"",
							"",
							request.LOY_UserPw);

						if (requestResult) 
						{
							// profilesCounter is still 0 in this branch, so only the first profile
							// (PRL0) supplies the name.
							if (mValues.ContainsKey("PRL" + profilesCounter.ToString() + "LNM"))
							{
								lastName = mValues["PRL" + profilesCounter.ToString() + "LNM"].ToUpper();
							}

							if (mValues.ContainsKey("PRL" + profilesCounter.ToString() + "FNM"))
							{
								firstName = mValues["PRL" + profilesCounter.ToString() + "FNM"].ToUpper();
							}

							// lastName ends up holding the full "FIRST LAST" name, which is later
							// sent in response.LastName. It is set only when the profile request
							// succeeded.
							lastName = firstName + " " + lastName;
						}


						// The balance reply is parsed into the same mValues without clearing it.
						// PRL keys from the profile reply stay available, and keys shared by both
						// replies take the balance values.
						requestResult = MakeRequestFit(
							Fit_Loyalty_Transaction(request), 
							Build_Loyalty_Balance_Query(request), 
							request.LogPath, 
							"", 
							timeOut,
							"",
							"",
							request.LOY_UserPw);

						if (requestResult) 
						{
							if (mValues.ContainsKey("PTT"))
							{
								loyPtsTotal = Convert.ToInt32(Convert.ToDecimal(mValues["PTT"], CultureInfo.InvariantCulture) * 100);
							}

							if (mValues.ContainsKey("BLT"))
							{
								loyPtsTotalDollars = Convert.ToInt32(Convert.ToDecimal(mValues["BLT"], CultureInfo.InvariantCulture) * 100);
							}

							if (mValues.ContainsKey("PTA"))
							{
								loyPtsAvailable = Convert.ToInt32(Convert.ToDecimal(mValues["PTA"], CultureInfo.InvariantCulture) * 100);
							}

							if (mValues.ContainsKey("BLA"))
							{
								loyPtsAvailableDollars = Convert.ToInt32(Convert.ToDecimal(mValues["BLA"], CultureInfo.InvariantCulture) * 100);
							}
							printHeader = 1;
							i = 0;

							do 
							{
								if (mValues.ContainsKey("CTM" + i.ToString())) 
								{
									continueLoop = (requestResult == true) ? 1 : 0;
									discountsMessage[i] = mValues["CTM" + i.ToString()];
								}
								else 
								{
									continueLoop = 0;
								}

								i++;

							} while (continueLoop == 1);
						}
					}


					// The result and message are fixed here, from the accumulation or balance
					// reply, before the reward detail request replaces RES and MSG. messageSet
					// stops the common block after the switch from reading them again.
					if (requestResult == true)
					{
						messageSet = true;
						if (mValues.ContainsKey("RES"))
						{
							code = Convert.ToInt32(mValues["RES"]);
							if (mValues["RES"] == "1")
							{
								result = 1;
							}
						}
						if (mValues.ContainsKey("MSG")) 
						{
							message += mValues["MSG"];
							if (code != 1) 
							{
								message +=  " (" + code.ToString() + ")";
							}
						} 
						else if (getMessage == false) //	S'assurer de ne pas ajouter plus d'un message
						{
							if (result == 1) 
							{
								message += successMessage(request.Language);
							} 
							else 
							{
								message += connectionErrorMessage(request.Language);
							}
						}
						// Fetches the reward detail information. Its reply adds the LOYREDEEMABLE,
						// RWM... and CRP... keys used by the loops below. When this request fails,
						// rewards and progress stay empty, but result and message are kept.
						requestResult = MakeRequestFit(
							Fit_Loyalty_Transaction(request), 
							Build_Loyalty_Reward_Detail_Information_Query(request), 
							request.LogPath, 
							"", 
							timeOut,
							"",
							"",
							request.LOY_UserPw);

						if (requestResult == true) 
						{
							// Records that the host answered about redeemability. Without the key,
							// the block after the switch sets loyRedeemable to 1 when the overall
							// result is 1.
							if (mValues.ContainsKey("LOYREDEEMABLE")) 
							{
								redeemableFound = true;
								if (mValues["LOYREDEEMABLE"] == "yes") 
								{
									loyRedeemable = 1;
								}
							}

							promoCounter = 0;

							// Walks RWM0RWISKU, RWM1RWISKU, ... until the first missing index. For
							// each reward it collects the SKU, the label in the request language,
							// the expiry and the RID.
							do 
							{
								rewardIsDesc = "";
								tempString = "";
								rewardSKU = "";
								rewardRRPID = "";
								if (mValues.ContainsKey("RWM" + promoCounter.ToString() + "RWISKU")) //	Le programme a trouvé au moins une promo avec cartes incluses
								{
									continueLoop = 1;
									rewardSKU = mValues["RWM" + promoCounter.ToString() + "RWISKU"]; //	Números de SKUs de la Promo
									
									if (request.Language == (int)eLanguage.ENGLISH) 
									{
										if (mValues.ContainsKey("RWM" + promoCounter.ToString() + "RWILBLEN")) 
										{
											rewardIsDesc = mValues["RWM" + promoCounter.ToString() + "RWILBLEN"];
										}
									}
									else if (request.Language == (int)eLanguage.FRENCH)
									{
										if (mValues.ContainsKey("RWM" + promoCounter.ToString() + "RWILBLFR"))
										{
											rewardIsDesc = mValues["RWM" + promoCounter.ToString() + "RWILBLFR"];
										}
									}

									if (mValues.ContainsKey("RWM" + promoCounter.ToString() + "RWIEXP"))
									{
										tempString = mValues["RWM" + promoCounter.ToString() + "RWIEXP"];
									}

									if (mValues.ContainsKey("RWM" + promoCounter.ToString() + "RID"))
									{
										rewardRRPID = mValues["RWM" + promoCounter.ToString() + "RID"];
									}


									// Inner walk over RWMnRWIITEMSmITEMSKU for m = 0, 1, ... It
									// collects the items bundled in reward n into rewardSubSKU and
									// counts them in subRewardCount.
									itemIndex = 0;
									subRewardCount = 0;
									rewardSubSKU = "";

									// Recherche des articles inclus dans la récompense - Search for items included in the reward
									do 
									{
										itemLabel = "";
										message1 = "";
										rewardInvID = "";

										if (mValues.ContainsKey("RWM" + promoCounter.ToString() + "RWIITEMS" + itemIndex.ToString() + "ITEMSKU"))
										{
											continueItemLoop = 1;
											rewardInvID = mValues["RWM" + promoCounter.ToString() + "RWIITEMS" + itemIndex.ToString() + "ITEMSKU"];
											
											if (mValues.ContainsKey("RWM" + promoCounter.ToString() + "RWIITEMS" + itemIndex.ToString() + "LABEL"))	//Name of the reward item
											{ 
												itemLabel = mValues["RWM" + promoCounter.ToString() + "RWIITEMS" + itemIndex.ToString() + "LABEL"];
											}

											if (mValues.ContainsKey("RWM" + promoCounter.ToString() + "RWIITEMS" + itemIndex.ToString() + "IDI"))
											{
												message1 = mValues["RWM" + promoCounter.ToString() + "RWIITEMS" + itemIndex.ToString() + "IDI"];
											}

											// The item SKU is written without quotes, so the Item
											// value is only valid JSON when the SKU is numeric.
											// The IDI value becomes the Reward field of the item.
											rewardSubSKU = rewardSubSKU + "{ \"Item\": " + rewardInvID +", " +
												"\"Reward\": \"" + message1 + "\", " +
												"\"Description\": \"" + itemLabel + "\", " +
												"\"Expiration\": \"\", " + 
												"\"SubItemCount\": 0}," ;

											subRewardCount++;
										}
										else
										{
											continueItemLoop = 0;
										}
										itemIndex++;
										
									} while (continueItemLoop == 1);

									if (rewardSubSKU != "")
									{										
										// A reward with bundled items is written as a header entry
										// with Item "0" and Reward "SKU;#$RID", followed by its
										// items. That marker is what the EFT_REWARD_REDEMPTION
										// case splits back apart.
										accItemChain = "{ \"Item\": \"0\", " +
											"\"Reward\": \"" + rewardSKU + ";#$" + rewardRRPID +"\", " +
											"\"Description\": \"" + rewardIsDesc + "\", " +
											"\"Expiration\": \"" + tempString + "\", " +
											"\"SubItemCount\": " + subRewardCount.ToString() + "}," + rewardSubSKU;

										// Caps the accumulated rewards text at 35000 characters. A
										// reward whose entries would pass the cap is skipped as a
										// whole, but the loop goes on, so a later, shorter reward
										// can still fit. rewardCount counts only entries actually
										// added, header entries included.
										if ((rewards.Length + accItemChain.Length) <= 35000)
										{
											rewardCount = rewardCount + subRewardCount;
											rewardCount++;
											rewards =  rewards + accItemChain;
										}
									}
									else
									{
										// A reward without bundled items is a single entry whose
										// Item and Reward both carry the SKU.
										accItemChain = "{ \"Item\": \"" + rewardSKU + "\", " +
											"\"Reward\": \"" + rewardSKU + "\", " +
											"\"Description\": \"" + rewardIsDesc + "\", " +
											"\"Expiration\": \"" + tempString + "\", " +
											"\"SubItemCount\": 0},";

										if ((rewards.Length + accItemChain.Length) <= 35000)
										{
											rewardCount++;
											rewards =  rewards + accItemChain;
										}
									}
								} 
								else 
								{
									continueLoop = 0;
								} 

								promoCounter++;
							} while (continueLoop == 1);

							// Removes the last comma and wraps the list with its count. When no
							// reward was found, the result is an empty string, not an empty list.
							if (rewards != "") 
							{
								rewards = rewards.Substring(0, rewards.Length - 1); //on retire le dernier virgule
								rewards = "{ \"RewardCount\": " + rewardCount.ToString() + ", \"Rewards\": [" + rewards + "] }";
							}

							promoCounter = 0;
							itemIndex = 0;

							// Walks CRP0NAME, CRP1NAME, ... and builds one display line per
							// program, made of the name padded to the screen width and a progress
							// ratio.
							do 
							{
								progressRatio = "";
								rewardIsDesc = "";

								if (mValues.ContainsKey("CRP" + promoCounter.ToString() + "NAME")) //Program reward Name
								{
									continueLoop = 1;
									rewardIsDesc = mValues["CRP" + promoCounter.ToString() + "NAME"]; //program reward Name
									
									// itemIndex stays 0 in this loop, so only counter 0 of each
									// program is read. SkuSum and Visit show value/threshold, for
									// example "3/10".
									if (mValues["CRP" + promoCounter.ToString() + "COUNTER" + itemIndex.ToString() + "TYPE"] == "SkuSum") //value for the sku threshold is X SKU for this promotion
									{
										progressRatio = mValues["CRP" + promoCounter.ToString() + "COUNTER" + itemIndex.ToString() + "VALUE"] + "/" + mValues["CRP" + promoCounter.ToString() + "COUNTER" + itemIndex.ToString() + "THRESHOLD"];
									}
									else if (mValues["CRP" + promoCounter.ToString() + "COUNTER" + itemIndex.ToString() + "TYPE"] == "Visit") //value for the sku threshold is X visits for this promotion
									{
										progressRatio = mValues["CRP" + promoCounter.ToString() + "COUNTER" + itemIndex.ToString() + "VALUE"] + "/" + mValues["CRP" + promoCounter.ToString() + "COUNTER" + itemIndex.ToString() + "THRESHOLD"];
									}
									else if (mValues["CRP" + promoCounter.ToString() + "COUNTER" + itemIndex.ToString() + "TYPE"] == "Spending") //value for the sku threshold is $ X SPENT for this promotion
									{
										// Spending counters come in cents and are shown in dollars
										// with two decimals. For example, 1250 and 5000 give
										// "$12.50/$50.00".
										progressRatio = "$"+(Convert.ToDecimal(mValues["CRP" + promoCounter.ToString() + "COUNTER" + itemIndex.ToString() + "VALUE_IN_CENTS"], CultureInfo.InvariantCulture) / 100).ToString("0.00") + "/$" + (Convert.ToDecimal(mValues["CRP" + promoCounter.ToString() + "COUNTER" + itemIndex.ToString() + "THRESHOLD_IN_CENTS"], CultureInfo.InvariantCulture) / 100).ToString("0.00");
									}

									//	Construction des chaines JSON
									if (rewardIsDesc.Length > (request.AvailableScreenWidth - 16))
									{
										// With a width of 42 the name column is 26 characters. A
										// 30-character name is cut to 23 characters plus "...",
										// which is again 26 characters.
										rewardIsDesc = rewardIsDesc.Substring(0, (request.AvailableScreenWidth - 16 - 3)) + "...";
									}

									if (progressRatio.Length < 16)
									{
										// Right-aligns the ratio in a 16-character field. For
										// example, "3/10" gets 12 leading spaces. Ratios of 16
										// characters or more are left as they are.
										progressRatio = new String(' ', 16 - progressRatio.Length) + progressRatio;
									}

									// Lines are stored with a leading space inside the quotes and
									// joined into the Progresses array below.
									rewardIsDesc = TextWithSpaceAtTheEnd(rewardIsDesc, (request.AvailableScreenWidth - 16)) + progressRatio;

									progressList += " \"" + rewardIsDesc + "\",";
									progressCount++;
								}
								else
								{
									continueLoop = 0;
								}

								promoCounter++;
							} while (continueLoop == 1);

							// Construction de la chaine JSON
							if (progressList != "") { 
								progressList = progressList.Substring(0, progressList.Length - 1);
								progressList = "{ \"ProgressCount\": " + progressCount.ToString() + ", \"Progresses\": [" + progressList + "] }";
							}
						}
					} 
					break;

				case (int)eTransaction.EFT_BALANCE: //56
					if (request.Language == (int)eLanguage.ENGLISH)
					{
						message = "Balance: \t";
					}
					else if (request.Language == (int)eLanguage.FRENCH)
					{
						message = "Solde: \t";
					}

					requestResult = MakeRequestFit(
						Fit_Loyalty_Transaction(request), 
						Build_Loyalty_Balance_Query(request), 
						request.LogPath, 
						"", 
						timeOut,
						"",
						"",
						request.LOY_UserPw);
					// All four balance keys must be present, or none of them is used and the
					// points stay 0.
					if (requestResult && mValues.ContainsKey("PTT") && mValues.ContainsKey("BLT") && mValues.ContainsKey("PTA") && mValues.ContainsKey("BLA"))
					{
						loyPtsTotal = Convert.ToInt32(Convert.ToDecimal(mValues["PTT"], CultureInfo.InvariantCulture) * 100);
						loyPtsTotalDollars = Convert.ToInt32(Convert.ToDecimal(mValues["BLT"], CultureInfo.InvariantCulture) * 100);
						loyPtsAvailable = Convert.ToInt32(Convert.ToDecimal(mValues["PTA"], CultureInfo.InvariantCulture) * 100);
						loyPtsAvailableDollars = Convert.ToInt32(Convert.ToDecimal(mValues["BLA"], CultureInfo.InvariantCulture) * 100);
					}
					break;

				case (int)eTransaction.EFT_LOY_REDEMPTION: //60
					if (request.Language == (int)eLanguage.ENGLISH)
					{
						message = "Points redemption: \t";
					}
					else if (request.Language == (int)eLanguage.FRENCH)
					{
						message = "Rachat de points: \t";
					}

					//	On fait d'abord une sollicitation pour obtenir le solde de l'usager
					requestResult = MakeRequestFit(
						Fit_Loyalty_Transaction(request), 
						Build_Loyalty_Balance_Query(request), 
						request.LogPath, 
						"", 
						timeOut,
						"",
						"",
						request.LOY_UserPw);

					// The available dollar balance (BLA, in cents) is the ceiling for the
					// redemption. If BLA is missing, the ceiling stays 0 and the redemption falls
					// into the no-amount branch.
					if (requestResult == true) 
					{
						if (mValues.ContainsKey("BLA"))
						{
							loyPtsAvailableDollars	 = Convert.ToInt32(Convert.ToDecimal(mValues["BLA"], CultureInfo.InvariantCulture) * 100);
						}

						//	Vérification que le montant demandé est disponible sinon on assigne
						//	le montant maximal possible
						if (request.Amount > loyPtsAvailableDollars)
						{
							// Clamps the requested amount to what is available. For example, a
							// request of 5000 with 3250 available becomes 3250. request.Amount
							// itself is changed, so the redemption and commit queries use the
							// clamped value.
							request.Amount = loyPtsAvailableDollars;
						}

						// Only a positive amount triggers redemption, then commit, then reward
						// detail, each request depending on the previous one succeeding.
						if (request.Amount > 0)
						{
							requestResult = MakeRequestFit(
								Fit_Loyalty_Transaction(request), 
								Build_Loyalty_Redemption_Query(request), 
								request.LogPath, 
								"", 
								timeOut,
								"",
								"",
								request.LOY_UserPw);
							
							if (requestResult == true) 
							{
								if (mValues.ContainsKey("TCN"))
								{
									// The transaction number is uppercased before it is stored and
									// before it is sent back as TCR in the commit below.
									noTransaction = mValues["TCN"].ToUpper();
								}

								if (mValues.ContainsKey("AMT"))
								{
									amount = Convert.ToInt32(Convert.ToDecimal(mValues["AMT"], CultureInfo.InvariantCulture) * 100);
								}

								if (mValues.ContainsKey("LOYREDEEMABLE")) 
								{
									if (mValues["LOYREDEEMABLE"] == "yes") 
									{
										loyRedeemable = 1;
									}
								}

								if (mValues.ContainsKey("PTT"))
								{
									loyPtsTotal = Convert.ToInt32(Convert.ToDecimal(mValues["PTT"], CultureInfo.InvariantCulture) * 100);
								}

								if (mValues.ContainsKey("BLT"))
								{
									loyPtsTotalDollars = Convert.ToInt32(Convert.ToDecimal(mValues["BLT"], CultureInfo.InvariantCulture) * 100);
								}

								if (mValues.ContainsKey("PTA"))
								{
									loyPtsAvailable = Convert.ToInt32(Convert.ToDecimal(mValues["PTA"], CultureInfo.InvariantCulture) * 100);
								}

								if (mValues.ContainsKey("BLA"))
								{
									loyPtsAvailableDollars = Convert.ToInt32(Convert.ToDecimal(mValues["BLA"], CultureInfo.InvariantCulture) * 100);
								}
								printHeader = 1;
								i = 0;
								do 
								{
									if (mValues.ContainsKey("CTM" + i.ToString())) 
									{
										continueLoop = (requestResult == true) ? 1 : 0;
										discountsMessage[i] = mValues["CTM" + i.ToString()];
									} 
									else 
									{
										continueLoop = 0;
									}
									i++;
								} while (continueLoop == 1);

								//	Faire une commit 
								request.NoTransaction = noTransaction;

								// Commits the redemption that the previous request created,
								// referenced by NoTransaction. Result and message come from the
								// commit reply, not from the redemption reply.
								requestResult = MakeRequestFit(
									Fit_Loyalty_Transaction(request), 
									Build_Loyalty_Commit_Query(request), 
									request.LogPath, 
									"", 
									timeOut,
									"",
									"",
									request.LOY_UserPw);

								if (requestResult == true)
								{
									messageSet = true;
									if (mValues.ContainsKey("RES"))
									{
										code = Convert.ToInt32(mValues["RES"]);
										if (mValues["RES"] == "1")
										{
											result = 1;
										}
									}
									if (mValues.ContainsKey("MSG")) 
									{
										message += mValues["MSG"];
										if (code != 1) 
										{
											message +=  " (" + code.ToString() + ")";
										}
									} 
									else if (getMessage == false) //	S'assurer de ne pas ajouter plus d'un message
									{
										if (result == 1) 
										{
											message += successMessage(request.Language);
										} 
										else 
										{
											message += connectionErrorMessage(request.Language);
										}
									}
									// Refreshes the reward detail keys for the receipt. Its
									// outcome replaces requestResult, but when result is 1 the
									// block after the switch sets requestResult to true again.
									requestResult = MakeRequestFit(
										Fit_Loyalty_Transaction(request), 
										Build_Loyalty_Reward_Detail_Information_Query(request), 
										request.LogPath, 
										"", 
										timeOut,
										"",
										"",
										request.LOY_UserPw);
								}
							}
						}
						else	//	Si le montant est 0, il faut que la transaction ne soit pas une réussite
						{
							// Clearing mValues keeps the common block from finding RES or MSG, and
							// getMessage keeps it from appending the connection-error text. The
							// message is therefore the prefix plus the no-amount text, with result
							// 0.
							result = 0;
							message += noAmountAvailable(request.Language);
							getMessage = true;
							mValues.Clear();
						}
					}					
					break;

				case (int)eTransaction.EFT_DISCOUNT_PROMOTIONS: //59
					if (request.Language == (int)eLanguage.ENGLISH)
					{
						message = "Discount promotions: \t";
					}
					else if (request.Language == (int)eLanguage.FRENCH)
					{
						message = "Escomptes promotionnels: \t";
					}

					// The available-promotions request sends the cart items as the XML body so the
					// host can evaluate the promotions against them.
					requestResult = MakeRequestFit(
						Fit_Loyalty_Transaction(request), 
						Build_Loyalty_Discount_Promotions_Available_Query(request), 
						request.LogPath, 
						Build_Items_Accumulation_Body(request), 
						timeOut,
						"",
						"",
						request.LOY_UserPw);

					if (requestResult == true) 
					{
						promoCounter = 0;
						do 
						{
							discountDescription = "";
							typeDiscount = 0;
							valueDiscount = "";
							idDiscount = "";

							// Walks PRI0NAME, PRI1NAME, ... until the first missing index. ID,
							// TYPE and VALUE are optional for each promotion. An unknown TYPE
							// leaves the type at 0 and the value empty.
							if (mValues.ContainsKey("PRI" + promoCounter.ToString() + "NAME")) 
							{
								continueLoop = 1;
								discountDescription = mValues["PRI" + promoCounter.ToString() + "NAME"];
								
								if (mValues.ContainsKey("PRI" + promoCounter.ToString() + "ID")) 
								{
									idDiscount = mValues["PRI" + promoCounter.ToString() + "ID"];
								}

								if (mValues.ContainsKey("PRI" + promoCounter.ToString() + "TYPE")) 
								{
									if (mValues["PRI" + promoCounter.ToString() + "TYPE"] == "percent") 
									{
										typeDiscount = (int)eDiscountType.PERCENT;
										if (mValues.ContainsKey("PRI" + promoCounter.ToString() + "VALUE")) 
										{
											// Percent values are scaled by 10000. For example,
											// "0.15" becomes 1500.
											valueDiscount = Convert.ToString(Convert.ToInt32(Convert.ToDecimal(mValues["PRI" + promoCounter.ToString() + "VALUE"], CultureInfo.InvariantCulture) * 10000));
										} 
										else 
										{
											valueDiscount = "0";
										}
									}
									else if (mValues["PRI" + promoCounter.ToString() + "TYPE"] == "amount") 
									{
										typeDiscount = (int)eDiscountType.AMOUNT;
										if (mValues.ContainsKey("PRI" + promoCounter.ToString() + "VALUE")) 
										{
											// Amount values are scaled to cents. For example,
											// "5.00" becomes 500. Code values further down are
											// passed through as text.
											valueDiscount = Convert.ToString(Convert.ToInt32(Convert.ToDecimal(mValues["PRI" + promoCounter.ToString() + "VALUE"], CultureInfo.InvariantCulture) * 100));
										} 
										else 
										{
											valueDiscount = "0";
										}
									}
									else if (mValues["PRI" + promoCounter.ToString() + "TYPE"] == "code")
									{
										typeDiscount = (int)eDiscountType.CODE;
										if (mValues.ContainsKey("PRI" + promoCounter.ToString() + "VALUE"))
										{
											valueDiscount = mValues["PRI" + promoCounter.ToString() + "VALUE"];
										}
										else
										{
											valueDiscount = "";
										}
									}
								}


								// The Discount field joins the type number and the promotion ID
								// into one unquoted number. For example, type 1 and ID "42" give
								// 142. Build_Loyalty_Accumulation_Query later splits such a value
								// back into its first digit and the remainder.
								discountsList +=  "{ \"Discount\": " +  typeDiscount.ToString() + idDiscount + ", " +
										"\"Description\": \"" + discountDescription + "\", " + 	//	Description of the current promo
										"\"Type\": " +  typeDiscount.ToString() + ", " + 			//	Type of discount (%)
										"\"Value\": \"" + valueDiscount + "\"},";	// Discount amount for the current promo
			
								nbrDiscount++;
							}
							else
							{
								continueLoop = 0;
							}
							promoCounter++;
						} while (continueLoop == 1);

						//	Liste de discounts au format JSON
						if (discountsList != "") {
							discountsList = discountsList.Substring(0, discountsList.Length - 1); //on retire le dernier virgule
							discountsList = "{ \"DiscountCount\": " + nbrDiscount.ToString() + ", \"Discounts\": [" + discountsList + "] }";
						}
					}					
					break;
				// These types are accepted but post nothing. mValues stays empty, so the common
				// block reports failure with the connection-error text.
				case (int)eTransaction.EFT_LOY_CONFIG:
					break;
				case (int)eTransaction.EFT_CREATE_ELOYALTY_HEADER:
					break;
				case (int)eTransaction.EFT_COMPLETE_CANCEL_SALE:
					break;
				case (int)eTransaction.EFT_QUERY_REWARD_DETAIL:
					break;
			}

			// Le message n'a pas encore été défini
			if (!messageSet)
			{
				// Reached by every case that did not fix its message itself. RES gives the code,
				// and only RES "1" sets result to 1. MSG is appended to the prefix, with the code
				// added when it is not 1. For example, RES 3 and MSG "X" give "Balance: \tX (3)".
				// Without MSG, the success or connection-error text is appended instead.
				if (mValues.ContainsKey("RES"))
				{
					code = Convert.ToInt32(mValues["RES"]);
					if (mValues["RES"] == "1")
					{
						result = 1;
					}
				}
				if (mValues.ContainsKey("MSG")) 
				{
					message += mValues["MSG"];
					if (code != 1) 
					{
						message +=  " (" + code.ToString() + ")";
					}
				} 
				else if (getMessage == false) //	S'assurer de ne pas ajouter plus d'un message
				{
					if (result == 1) 
					{
						message += successMessage(request.Language);
					} 
					else 
					{
						message += connectionErrorMessage(request.Language);
					}
				}
			}
			else if (messageSet && result == 1) // Message défini et requête réussie
			{
				// When the message was fixed on a successful result, requestResult is forced to
				// true so that the receipt is still built after a failed final request.
				// Redeemability defaults to 1 when the host never sent LOYREDEEMABLE.
				requestResult = true;
				if (!redeemableFound) 
				{
					loyRedeemable = 1;
				}
			}

			// Common fields are set for every type. The five custom-message slots are copied even
			// when empty.
			response.Acquirer = request.Acquirer;
			response.TransactionType = request.TransactionType;
			response.Result = result;
			response.Code = code;
			response.Message = message;
			response.CustomMessage[0] = discountsMessage[0];
			response.CustomMessage[1] = discountsMessage[1];
			response.CustomMessage[2] = discountsMessage[2];
			response.CustomMessage[3] = discountsMessage[3];
			response.CustomMessage[4] = discountsMessage[4];
			
			// Each group of types receives only the fields its case fills. Fields of other groups
			// are left unchanged on response.
			if (request.TransactionType == (int)eTransaction.EFT_SEARCH_PROFILE) 
			{
				response.ProfilesList = profilesList;
			} 
			else if (request.TransactionType == (int)eTransaction.EFT_CARD_INFO || request.TransactionType == (int)eTransaction.EFT_BALANCE) 
			{
				// EFT_BALANCE shares this group with card info. Its rewards, progress and header
				// fields are therefore the initial empty values unless the balance case changed
				// them.
				response.LoyPtsTotal = loyPtsTotal;
				response.LoyPtsTotalDollars = loyPtsTotalDollars;
				response.LoyPtsAvailable = loyPtsAvailable;
				response.LoyPtsAvailableDollars = loyPtsAvailableDollars;
				response.LoyRedeemable = loyRedeemable;
				response.RewardsList = rewards;
				response.ProgressList = progressList;
				response.PrintHeader = printHeader; //  1 = Entêtes disponibles
				response.LastName = lastName;
			}
			else if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION || request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION) 
			{
				response.NoTransaction = noTransaction;
				response.Total = amount;
				response.LoyPtsTotal = loyPtsTotal;
				response.LoyPtsTotalDollars = loyPtsTotalDollars;
				response.LoyPtsAvailable = loyPtsAvailable;
				response.LoyPtsAvailableDollars = loyPtsAvailableDollars;
				response.LoyRedeemable = loyRedeemable;
				response.RewardsList = rewards;
				response.ProgressList = progressList;
				response.PrintHeader = printHeader; //  1 = Entêtes disponibles
				// PrintReceipt reuses printHeader, so both are 1 exactly when the host request of
				// the case succeeded.
				response.PrintReceipt = printHeader; // 1 = Print le recu
			} 
			else if (request.TransactionType == (int)eTransaction.EFT_ACCUMULATION_CANCEL || request.TransactionType == (int)eTransaction.EFT_REDEMPTION_CANCEL || request.TransactionType == (int)eTransaction.EFT_COMPLETE_CANCEL || request.TransactionType == (int)eTransaction.EFT_REWARD_REDEMPTION) 
			{
				response.NoTransaction = noTransaction;
				response.Total = amount;
				response.PrintHeader = printHeader;
				response.PrintReceipt = printHeader;
				response.LastName = lastName;
			} 
			else if (request.TransactionType == (int)eTransaction.EFT_DISCOUNT_PROMOTIONS) 
			{
				response.DiscountsList = discountsList;
			}
			else if (request.TransactionType == (int)eTransaction.EFT_CREATE_VIRTUAL_CARD) 
			{
				response.NoCard = noCard;
			}

			//	Les récompenses n'ont un ticket que si LOY_PrintRewardReceipt = 1
			printReceipt = request.TransactionType == (int)eTransaction.EFT_CARD_INFO
				|| request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION
				|| request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION
				|| request.TransactionType == (int)eTransaction.EFT_ACCUMULATION_CANCEL
				|| request.TransactionType == (int)eTransaction.EFT_REDEMPTION_CANCEL
				|| ((request.TransactionType == (int)eTransaction.EFT_REWARD_REDEMPTION || request.TransactionType == (int)eTransaction.EFT_COMPLETE_CANCEL)
					&& request.LOY_PrintRewardReceipt == 1);

			// The receipt is built only for qualifying types whose request succeeded. Otherwise
			// both print flags are cleared so that the caller prints nothing, even when they were
			// set to 1 above.
			if (printReceipt && requestResult)
			{
				BuildReceipt(
					request, 
					response);
			} 
			else 
			{
				response.PrintHeader = 0; // 1 = Entêtes disponibles
				response.PrintReceipt = 0; // Pas de ticket
			}

			// The return value carries no outcome. Callers must read response.Result.
			return true;
		}

		/// <summary>
		/// Masks a card number for the receipt. Every ";" and "?" is removed first, then numbers
		/// longer than 10 characters keep their first 6 and last 4 characters with "*" in between.
		/// </summary>
		private string GetMaskedNumber(string noCard)
		{
			string maskedNumber = "";

			noCard = noCard.Replace(";", ""); //	Enlever tous les ";"
			noCard = noCard.Replace("?", ""); //	Enlever tous les "?"

			if (noCard.Length > 10) 
			{
				// For example, a 16-character number becomes 6 characters, 6 stars and 4
				// characters. An 11-character number gets a single star. Numbers of 10 characters
				// or fewer are printed unmasked.
				maskedNumber = noCard.Substring(0, 6) + new String('*', (noCard.Length - 10)) + noCard.Substring(noCard.Length - 4, 4);
			} 
			else 
			{
				maskedNumber = noCard;
			}

			return maskedNumber;
		}

		/// <summary>
		/// Builds two tagged receipts from request, response and the current mValues.
		/// receiptBuilder gets every section, while receiptBuilder2 skips a few lines such as
		/// station, clerk, invoice and points redeemed. Both are serialized with ToJson into
		/// TaggedCustomerReceipt and TaggedCustomerShortReceipt. Any exception is logged and
		/// swallowed, in which case neither receipt field is set.
		/// </summary>
		private void BuildReceipt(IVelbeTecRequest request, IVelbeTecResponse response) 
		{			
			TaggedReceiptBuilder	receiptBuilder;
			TaggedReceiptBuilder	receiptBuilder2;
			string					message;
			string					messageTemp;
			string					reward;
			string					rewardTemp;
			string					sku;
			string					expiration;
			int						rewardCount;
			int						subRewardCount;
			bool					printHeader;
			bool					continueLoop;
			int						repeatedCounter;
			ArrayList				actualRewards;
			ArrayList				actualExpirations;
			ArrayList				actualSKUs;
			ArrayList				actualRepetitions;
			int						count;
			int						caractersCount;
			int						totalCaractersCount;
			int						size;
			int						i;
			int						j;

			// Variables pour la prevention de la repetition de rewards
			receiptBuilder	= new TaggedReceiptBuilder();
			// receiptBuilder feeds the full receipt and receiptBuilder2 the short one. Each line
			// below is added to one or both of them, so changing a section means deciding which
			// receipt gets it.
			receiptBuilder2 = new TaggedReceiptBuilder();
			message			= "";
			messageTemp		= "";
			reward			= "";
			rewardTemp		= "";
			sku				= "";
			expiration 		= "";
			rewardCount		= 0;
			subRewardCount 	= 0;
			printHeader		= false;
			continueLoop	= false;
			repeatedCounter = 0;
			size			= 0;
			count			= 0;
			caractersCount  = 0;
			totalCaractersCount  = 0;
			i				= 0;
			j				= 0;
			actualRewards 		= new ArrayList();
			actualExpirations 	= new ArrayList();
			actualSKUs 			= new ArrayList();
			actualRepetitions 	= new ArrayList();

			// Only card info measures its response size. For other types size stays 0, so they
			// always pass the limit check below.
			if (request.TransactionType == (int)eTransaction.EFT_CARD_INFO) 
			{
				size = response.ToStringCardInfo().Length;
			}

			try 
			{
				// Card info responses of 41500 characters or more get no receipt at all; the
				// method returns without setting either receipt.
				if (size < 41500) 
				{
					if (request.TransactionType == (int)eTransaction.EFT_CARD_INFO) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "CARD INFO";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "INFORMATION DE LA CARTE";
						}

						// The card info title goes only to the full receipt, unlike the other
						// titles, which go to both.
						receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
					} 
					else if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "POINTS ACCUMULATION";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "ACCUMULATION DES POINTS";
						}

						receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
					} 
					else if (request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "POINTS REDEMPTION";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "RACHAT DE POINTS";
						}

						receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
					} 
					else if (request.TransactionType == (int)eTransaction.EFT_ACCUMULATION_CANCEL) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "ACCUMULATION CANCEL";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "ANNULATION D'ACCUMULATION";
						}

						receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
					} 
					else if (request.TransactionType == (int)eTransaction.EFT_REDEMPTION_CANCEL) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "REDEMPTION CANCEL";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "ANNULATION DE RACHAT";
						}

						receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
					} 
					else if (request.TransactionType == (int)eTransaction.EFT_REWARD_REDEMPTION) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "REWARD REDEMPTION";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "UTILISATION DE RECOMPENSE";
						}

						receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
					} 
					else if (request.TransactionType == (int)eTransaction.EFT_COMPLETE_CANCEL) 
					{
						if (request.Language == (int)eLanguage.ENGLISH)
						{
							message = "REWARD REDEMPTION CANCEL";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							message = "ANNULATION DE RECOMPENSE";
						}

						receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
					}

					receiptBuilder.AddEmptyLine();
					receiptBuilder2.AddEmptyLine();

					// Card info receipts carry no confirmation, station, clerk, invoice or amount
					// lines.
					if (request.TransactionType != (int)eTransaction.EFT_CARD_INFO) 
					{
						//	Ligne #4 à #5 - Numéro de confirmation
						message = Convert.ToString(response.NoTransaction);

						if (request.Language == (int)eLanguage.ENGLISH)
						{
							messageTemp = "CONFIRMATION #: ";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							messageTemp = "NO CONFIRMATION: ";
						}
						receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
					}

					//	Ligne #5 à #6 - Date/heure
					message = DateCourante() + " " + HeureCourante();

					// The date and time come from DateCourante and HeureCourante at the moment the
					// receipt is built, not from the host reply.
					if (request.Language == (int)eLanguage.ENGLISH)
					{
						messageTemp = "DATE/TIME: ";
					}
					else if (request.Language == (int)eLanguage.FRENCH)
					{
						messageTemp = "DATE/HEURE: ";
					}
					receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
					receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

					// Station and clerk lines are added to the full receipt only.
					if (request.TransactionType != (int)eTransaction.EFT_CARD_INFO) 
					{
						//	Ligne #6 à #7 - No Station
						message = Convert.ToString(request.NoStation);

						if (request.Language == (int)eLanguage.ENGLISH)
						{
							messageTemp = "WORKSTATION: ";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							messageTemp = "NO STATION: ";
						}
						receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

						//	Ligne #7 à #8 - No Employé
						message = Convert.ToString(request.NoEmployee);

						if (request.Language == (int)eLanguage.ENGLISH)
						{
							messageTemp = "CLERK: ";
						}
						else if (request.Language == (int)eLanguage.FRENCH)
						{
							messageTemp = "NO COMMIS: ";
						}
						receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

						//	Ligne 8 à #9 - No Facture
						if (request.NoCheck != 0) 
						{
							// The invoice line appears only when NoCheck is not 0.
							message = Convert.ToString(request.NoCheck);

							if (request.Language == (int)eLanguage.ENGLISH)
							{
								messageTemp = "INVOICE #: ";
							}
							else if (request.Language == (int)eLanguage.FRENCH)
							{
								messageTemp = "NO FACTURE: ";
							}
							receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						}

						//	Ligne #10 à #11 - Montant accumulé/rachété/transaction annulée
						if (mValues.ContainsKey("AMT")) 
						{
							// The amount is printed as the raw AMT string from the host with a "$"
							// prefix, not the cents value stored in response.Total.
							if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION || request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION || request.TransactionType == (int)eTransaction.EFT_ACCUMULATION_CANCEL || request.TransactionType == (int)eTransaction.EFT_REDEMPTION_CANCEL) 
							{
								message = "$" + Convert.ToString(mValues["AMT"]);

								if (request.Language == (int)eLanguage.ENGLISH)
								{
									messageTemp = "AMOUNT: ";
								}
								else if (request.Language == (int)eLanguage.FRENCH)
								{
									messageTemp = "MONTANT: ";
								}
								receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
								receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							}
						}
					}

					// Card number
					message = GetMaskedNumber(request.NoCard);

					// The card number shown is the masked form produced by GetMaskedNumber, after
					// the "M" removal done in SendLoyaltyTransaction.
					if (request.Language == (int)eLanguage.ENGLISH)
					{
						messageTemp = "LOYALTY CARD: ";
					}
					else if (request.Language == (int)eLanguage.FRENCH)
					{
						messageTemp = "CARTE FIDELITE: ";
					}
					receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
					receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

					receiptBuilder.AddEmptyLine();

					//	Description et Code de la recompense redéèmée
					if (request.TransactionType == (int)eTransaction.EFT_REWARD_REDEMPTION || request.TransactionType == (int)eTransaction.EFT_COMPLETE_CANCEL)
					{
						// Wraps the reward label at spaces. The first line is prefixed by
						// "DESCRIPTION: " and holds at most 40 minus the header length characters,
						// which is 27 for this header. A label that fits on one line is printed
						// with AddLeftRight. Longer labels are printed with AddLeft and their last
						// piece right-aligned.
						if (mValues.ContainsKey("RWILBL")) 
						{
							reward = Convert.ToString(mValues["RWILBL"]);

							
							if (request.Language == (int)eLanguage.ENGLISH)
							{
								messageTemp = "DESCRIPTION: ";
							}
							else if (request.Language == (int)eLanguage.FRENCH)
							{
								messageTemp = "DESCRIPTION: ";
							}

							int h = 0, headerLength = 0;
							i = 0;
							j = 0;
							continueLoop = false;

							// headerLength is measured once, so every wrapped line, not only the
							// first, is limited to 40 minus the header length characters.
							headerLength = messageTemp.Length;

							while (i < reward.Length)
							{
								// i advances to the next space after the current position. h
								// remembers the last space at which the current piece still fit,
								// and j marks where the current piece starts.
								i = reward.IndexOf(" ", i + 1);
								if (i == -1) { //	Si la position est -1, on est a la fin de la chaine
									i = reward.Length;
									// At the end of the label, a remainder longer than 40
									// characters is cut back to the last fitting space h. The loop
									// then carries on from there with the rest of the label.
									if (((i - j)) > 40 && h > j) {
										i = h;
									}
									message = reward.Substring(j, (i - j));												

									if (continueLoop)
									{
										receiptBuilder.AddRight(message.TrimStart(), TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
										receiptBuilder2.AddRight(message.TrimStart(), TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
									} 
									else 
									{
										receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
										receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
									}
									continueLoop = true;
									j = i;
								}

								//	40 Charactéres maximum par ligne, on suit donc le compte des longueurs de sous-chaînes et des espaces qui les séparent
								if (((i - j)) <= (40 - headerLength)) 
								{
									// The piece from j to i still fits, so i becomes the new
									// fallback break point.
									h = i;
								} 
								else if (((i - j)) > (40 - headerLength)) 
								{ 
									// The piece is too long, so it is cut at the last fitting
									// space. If there is no such space after j, the whole
									// over-long word goes on one line.
									if (h > j) {
										i = h;
									}
									message = reward.Substring(j, (i - j));
									if (continueLoop == false) {
										message = messageTemp + message.TrimStart();
									}
									continueLoop = true;	//	Continuer la boucle pour le reliquat de la chaine
									j = i;
									receiptBuilder.AddLeft(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
									receiptBuilder2.AddLeft(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
								}
							}
						}

						// The SKU line follows the description for reward redemptions and their
						// cancels, when the host returned SKU.
						if (mValues.ContainsKey("SKU"))
						{
							message = Convert.ToString(mValues["SKU"]);

							if (request.Language == (int)eLanguage.ENGLISH)
							{
								messageTemp = "CODE: ";
							}
							else if (request.Language == (int)eLanguage.FRENCH)
							{
								messageTemp = "CODE: ";
							}
							receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						}
					}

					// Uses response.LoyRedeemable set by SendLoyaltyTransaction. The notice goes
					// to the full receipt only.
					if ((request.TransactionType == (int)eTransaction.EFT_CARD_INFO) && (response.LoyRedeemable == 0)) 
					{
						if (request.Language == (int)eLanguage.ENGLISH) 
						{
							receiptBuilder.AddCenter("Incomplete profile:", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							receiptBuilder.AddCenter("cannot redeem points and/or rewards.", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						} 
						else if (request.Language == (int)eLanguage.FRENCH) 
						{
							receiptBuilder.AddCenter("Profil incomplet:", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							receiptBuilder.AddCenter("impossible d'utiliser les points", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							receiptBuilder.AddCenter("et/ou les recompenses.", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						}
						receiptBuilder.AddEmptyLine();
					}

					//	Section points
					if (request.LOY_PtsTotal == 1 || request.LOY_PtsTotalDollars == 1 || request.LOY_PtsAvailable == 1 || request.LOY_PtsAvailableDollars == 1 || request.LOY_PtsEarned == 1 || request.LOY_PortionPromoPts == 1 || request.LOY_PtsEarnedDollars == 1 || request.LOY_RewardEarned == 1) 
					{
						// The points-detail title is printed when at least one points flag is on
						// and the type carries points. It appears even if none of the following
						// values are present in mValues.
						if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION || request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION || request.TransactionType == (int)eTransaction.EFT_CARD_INFO) 
						{
							if (request.Language == (int)eLanguage.ENGLISH)
							{
								message = "POINTS DETAIL";
							}
							else if (request.Language == (int)eLanguage.FRENCH)
							{
								message = "DETAIL DES POINTS";
							}

							receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							receiptBuilder.AddEmptyLine();
						}
					}

					// Points redeemed come from PTS and are shown on the full receipt only,
					// without any flag check.
					if (request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION) 
					{
						if (mValues.ContainsKey("PTS")) 
						{
							message = Convert.ToString(mValues["PTS"]);

							if (request.Language == (int)eLanguage.ENGLISH)
							{
								messageTemp = "POINTS REDEEMED: ";
							}
							else if (request.Language == (int)eLanguage.FRENCH)
							{
								messageTemp = "POINTS RACHETES: ";
							}
							receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						}
					}

					// For accumulation the same PTS key is labelled as points earned and appears
					// on both receipts.
					if (request.LOY_PtsEarned == 1) 
					{
						if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION) 
						{
							if (mValues.ContainsKey("PTS")) 
							{
								message = Convert.ToString(mValues["PTS"]);

								if (request.Language == (int)eLanguage.ENGLISH)
								{
									messageTemp = "POINTS EARNED: ";
								}
								else if (request.Language == (int)eLanguage.FRENCH)
								{
									messageTemp = "POINTS ACCUMULES: ";
								}
								receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
								receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							}
						}
					}

					// PTP is only printed when the host returned it and the flag is on.
					if (request.LOY_PortionPromoPts == 1) 
					{
						if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION) 
						{
							if (mValues.ContainsKey("PTP"))	//	Renvoyé seulement si PortionPromoPts est yes
							{
								message = Convert.ToString(mValues["PTP"]);

								if (request.Language == (int)eLanguage.ENGLISH)
								{
									messageTemp = "PORTION OF PROMO POINTS: ";
								}
								else if (request.Language == (int)eLanguage.FRENCH)
								{
									messageTemp = "PORTION POINTS PROMO: ";
								}
								receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
								receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							}
						}
					}

					// BLP is printed as the raw host string with a "$" prefix, for accumulations
					// and redemptions.
					if (request.LOY_PtsEarnedDollars == 1) 
					{
						if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION || request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION) 
						{
							if (mValues.ContainsKey("BLP")) 
							{
								message = "$" + Convert.ToString(mValues["BLP"]);

								if (request.Language == (int)eLanguage.ENGLISH)
								{
									messageTemp = "POINTS EARNED VALUE: ";
								}
								else if (request.Language == (int)eLanguage.FRENCH)
								{
									messageTemp = "VALEUR POINTS ACCUMULES: ";
								}
								receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
								receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							}
						}
					}

					// Valeur, Message et Expiration de recompenses gagnées
					if (request.LOY_RewardEarned == 1) 
					{
						// Lists earned rewards. RWECNT gives the count, and RWEMSG and RWEEXP hold
						// semicolon-separated messages and expiries in matching order.
						if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION) 
						{
							if (mValues.ContainsKey("RWECNT")) 
							{
								count = Convert.ToInt32(mValues["RWECNT"]);

								string[] messages = new string[0];
            					string[] expirations = new string[0];

								continueLoop = false;

								if (mValues.ContainsKey("RWEMSG"))
								{
									messages = mValues["RWEMSG"].Split(';');
								}

								if (mValues.ContainsKey("RWEEXP"))
								{
									expirations = mValues["RWEEXP"].Split(';');
								}

								// The count is limited to the number of messages and never goes
								// below 0. For example, RWECNT 5 with three messages gives 3, so
								// the indexing below stays inside messages.
								count = Math.Max(0, Math.Min(count, messages.Length));

								// A shorter expiry list is padded with null entries up to the
								// count, so expirations[i] can be read for every message.
								if (expirations.Length < count)
								{
									Array.Resize(ref expirations, count);
								}

								for (i = 0; i < count; i++) 
								{
									reward = "";
									expiration = "";
									reward = messages[i];
									expiration = expirations[i];

									// Only adjacent duplicates are merged: a run of identical
									// message and expiry is printed once, on its last entry. For
									// example, messages A;A;B give "2 x A" and then "B". A;B;A
									// prints A twice.
									if ((i + 1) < count)
									{
										if (reward == messages[i + 1] && expiration == expirations[i + 1])
										{
											repeatedCounter++; // se rappelle le nombre de fois que la reward est répétée
											continueLoop = true;
										} 
										else 
										{
											continueLoop = false;
										}
									}
									else 
									{
										continueLoop = false;
									}

									if (continueLoop == false)
									{
										message = new String('-', 10);
										receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
										receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

										caractersCount = 0;
										totalCaractersCount = 0;
										j = 0;
										
										// repeatedCounter counts the extra copies, so two
										// identical entries print as "2 x ".
										if (repeatedCounter > 0) 
										{
											//	La reward est répétée plusieurs fois, on ajoute le compteur de répétition en début de message
											reward = Convert.ToString(repeatedCounter + 1) + " x " + reward;
										}
										
										// Centered wrapping at 40 characters. totalCaractersCount
										// marks the start of the current line and caractersCount
										// the last space at which the line still fit.
										while (j < reward.Length) 
										{
											j = reward.IndexOf(" ", j + 1);
											if (j == -1) 
											{ //	Si la position est -1, on est a la fin de la chaine
												j = reward.Length;
												if (j - totalCaractersCount > 40)
												{
													j = caractersCount;
												}
												message = reward.Substring(totalCaractersCount, (j - totalCaractersCount));
												totalCaractersCount = j;
												receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
												receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
											}

											//	40 Charactéres maximum par ligne, on suit donc le compte des longueurs de sous-chaînes et des espaces qui les séparent												
											if ((j - totalCaractersCount) <= 40) 
											{
												caractersCount = j;													
											} 
											else if ((j - totalCaractersCount) > 40) 
											{ 
												j = caractersCount;
												message = reward.Substring(totalCaractersCount, (j - totalCaractersCount));
												totalCaractersCount = j;
												receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
												receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
											}
										}

										if (expiration != "")
										{
											if (request.Language == (int)eLanguage.ENGLISH)
											{
												expiration = "expiry: " + expiration;
											}
											else if (request.Language == (int)eLanguage.FRENCH)
											{
												expiration = "expiration: " + expiration;
											}
											receiptBuilder.AddCenter(expiration, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
											receiptBuilder2.AddCenter(expiration, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
										}
										repeatedCounter = 0;
									}
								}

								// A dashed separator comes before each printed reward group, and
								// one more closes the list when at least one reward was counted.
								if (count > 0) 
								{
									message = new String('-', 10);
									receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
									receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
								}

								receiptBuilder.AddEmptyLine();
							}
						}
					}

					if (request.LOY_PtsTotal == 1) 
					{
						if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION || request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION || request.TransactionType == (int)eTransaction.EFT_CARD_INFO) 
						{
							// Response points are stored in hundredths and printed with two
							// decimals. For example, 123456 prints as "1234.56".
							message = (Convert.ToDecimal(response.LoyPtsTotal, CultureInfo.InvariantCulture) / 100).ToString("0.00");

							if (request.Language == (int)eLanguage.ENGLISH)
							{
								messageTemp = "TOTAL POINTS: ";
							}
							else if (request.Language == (int)eLanguage.FRENCH)
							{
								messageTemp = "TOTAL DES POINTS: ";
							}
							receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						}
					}

					if (request.LOY_PtsTotalDollars == 1) 
					{
						if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION|| request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION || request.TransactionType == (int)eTransaction.EFT_CARD_INFO) 
						{
							message = "$" + (Convert.ToDecimal(response.LoyPtsTotalDollars, CultureInfo.InvariantCulture) / 100).ToString("0.00");

							if (request.Language == (int)eLanguage.ENGLISH)
							{
								messageTemp = "TOTAL AMOUNT: ";
							}
							else if (request.Language == (int)eLanguage.FRENCH)
							{
								messageTemp = "MONTANT TOTAL: ";
							}
							receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						}
					}

					if (request.LOY_PtsAvailable == 1) 
					{
						if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION || request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION || request.TransactionType == (int)eTransaction.EFT_CARD_INFO) 
						{
							message = (Convert.ToDecimal(response.LoyPtsAvailable, CultureInfo.InvariantCulture) / 100).ToString("0.00");

							if (request.Language == (int)eLanguage.ENGLISH)
							{
								messageTemp = "POINTS AVAILABLE: ";
							}
							else if (request.Language == (int)eLanguage.FRENCH)
							{
								messageTemp = "POINTS DISPONIBLES: ";
							}
							receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						}
					}

					if (request.LOY_PtsAvailableDollars == 1) 
					{
						if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION || request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION || request.TransactionType == (int)eTransaction.EFT_CARD_INFO) 
						{
							message = "$" + (Convert.ToDecimal(response.LoyPtsAvailableDollars, CultureInfo.InvariantCulture) / 100).ToString("0.00");

							if (request.Language == (int)eLanguage.ENGLISH)
							{
								messageTemp = "AVAILABLE AMOUNT: ";
							}
							else if (request.Language == (int)eLanguage.FRENCH)
							{
								messageTemp = "MONTANT DISPONIBLE: ";
							}
							receiptBuilder.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							receiptBuilder2.AddLeftRight(messageTemp, message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
						}
					}
					receiptBuilder.AddEmptyLine();

					if (request.LOY_RewardAvailable == 1) 
					{
						// Collects available rewards from RWM0RWISKU, RWM1RWISKU, ... in the order
						// received. rewardCount starts at 0 here, because nothing above changes
						// it.
						if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION || request.TransactionType == (int)eTransaction.EFT_CARD_INFO) 
						{
							//	Valeurs disponibles sous forme de ligne de sous-éléments
							//	rewx, rwxilbl, rwxiskz, rwxexp
							do 
							{
								reward = "";
								expiration = "";
								sku = "";
								message = "";

								//	Rècompenses disponibles
								if (mValues.ContainsKey("RWM" + rewardCount.ToString() + "RWISKU")) //	Le programme a trouvé au moins une promo avec cartes incluses
								{
									continueLoop = true;
									sku = mValues["RWM" + rewardCount.ToString() + "RWISKU"]; //	Números de SKUs de la Promo

									if (request.Language == (int)eLanguage.ENGLISH) 
									{
										if (mValues.ContainsKey("RWM" + rewardCount.ToString() + "RWILBLEN")) 
										{
											reward = mValues["RWM" + rewardCount.ToString() + "RWILBLEN"];
										}
									}
									else if (request.Language == (int)eLanguage.FRENCH)
									{
										if (mValues.ContainsKey("RWM" + rewardCount.ToString() + "RWILBLFR"))
										{
											reward = mValues["RWM" + rewardCount.ToString() + "RWILBLFR"];
										}
									}

									if (mValues.ContainsKey("RWM" + rewardCount.ToString() + "RWIEXP") && mValues["RWM" + rewardCount.ToString() + "RWIEXP"] != "")
									{
										if (request.Language == (int)eLanguage.ENGLISH)
										{
											expiration = "expiry: " + mValues["RWM" + rewardCount.ToString() + "RWIEXP"];
										}
										else if (request.Language == (int)eLanguage.FRENCH)
										{
											expiration = "expiration: " + mValues["RWM" + rewardCount.ToString() + "RWIEXP"];
										}
									}

									repeatedCounter  = 0;
									// Unlike the earned list, duplicates are merged across the
									// whole list. A reward matching an earlier SKU, label and
									// expiry only increases that entry's count in
									// actualRepetitions. The four ArrayLists are parallel and
									// share one index.
									for (i = 0; i < actualRewards.Count; i++) 
									{
										if (sku == (string)actualSKUs[i] && reward == (string)actualRewards[i] && expiration == (string)actualExpirations[i]) 
										{ 
											// La reward a déjà été ajoutée aux listes, on augmente son compteur
											actualRepetitions[i] = (int)actualRepetitions[i] + 1;
											repeatedCounter = 1;
											i = actualRewards.Count; // Ajout maximal, on sort de la boucle
										}
									}
									if (repeatedCounter == 0) 
									{ 
										// La reward est nouvelle, on l'ajoute à la liste actuelle
										actualSKUs.Add(sku);
										actualRewards.Add(reward);
										actualExpirations.Add(expiration);
										actualRepetitions.Add(1);
									}
								} 
								else 
								{ 
									//	Code erreur, on sort de la boucle
									continueLoop = false;
								}
								rewardCount++;
							} while (continueLoop);

							//	Affichage sur le ticket
							for (i = 0; i < actualRewards.Count; i++)
							{
								// Prints each distinct reward once, with its repetition count,
								// after a one-time section title.
								sku = (string)actualSKUs[i];
								reward = (string)actualRewards[i];
								expiration = (string)actualExpirations[i];

								caractersCount = 0;
								totalCaractersCount = 0;
								j = 0;

								if (printHeader == false)
								{
									if (request.Language == (int)eLanguage.ENGLISH)
									{
										message = "AVAILABLE REWARDS";
									}
									else if (request.Language == (int)eLanguage.FRENCH)
									{
										message = "RECOMPENSES DISPONIBLES";
									}
									messageTemp = TextWithSpaceAtTheEnd(message, 40, true);
									receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
									receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
									receiptBuilder.AddEmptyLine();
									printHeader = true;
								}

								// The count is right-aligned in three characters. For example, 2
								// gives "  2 x label".
								reward = new String(' ', 3 - Convert.ToString(actualRepetitions[i]).Length) + actualRepetitions[i] + " x " + reward;
								
								continueLoop = false;
								// Left-aligned wrapping at 34 characters. Continuation lines are
								// indented by six spaces, so they line up under the label text.
								while (j < reward.Length) 
								{
									j = reward.IndexOf(" ", j + 1);
									if (j == -1) 
									{ //	Si la position est -1, on est a la fin de la chaine
										j = reward.Length;
										if (j - totalCaractersCount > 40) 
										{
											j = caractersCount;
										}
										message = reward.Substring(totalCaractersCount, (j - totalCaractersCount));
										if (continueLoop == true) 
										{
											message = new String(' ', 6) + message.TrimStart();
										}
										continueLoop = true;
										totalCaractersCount = j;
										receiptBuilder.AddLeft(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
										receiptBuilder2.AddLeft(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
									}

									//	34 Charactéres maximum par ligne, on suit donc le compte des longueurs de sous-chaînes et des espaces qui les séparent
									if ((j - totalCaractersCount) <= 34) 
									{
										caractersCount = j;
									} 
									else if ((j - totalCaractersCount) > 34) 
									{ 
										j = caractersCount;
										message = reward.Substring(totalCaractersCount, (j - totalCaractersCount));
										if (continueLoop == true) 
										{
											message = new String(' ', 6) + message.TrimStart();
										}

										continueLoop = true;	//	Continuer la boucle pour le reliquat de la chaine
										totalCaractersCount = j;
										receiptBuilder.AddLeft(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
										receiptBuilder2.AddLeft(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
									}
								}

								// The expiry, already localized above, is printed on its own
								// indented line under the reward.
								if (expiration != "") 
								{
									messageTemp = new String(' ', 6) + "- " + expiration;
									receiptBuilder.AddLeft(messageTemp, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
									receiptBuilder2.AddLeft(messageTemp, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
								} 
								rewardCount++;
							}

							// When no reward was found, a single "no rewards" line replaces the
							// section.
							if (printHeader == false)
							{
								if (request.Language == (int)eLanguage.ENGLISH)
								{
									message = "NO REWARDS AVAILABLE";
								}
								else if (request.Language == (int)eLanguage.FRENCH)
								{
									message = "AUCUNE RECOMPENSE DISPONIBLE";
								}
								receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
								receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							}

						printHeader = false;
						receiptBuilder.AddEmptyLine();
						}
					}

					//Progression des récompenses programme
					if (request.LOY_RewardProgress == 1)
					{
						// Prints program progress from CRP0NAME, CRP1NAME, ... in the same way as
						// the progress list built in SendLoyaltyTransaction. Here the name is
						// centered at 40 characters and the ratio goes on its own line.
						if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION || request.TransactionType == (int)eTransaction.EFT_CARD_INFO) 
						{
							rewardCount = 0;
							do 
							{
								reward = "";
								rewardTemp = "";

								//	Progression des récompenses
								if (mValues.ContainsKey("CRP" + rewardCount.ToString() + "NAME")) //Nom de la récompense du programme
								{
									continueLoop = true; 
									reward = mValues["CRP" + rewardCount.ToString() + "NAME"]; //	Nom de la récompense du programme
									
									// subRewardCount is never changed in this method, so only
									// counter 0 of each program is read, the same as in
									// SendLoyaltyTransaction.
									if (mValues["CRP" + rewardCount.ToString() + "COUNTER" + subRewardCount.ToString() + "TYPE"] == "SkuSum") //La valeur du seuil de sku est de X sku pour cette récompense
									{
										rewardTemp = mValues["CRP" + rewardCount.ToString() + "COUNTER" + subRewardCount.ToString() + "VALUE"] + "/" + mValues["CRP" + rewardCount.ToString() + "COUNTER" + subRewardCount.ToString() + "THRESHOLD"];
									} 
									else if (mValues["CRP" + rewardCount.ToString() + "COUNTER" + subRewardCount.ToString() + "TYPE"] == "Visit") //La valeur du seuil de sku est de X visites pour cette récompense
									{
										rewardTemp = mValues["CRP" + rewardCount.ToString() + "COUNTER" + subRewardCount.ToString() + "VALUE"] + "/" + mValues["CRP" + rewardCount.ToString() + "COUNTER" + subRewardCount.ToString() + "THRESHOLD"];
									}
									else if (mValues["CRP" + rewardCount.ToString() + "COUNTER" + subRewardCount.ToString() + "TYPE"] == "Spending") //La valeur du seuil de sku est de X$ dépensés pour cette récompense
									{
										rewardTemp = "$"+(Convert.ToDecimal(mValues["CRP" + rewardCount.ToString() + "COUNTER" + subRewardCount.ToString() + "VALUE_IN_CENTS"], CultureInfo.InvariantCulture) / 100).ToString("0.00") + "/$" + (Convert.ToDecimal(mValues["CRP" + rewardCount.ToString() + "COUNTER" + subRewardCount.ToString() + "THRESHOLD_IN_CENTS"], CultureInfo.InvariantCulture) / 100).ToString("0.00");
									}

									//	Affichage sur le ticket
									caractersCount = 0;
									totalCaractersCount = 0;
									j = 0;

									// The first program gets the section title. Each later program
									// is preceded by a dashed line instead.
									if (printHeader == false)
									{
										if (request.Language == (int)eLanguage.ENGLISH)
										{
											message = "REWARDS PROGRESS";
										}
										else if (request.Language == (int)eLanguage.FRENCH)
										{
											message = "PROGRES DES RECOMPENSES";
										}
										receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
										receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
										receiptBuilder.AddEmptyLine();
										printHeader = true;
									}
									else
									{
										messageTemp = new String('-', 10);
										receiptBuilder.AddCenter(messageTemp, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
										receiptBuilder2.AddCenter(messageTemp, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
									}

									while (j < reward.Length) 
									{
										j = reward.IndexOf(" ", j + 1);
										if (j == -1) 
										{ //	Si la position est -1, on est a la fin de la chaine
											j = reward.Length;
											if (j - totalCaractersCount > 40) 
											{
												j = caractersCount;
											}
											message = reward.Substring(totalCaractersCount, (j - totalCaractersCount));

											totalCaractersCount = j;
											receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
											receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
										}

										//	40 Charactéres maximum par ligne, on suit donc le compte des longueurs de sous-chaînes et des espaces qui les séparent
										if ((j - totalCaractersCount) <= 40) 
										{
											caractersCount = j;
										} 
										else if ((j - totalCaractersCount) > 40) 
										{ 
											j = caractersCount;
											message = reward.Substring(totalCaractersCount, (j - totalCaractersCount));

											totalCaractersCount = j;
											receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
											receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
										}
									}

									// For example, a Visit counter with value 3 and threshold 10
									// prints "PROGRESS: 3/10".
									if (request.Language == (int)eLanguage.ENGLISH)
									{
										messageTemp = "PROGRESS: " + rewardTemp; 
									} 
									else if (request.Language == (int)eLanguage.FRENCH)
									{
	                                    messageTemp = "PROGRES: " + rewardTemp;
									}
									receiptBuilder.AddCenter(messageTemp, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
									receiptBuilder2.AddCenter(messageTemp, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
								}
								else 
								{ 
									//	Code erreur, on sort de la boucle
									continueLoop = false;
								}
								rewardCount++;
							} while (continueLoop);

							if (printHeader == false)
							{
								if (request.Language == (int)eLanguage.ENGLISH)
								{
									message = "NO PROGRESS AVAILABLE";
								}
								else if (request.Language == (int)eLanguage.FRENCH)
								{
									message = "AUCUN PROGRES DISPONIBLE";
								}
								receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
								receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							}

							printHeader = false;
							receiptBuilder.AddEmptyLine();
						}
					}

					receiptBuilder2.AddEmptyLine();

					// Carrier les messages personnalisés
					if (request.TransactionType == (int)eTransaction.EFT_LOY_ACCUMULATION || request.TransactionType == (int)eTransaction.EFT_LOY_REDEMPTION || request.TransactionType == (int)eTransaction.EFT_CARD_INFO) 
					{
						// printHeader is false on entry, so one empty line is added first. Each
						// non-empty custom message, copied from CTM0 to CTM4, is centered on both
						// receipts.
						for (i = 0; i < response.CustomMessage.Length; i++) 
						{
							if (printHeader == false) 
							{
								receiptBuilder.AddEmptyLine();
								printHeader = true;
							}
							if (response.CustomMessage[i] != "") 
							{
								message = response.CustomMessage[i];
								receiptBuilder.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
								receiptBuilder2.AddCenter(message, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
							}
						}
					}

					// Serializes both builders. These two response fields are only set when the
					// size check passed and no exception occurred.
					response.TaggedCustomerReceipt = receiptBuilder.ToJson();
					response.TaggedCustomerShortReceipt = receiptBuilder2.ToJson();

					
				}
			} 
			catch (Exception e) 
			{
				// Errors are logged with their full text and not rethrown, so
				// SendLoyaltyTransaction still returns with the response fields it set but without
				// receipts.
				LogToFile("Erreur: " + e.ToString(), request.LogPath);
			}
		}

		/// <summary>
		/// Builds the request address from LOY_Host1 with the branch inserted into the path. Every
		/// request except card creation is posted to it.
		/// </summary>
		private string Fit_Loyalty_Transaction(IVelbeTecRequest request) 
		{
			return ZenmeTec.DataCandy.Utils.Http.Client.CreateRequest("/ms2v2/trx/" + request.LOY_Branch + "/fit/", request.LOY_Host1);
		}

		/// <summary>
		/// Builds the base address on LOY_AppHost. The card-creation caller appends the
		/// "cardcreation/eloyalty" path from Create_eLoyalty_Card_Header.
		/// </summary>
		private string Cpii_Loyalty_Transaction(IVelbeTecRequest request) 
		{
			return ZenmeTec.DataCandy.Utils.Http.Client.CreateRequest("/api2/", request.LOY_AppHost);
		}

		/// <summary>
		/// The three message helpers return English or French text for the language code, and an
		/// empty string for any other language.
		/// </summary>
		private string successMessage(int language)
		{
			string message;

			message = "";

			if (language == (int)eLanguage.ENGLISH)
			{
				message = "SUCCESS";
			}
			else if (language == (int)eLanguage.FRENCH)
			{
				message = "SUCCÈS";
			}

			return message;
		}

		private string connectionErrorMessage(int language)
		{
			string message;

			message = "";

			if (language == (int)eLanguage.ENGLISH)
			{
				message = "CONNECTION ERROR";
			}
			else if (language == (int)eLanguage.FRENCH)
			{
				message = "ERREUR DE CONNEXION";
			}

			return message;
		}

		private string noAmountAvailable(int language)
		{
			string message;

			message = "";

			if (language == (int)eLanguage.ENGLISH)
			{
				message = "NO AMOUNT AVAILABLE";
			}
			else if (language == (int)eLanguage.FRENCH)
			{
				message = "AUCUN MONTANT DISPONIBLE";
			}

			return message;
		}

		/// <summary>
		/// Maps 1, 2 and 3 to the type names the host expects in PRU entries. Any other value gives
		/// an empty string.
		/// </summary>
		private static string GetDiscountType(int discountType)
		{
			String type = "";

			if (discountType == 1)
			{
				type = "percent";
			}
			else if (discountType == 2)
			{
				type = "amount";
			}
			else if (discountType == 3)
			{
				type = "code";
			}
			return type;
		}

		public static string Create_eLoyalty_Card_Header() 
		{
			return "cardcreation/eloyalty";
		}

		/// <summary>
		/// Builds the form data for card creation from the application key, the branch as access
		/// key, the card format and the language. If anything throws, the error is logged and an
		/// empty string is returned.
		/// </summary>
		public static string Build_Loyalty_Create_eLoyalty_Card_Query(IVelbeTecRequest request) 
		{
			string	query;
			string	language;

			query = "";

			try 
			{
				language = GetLanguage(request);

				query = "application_key=" + 
					request.LOY_AppKey + 
					"&accesskey=" + 
					request.LOY_Branch + 
					"&card_format_id=" + 
					request.LOY_AppFormat +
					"&lang=" + 
					language;
			} 
			catch (Exception e) 
			{
				LogToFile("***Erreur: " + e.Message, request.LogPath);
			}

			return query;
		}

		/// <summary>
		/// Each Build_... method returns a query with credentials, a program, a transaction code, a
		/// version, the language, and the employee and station numbers. If anything throws while
		/// building, the error is logged and an empty or partly built string is returned.
		/// </summary>
		public static string Build_Loyalty_Merchant_Info_Query(IVelbeTecRequest request) 
		{
			string query;
			string language;

			query = "";
			language = "";

			try 
			{
				language = GetLanguage(request);

				query = "MID=" + 
					request.LOY_UserId + 
					"&MPW=" + 
					request.LOY_UserPw + 
					"&PRG=sys" + 
					"&TRX=mer" + 
					"&LNG=" + 
					language + 
					"&VER=2016-11-01" + 
					"&WAN=" + 
					request.NoEmployee.ToString() + 
					"&WSN=" + 
					request.NoStation.ToString();
			} 
			catch (Exception e) 
			{
				LogToFile("***Erreur: " + e.Message, request.LogPath);
			}

			return query;
		}

		/// <summary>
		/// Adds the search criterion that matches SearchType. Any other type sends the query
		/// without one. PRL=1 is always included.
		/// </summary>
		public static string Build_Loyalty_Profile_Info_Query(IVelbeTecRequest request) 
		{
			string query;
			string language;

			query = "";
			language = "";

			try 
			{
				language = GetLanguage(request);

				query = "MID=" + 
					request.LOY_UserId + 
					"&MPW=" + 
					request.LOY_UserPw + 
					"&PRG=sys" + 
					"&TRX=pfi" + 
					"&VER=2016-11-01" + 
					"&LNG=" + 
					language + 
					"&WAN=" + 
					request.NoEmployee.ToString() + 
					"&WSN=" + 
					request.NoStation.ToString() + 
					"&PRL=1";

				if (request.SearchType == (int)eSearchType.CID) 
				{
					query +=  "&CID=" + request.SearchString;
				} 
				else if (request.SearchType == (int)eSearchType.PHN) 
				{
					// Dashes are removed from phone searches, so "514-555-1234" is sent as
					// "5145551234". The request's SearchString is changed too.
					request.SearchString = request.SearchString.Replace("-", "");
					query +=  "&PHN=" + request.SearchString;
				} 
				else if (request.SearchType == (int)eSearchType.EML) 
				{
					query +=  "&EML=" + request.SearchString;
				}
			} 
			catch (Exception e) 
			{
				LogToFile("***Erreur: " + e.Message, request.LogPath);
			}

			return query;
		}

		/// <summary>
		/// Uses ProfileLanguage rather than Language for LNG. Name, e-mail and phone are only added
		/// when they are not empty.
		/// </summary>
		public static string Build_Loyalty_Create_Profile_Query(IVelbeTecRequest request) 
		{
			string query;
			string language;

			query = "";
			language = "";

			try 
			{
				language = GetProfileLanguage(request);

				query = "MID=" + 
					request.LOY_UserId + 
					"&MPW=" + 
					request.LOY_UserPw + 
					"&PRG=sys" + 
					"&TRX=cpf" + 
					"&VER=2016-11-01" + 
					"&LNG=" + 
					language + 
					"&WAN=" + 
					request.NoEmployee.ToString() + 
					"&WSN=" + 
					request.NoStation.ToString() + 
					"&CID=" + 
					request.NoCard;

				if (request.FirstName != "") 
				{
					query +=  "&FNM=" + request.FirstName;
				}

				if (request.LastName != "") 
				{
					query +=  "&LNM=" + request.LastName;
				}

				if (request.Email != "") 
				{
					query +=  "&EML=" + request.Email;
				}

				if (request.Phone != "")
				{
					query +=  "&PHN=" + request.Phone;
				}
			} 
			catch (Exception e) 
			{
				LogToFile("***Erreur: " + e.Message, request.LogPath);
			}
		 
			return query;
		}

		/// <summary>
		/// Builds the accumulation query with the totals in dollars and one PRU group per applied
		/// discount.
		/// </summary>
		public static string Build_Loyalty_Accumulation_Query(IVelbeTecRequest request) 
		{
			string	query;
			string	language;
			string	amount;
			string	discountAmount;
			string	redemptionAmount;
			string	type;
			string	var;

			query			= "";
			language		= "";
			amount			= "";
			discountAmount	= "";
			redemptionAmount= "";
			type			= "";
			var				= "";
		
			try 
			{
				language = GetLanguage(request);

				// Cent amounts are divided by 100, formatted with the current culture and passed
				// through ReplaceCommaByDot. For example, 1250 becomes "12.5".
				amount = (request.Amount / 100.0).ToString();
				amount = ReplaceCommaByDot(amount);

				redemptionAmount = (request.RedemptionAmount / 100.0).ToString();
				redemptionAmount = ReplaceCommaByDot(redemptionAmount);

				discountAmount = (request.DiscountAmount / 100.0).ToString();
				discountAmount = ReplaceCommaByDot(discountAmount);

				query = "MID=" +
					request.LOY_UserId +
					"&MPW=" +
					request.LOY_UserPw +
					"&PRG=loy" +
					"&TRX=acc" +
					"&VER=2010-01-06" +
					"&LNG=" +
					language +
					"&WAN=" +	
					request.NoEmployee.ToString() +
					"&WSN=" +
					request.NoStation.ToString() +
					"&CID=" +
					request.NoCard +
					"&AMT=" +
					amount +
					"&RAM=" +
					redemptionAmount +
					"&DAM=" +
					discountAmount +
					"&INV=" +
					request.NoCheck.ToString() +
					"&ACT=1"; //	ACT = 1 - Accumulate, 2 - Accumulate when redemption, 3 - Accumulate only after redemption;

				// Each Discount value is split into its first digit, read as the type, and the
				// remainder, read as the ID. For example, 142 gives PRU[0][ID]=42,
				// PRU[0][TYPE]=percent and PRU[0][VALUE] set to the discount amount in dollars.
				for (int i = 0; i < request.Discounts.Count; i++) 
				{
					discountAmount = (request.Discounts[i].Amount / 100.0).ToString();
					discountAmount = ReplaceCommaByDot(discountAmount);
					var = request.Discounts[i].Discount.ToString();
					type = GetDiscountType(Convert.ToInt32(var.Substring(0, 1)));
					var = var.Substring(1);
					query +=  "&PRU[" + i.ToString() + "][ID]=" + var + "&PRU[" + i.ToString() + "][TYPE]=" + type + "&PRU[" + i.ToString() + "][VALUE]=" + discountAmount;
				}
			} 
			catch (Exception eAcc) 
			{
				LogToFile("***Erreur: " + eAcc.Message, request.LogPath);
			}

			return query;
		}

		/// <summary>
		/// The balance query identifies the card by NoCard and carries no amount.
		/// </summary>
		public static string Build_Loyalty_Balance_Query(IVelbeTecRequest request) 
		{
			string	query;
			string	language;
 
			query = "";
			language = "";

			try 
			{
				language = GetLanguage(request);

				query = "MID=" + request.LOY_UserId + 
					"&MPW=" + request.LOY_UserPw + 
					"&PRG=loy" +
					"&TRX=bal" +
					"&VER=2010-01-06" +
					"&LNG=" + 
					language +
					"&WAN=" +	
					request.NoEmployee.ToString() +
					"&WSN=" +
					request.NoStation.ToString() +
					"&CID=" +
					request.NoCard;
			} 
			catch (Exception eAcc) 
			{
				LogToFile("***Erreur: " + eAcc.Message, request.LogPath);
			}

			return query;
		}

		/// <summary>
		/// Builds the cancel query for the transaction in NoTransaction.
		/// </summary>
		public static string Build_Loyalty_Complete_Cancel_Query(IVelbeTecRequest request) 
		{
			string	query;
			string	language;
			string	amount;
 
			query = "";
			language = "";
			amount = "";

			try 
			{
				language = GetLanguage(request);

				amount = (request.Amount / 100.0).ToString();
				amount = ReplaceCommaByDot(amount);
				
				// An Amount of 0 formats as "0" and is sent as an empty AMT value.
				if (amount == "0")
				{
					amount = "";
				}

				query = "MID=" +
					request.LOY_UserId + 
					"&MPW=" +
					request.LOY_UserPw +
					"&PRG=loy" +
					"&TRX=ccl" +
					"&VER=2010-01-06" +
					"&LNG=" +
					language +
					"&WAN=" +
					request.NoEmployee.ToString() +
					"&WSN=" +
					request.NoStation.ToString() +
					"&CID=" +
					request.NoCard +
					"&AMT=" +
					amount +
					"&TCR=" +
					request.NoTransaction +
					"&INV=" +
					request.NoCheck.ToString() +
					"&ACT=1"; //	ACT = 1 - Accumulate, 2 - Accumulate when redemption, 3 - Accumulate only after redemption;
			} 
			catch (Exception eAcc) 
			{
				LogToFile("***Erreur: " + eAcc.Message, request.LogPath);
			}

			return query;
		}

		/// <summary>
		/// Sends the reward SKU. RID and IDI are added only when a reward detail was split off the
		/// reward code in SendLoyaltyTransaction.
		/// </summary>
		public static string Build_Loyalty_Reward_Redemption_Query(IVelbeTecRequest request) 
		{
			string	query;
			string	language;
 
			query = "";
			language = "";

			try 
			{
				language = GetLanguage(request);

				query = "MID=" + 
					request.LOY_UserId + 
					"&MPW=" + 
					request.LOY_UserPw + 
					"&PRG=loy" + 
					"&TRX=rrd" + 
					"&VER=2010-01-06" + 
					"&LNG=" + 
					language +
					"&WAN=" +
					request.NoEmployee.ToString() +
					"&WSN=" +
					request.NoStation.ToString() +
					"&CID=" +
					request.NoCard +
					"&SKU=" +
					request.Reward +
					"&ACT=1";	

				if (request.RewardDetail != "") 
				{
					query += "&RID=" + request.RewardDetail + "&IDI=" + request.Item;
				}
			} 
			catch (Exception eAcc) 
			{
				LogToFile("***Erreur: " + eAcc.Message, request.LogPath);
			}

			return query;
		}

		/// <summary>
		/// Requests reward detail information for the card with RRP=1. Its reply supplies the
		/// LOYREDEEMABLE, RWM... and CRP... keys.
		/// </summary>
		public static string Build_Loyalty_Reward_Detail_Information_Query(IVelbeTecRequest request) 
		{
			string query;
			string language;
 
			query = "";
			language = "";

			try 
			{
				language = GetLanguage(request);

				query = "MID=" + 
					request.LOY_UserId + 
					"&MPW=" + 
					request.LOY_UserPw + 
					"&PRG=loy" + 
					"&TRX=rdi" + 
					"&VER=2010-01-06" + 
					"&LNG=" + 
					language + 
					"&WAN=" +	
					request.NoEmployee.ToString() +
					"&WSN=" +
					request.NoStation.ToString() +
					"&CID=" +
					request.NoCard +
					"&RRP=1";	
			} 
			catch (Exception eAcc) 
			{
				LogToFile("***Erreur: " + eAcc.Message, request.LogPath);
			}
			return query;
		}

		/// <summary>
		/// The amount is the value already clamped to the available balance by the redemption case.
		/// </summary>
		public static string Build_Loyalty_Redemption_Query(IVelbeTecRequest request) 
		{
			string query;
			string language;
			string amount;
 
			query = "";
			language = "";
			amount = "";
			
			try 
			{
				language = GetLanguage(request);

				amount = (request.Amount / 100.0).ToString();
				amount = ReplaceCommaByDot(amount);

				query = "MID=" +
					request.LOY_UserId +
					"&MPW=" +
					request.LOY_UserPw +
					"&PRG=loy" +
					"&TRX=red" +
					"&VER=2010-01-06" +
					"&LNG=" +
					language + 
					"&WAN=" +
					request.NoEmployee.ToString() +
					"&WSN=" +
					request.NoStation.ToString() +
					"&CID=" +
					request.NoCard +
					"&AMT=" +
					amount +
					"&INV=" +
					request.NoCheck.ToString();
			} 
			catch (Exception eAcc) 
			{
				LogToFile("***Erreur: " + eAcc.Message, request.LogPath);
			}

			return query;
		}

		/// <summary>
		/// The commit refers to the redemption through TCR, taken from NoTransaction, which
		/// SendLoyaltyTransaction sets just before this call.
		/// </summary>
		public static string Build_Loyalty_Commit_Query(IVelbeTecRequest request) 
		{
			string	query;
			string	language;
			string	amount;
 
			query = "";
			language = "";
			amount = "";

			try 
			{
				language = GetLanguage(request);

				amount = (request.Amount / 100.0).ToString();
				amount = ReplaceCommaByDot(amount);

				query = "MID=" +
					request.LOY_UserId +
					"&MPW=" +
					request.LOY_UserPw +
					"&PRG=loy" +
					"&TRX=cmt" +
					"&VER=2010-01-06" +
					"&LNG=" +
					language + 
					"&WAN=" +
					request.NoEmployee.ToString() +
					"&WSN=" +
					request.NoStation.ToString() +
					"&CID=" +
					request.NoCard +
					"&TCR=" +
					request.NoTransaction;
			} 
			catch (Exception eAcc) 
			{
				LogToFile("***Erreur: " + eAcc.Message, request.LogPath);
			}

			return query;
		}

		/// <summary>
		/// Sends the cart total as AMT. The item list goes separately as the body built by
		/// Build_Items_Accumulation_Body.
		/// </summary>
		public static string Build_Loyalty_Discount_Promotions_Available_Query(IVelbeTecRequest request) 
		{
			string	query;
			string	language;
			string	amount;
 
			query = "";
			language = "";
			amount = "";

			try 
			{
				language = GetLanguage(request);

				amount = (request.Amount / 100.0).ToString();
				amount = ReplaceCommaByDot(amount);

				query = "MID=" +
					request.LOY_UserId +
					"&MPW=" +
					request.LOY_UserPw +
					"&PRG=loy" +
					"&TRX=pra" +
					"&VER=2010-01-06" +
					"&LNG=" +
					language + 
					"&WAN=" +
					request.NoEmployee.ToString() +
					"&WSN=" +
					request.NoStation.ToString() +
					"&CID=" +
					request.NoCard +
					"&AMT=" +
					amount;
			} 
			catch (Exception eAcc) 
			{
				LogToFile("***Erreur: " + eAcc.Message, request.LogPath);
			}

			return query;
		}

		/// <summary>
		/// Builds the XML items body with one item element per request item. An empty Items list
		/// gives "&lt;items&gt;&lt;/items&gt;".
		/// </summary>
		public static string Build_Items_Accumulation_Body(IVelbeTecRequest request) 
		{
			string	body;
			string	price;
			string	discount;

			body = "";
			price = "";
			discount = "";

			try 
			{
				body = "<items>";

				for (int i = 0; i < request.Items.Count; i++) 
				{
					price = (request.Items[i].Total / 100.0).ToString();
					price = ReplaceCommaByDot(price);

					if (request.Items[i].Eligible == 1)
						discount = "true";
					else
						discount = "false";

					// Item ids are 1-based. Quantities are rounded to four decimals and formatted
					// with the invariant culture, prices are given in dollars, and eligible is
					// "true" only when Eligible is 1.
					body +=  "<item id = '" + (i + 1).ToString() + "'>" + "<qty>" + Decimal.Round(request.Items[i].Qty, 4).ToString(CultureInfo.InvariantCulture) + "</qty>" + "<ipc>" + request.Items[i].NoItem + "</ipc>" + "<amt>" + price + "</amt>" + "<eligible_for_accumulation>" + discount + "</eligible_for_accumulation>" +"</item>";
				} 

				body +=  "</items>";
			} 
			catch (Exception e) 
			{
				LogToFile("***Erreur: " + e.Message, request.LogPath);
			}

			return body;
		}

		/// <summary>
		/// Maps the request language to "en" or "fr". Any other language gives an empty LNG value.
		/// </summary>
		public static string GetLanguage(IVelbeTecRequest request) 
		{
			string language;

			language = "";

			if (request.Language == (int)eLanguage.ENGLISH) 
			{
				language = "en";
			} 
			else if (request.Language == (int)eLanguage.FRENCH) 
			{
				language = "fr";
			}

			return language;
		}

		/// <summary>
		/// Same mapping as GetLanguage, but applied to the language stored for the profile.
		/// </summary>
		public static string GetProfileLanguage(IVelbeTecRequest request) 
		{

			string language;

			language = "";

			if (request.ProfileLanguage == (int)eLanguage.ENGLISH) 
			{
				language = "en";
			} 
			else if (request.ProfileLanguage == (int)eLanguage.FRENCH) 
			{
				language = "fr";
			}

			return language;
		}

		/// <summary>
		/// Parses a reply of the form key=value&amp;key=value into mValues. Keys are stripped of
		/// brackets and uppercased, and later keys overwrite earlier ones. It returns true only
		/// when a RES=1 pair was seen. For example, "RES=1&amp;MSG=OK&amp;PRL[0][cid]=7" stores
		/// RES, MSG and PRL0CID and returns true.
		/// </summary>
		public static bool ParseData(string response, string logPath) 
		{
			string	value;
			string	key;
			bool	valueEndOfTransaction;
			int		cutPos;

			value = "";
			key = "";
			valueEndOfTransaction = false;
			cutPos = 0;
			
			try 
			{
				response = EftProcessTools.RemplaceCaracteresChaineXml(response);

				string [] keyWordPairs = response.Split('&');

				foreach (string keyWordPair in keyWordPairs) 
				{
					// Splits at the first "=", so a value can itself contain "=". Pairs with no
					// "=", or with "=" as their first character, are skipped.
					cutPos = keyWordPair.IndexOf("=");

					if (cutPos > 0) 
					{
						key = keyWordPair.Substring(0, cutPos);
						value = keyWordPair.Substring(cutPos + 1);

						// Removing the brackets flattens indexed keys. For example,
						// RWM[0][RWIITEMS][1][ITEMSKU] becomes RWM0RWIITEMS1ITEMSKU, which is the
						// form the lookups in this class use.
						key = key.Replace("[", "");
						key = key.Replace("]", "");

						key = key.ToUpper();

						if (mValues.ContainsKey(key))
						{
							mValues[key] = value;
						}
						else
						{
							mValues.Add(key, value);
						}			

						// Any RES=1 pair in the reply makes the result true, even if a later RES
						// pair has a different value. mValues keeps the last RES value either way.
						if ((key == "RES") && (value == "1"))
						{
							valueEndOfTransaction = true;
						}
					}
				}
			} 
			catch (Exception e) 
			{
				LogToFile("***Erreur: " + e.Message, logPath);
			}

			return valueEndOfTransaction;
		}

		/// <summary>
		/// Posts a query, with an optional body, to the main loyalty endpoint and logs both
		/// directions. The result is that of ParseData, so true means the host answered RES=1, not
		/// merely that the post went through.
		/// </summary>
		public static bool MakeRequestFit(
			string requestUrl, 
			string query, 
			string logPath, 
			string body, 
			int timeout, 
			string authUser, 
			string authPassword,
			string textToChange) 
		{
			bool requestResult;
			string message;
			
			requestResult = false;

			try 
			{
				message = query;
				
				// Every occurrence of textToChange in the logged copy is replaced with as many "x"
				// characters. The unmasked query is still what gets posted.
				message = message.Replace(textToChange, new string('x', textToChange.Length));

				LogToFile("DC <- " + message, logPath);

				message = ZenmeTec.DataCandy.Utils.Http.Client.HttpPost(
					requestUrl, 
					query, 
					body,
					timeout,
					authUser,
					authPassword);

				LogToFile("DC -> " + message, logPath);

				// The reply replaces matching keys in mValues. The caller reads them right after
				// this call.
				requestResult = ParseData(message, logPath);

				return requestResult;
			} 
			catch (Exception e) 
			{
				// An exception whose message starts with "LNG" is treated as a host reply carried
				// in the exception text. It is parsed and logged like a normal reply. Any other
				// exception is logged and gives false.
				if (e.Message.Substring(0,3) == "LNG")
				{
					requestResult = ParseData(e.Message, logPath);	
					LogToFile("DC -> " + e.Message, logPath);
					return requestResult;
				}
				else
				{
					LogToFile("***Erreur: " + e.Message, logPath);
					return requestResult;
				}
			}
		}

		/// <summary>
		/// Posts the card-creation request to the second host with basic credentials. Unlike
		/// MakeRequestFit, it does not log the query and does not use ParseData. It only extracts
		/// the card_id attribute from the reply text.
		/// </summary>
		public static bool MakeRequestCpii(
			string requestUrl, 
			string query, 
			string logPath, 
			string body, 
			int timeout, 
			string authUser, 
			string authPassword)
		{
			bool requestResult;

			requestResult = false;

			try
			{
				string response;
				int contentStart;
				int contentEnd;

				response = ZenmeTec.DataCandy.Utils.Http.Client.HttpPost(
					requestUrl, 
					query, 
					body,
					timeout,
					authUser,
					authPassword);
				LogToFile("DC -> " + response, logPath);

				contentStart = 0;
				contentEnd = 0;

                // The value starts 9 characters after the match, the length of card_id=". For
                // example, card_id="A1" yields "A1".
                contentStart = response.IndexOf("card_id=\"");
                if (contentStart != -1)
                    contentEnd = response.IndexOf("\"", contentStart + 9);

                // When card_id=" is not found, contentEnd stays 0 and false is returned. Otherwise
                // the value is stored under the lowercase key card_id, which
                // SendLoyaltyTransaction reads.
                if (contentEnd != 0)
                {
                    mValues["card_id"] = response.Substring(contentStart + 9, contentEnd - (contentStart + 9));
                    requestResult = true;
                }
                return requestResult;
			} 
			catch (Exception e) 
			{
				LogToFile("***Erreur: " + e.Message, logPath);
				return requestResult;
			}
		}
	}
}
