/*
 * Handles loyalty requests against a remote web API and reports the results through the response
 * object. LoyaltyConfig copies connection settings into pipeValues, and ReturnLoyaltyConfig reads
 * them back as JSON text. SendTransaction dispatches on the transaction type to one of three
 * flows: a member search (followed by a coupon fetch turned into discounts), a points addition
 * preceded by a card-number lookup, or a ping. The search steps write MemberId, SearchType and
 * SearchString into the request before the URL and query builders read them, so these calls depend
 * on that order. Every HTTP helper logs both directions and returns null on an exception or an
 * empty or unparsable reply, which SendTransaction reports as failure.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZenmeTec.WinWin.Utils.Json;
using ZenmeTec.WinWin.Utils.Http;
using Newtonsoft.Json;
using System.Globalization;
using ZenmeTec.WinWin.Utils;

namespace ZenmeTec.WinWin.Client
{
    public class LoyWinWinProcess : EftProcessTools
    {
        /// <summary>
        /// Transaction type codes compared with request.TransactionType.
        /// </summary>
        private const int LOY_SEARCHINFO = 41;
        private const int LOY_ADDPOINTS = 44;
        private const int LOY_PING = 50;
        private const int LOY_INIT = 51;
        private const int LOY_SEARCHINFO_EX = 52;
        private const int LOY_ADDPOINTS_EX = 55;
        private const int LOY_REDEEMPOINTS_EX = 59;

        /// <summary>
        /// Codes compared with Coupon.RebateType.
        /// </summary>
        private const int LOY_COUPON_PERCENT = 0;
        private const int LOY_COUPON_DOLLAR = 1;
        private const int LOY_COUPON_FIX_PRICE = 2;

        /// <summary>
        /// Type codes written into the discount JSON. The dollar and percentage codes differ from
        /// the coupon codes above, so each coupon is mapped rather than copied.
        /// </summary>
        private const int LOY_CRM_FIX_DOLLAR = 1;
        private const int LOY_CRM_PERCENTAGE = 2;

        /// <summary>
        /// bRetour is never false, so Result is always 1 and the settings always reach pipeValues.
        /// Message is set only for the init type, in English or French.
        /// </summary>
        public bool LoyaltyConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool bRetour = true;
            string messageRetour = "";

            if (request.TransactionType == LOY_INIT)
            {
                switch (request.Language)
                {
                    case (int)EftLanguages.English: messageRetour = "SUCCESS"; break;
                    case (int)EftLanguages.French: messageRetour = "SUCCÈS"; break;
                    default: break;
                }
            }

            response.Result = Convert.ToInt32(bRetour);
            response.Message = messageRetour;
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            if (bRetour == true)
            {
                // The language stored is OriginalLanguage. ReturnLoyaltyConfig also reads
                // NoStation and LOY_Timeout, which this method does not write.
                pipeValues.AcquirerLoy = request.Acquirer;
                pipeValues.Language = request.OriginalLanguage;
                pipeValues.LogPath = request.LogPath;
                pipeValues.LOY_Host1 = request.LOY_Host1;
                pipeValues.LOY_UserId = request.LOY_UserId;
                pipeValues.LOY_UserPw = request.LOY_UserPw;
                pipeValues.LOY_Branch = request.LOY_Branch;
            }

            return bRetour;
        }

        /// <summary>
        /// Reports the stored loyalty settings from pipeValues as text in RewardsList. Result is
        /// always 1 and the message follows the request language.
        /// </summary>
        public bool ReturnLoyaltyConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool bRetour = true;
            string messageRetour = "";
            string json = "";

            switch (request.Language)
            {
                case (int)EftLanguages.English: messageRetour = "SUCCESS"; break;
                case (int)EftLanguages.French: messageRetour = "SUCCÈS"; break;
                default: break;
            }

            // Each pair starts with a comma and no braces are added, so the text begins with ", "
            // and holds JSON members rather than a whole object. Numbers are written with
            // ToString, and strings go through JsonText.
            json = json + ", \"Acquirer\": " + pipeValues.AcquirerLoy.ToString();
            json = json + ", \"Language\": " + pipeValues.Language.ToString();
            json = json + ", \"NoStation\": " + pipeValues.NoStation.ToString();
            json = json + ", \"LogPath\": " + JsonText(pipeValues.LogPath);
            json = json + ", \"Loy_Timeout\": " + pipeValues.LOY_Timeout.ToString();
            json = json + ", \"Loy_Host1\": " + JsonText(pipeValues.LOY_Host1);
            json = json + ", \"Loy_UserId\": " + JsonText(pipeValues.LOY_UserId);
            json = json + ", \"Loy_UserPw\": " + JsonText(pipeValues.LOY_UserPw);
            json = json + ", \"Loy_Branch\": " + JsonText(pipeValues.LOY_Branch);

            response.TransactionType = request.TransactionType;
            response.Result = Convert.ToInt32(bRetour);
            response.Message = messageRetour;
            response.Acquirer = request.Acquirer;
            response.RewardsList = json;

            return bRetour;
        }

        /// <summary>
        /// Starts at Failed with a success message in the request language. Branches set Success
        /// when the needed HTTP replies parse, and a null result replaces the message with a
        /// not-found or connection-error text. A type not listed keeps Failed and the success text.
        /// </summary>
        public bool SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            Int32 iResult = (int)LanvaliaEftResult.Failed;
            string messageRetour = "";

            // These local functions overwrite messageRetour in the request language. For any other
            // language the message stays empty.
            void errorMessage()
            {
                switch (request.Language)
                {
                    case (int)EftLanguages.English: messageRetour = "CONNECTION ERROR"; break;
                    case (int)EftLanguages.French: messageRetour = "ERREUR DE CONNEXION"; break;
                    default: break;
                }
            }

            void notFoundMessage()
            {
                switch (request.Language)
                {
                    case (int)EftLanguages.English: messageRetour = "MEMBER NOT FOUND"; break;
                    case (int)EftLanguages.French: messageRetour = "MEMBRE NON TROUVE"; break;
                    default: break;
                }
            }

            string sFirstName = "";
            string sLastName = "";
            string sLoyProfName = "";
            Int32 iCustID = 0;
            Int32 iPointBalance = 0;
            double dPointAdded = 0;
            string sJson = "";
            string sProfiles = "";
            string sPhone = "";
            string sNoCard = "";
            // French is the profile language when the member has no language, or one other than fr
            // or en.
            int iLanguage = (int)EftLanguages.French;
            int nbProfiles = 0;
            int iDiscountCount = 0;
            string sDiscountDesc = "";
            Int32 iDiscountValue = 0;
            Int32 iDiscountType = 0;

            int iTimeout = 0;
            Transaction trans = null;
            Member member = null;
            List<Coupon> listCoupons = null;

            switch (request.Language)
            {
                case (int)EftLanguages.English: messageRetour = "SUCCESS"; break;
                case (int)EftLanguages.French: messageRetour = "SUCCÈS"; break;
                default: break;
            }

            // A LOY_Timeout of 0 counts as unset and becomes 15000 for every HTTP call below.
            iTimeout = request.LOY_Timeout;
            if (iTimeout == 0)
            {
                iTimeout = 15000;
            }

            // Every capital M is removed from the card number in place. The card-number searches
            // below then use the stripped value, so M0012 is searched as 0012.
            request.NoCard = request.NoCard.Replace("M", "");

            switch (request.TransactionType)
            {
                // All three types share one search. The _EX and redeem types always search by card
                // number, overriding the caller's SearchType and SearchString, while
                // LOY_SEARCHINFO uses the values the caller set.
                case LOY_SEARCHINFO:
                case LOY_SEARCHINFO_EX:
                case LOY_REDEEMPOINTS_EX:
                    if (request.TransactionType == LOY_SEARCHINFO_EX || request.TransactionType == LOY_REDEEMPOINTS_EX)
                    {
                        request.SearchType = (int)Member.enumSearchType.BY_NUMBER;
                        request.SearchString = request.NoCard;
                    }

                    // LOY_UserPw is passed as the token argument, as in every HTTP call in this
                    // class.
                    member = MakeSearchRequest(Search_Member(request), Build_Search_Query(request), request.LOY_UserPw, request.LogPath, iTimeout);
                    if (member != null)
                    {
                        iResult = (int)LanvaliaEftResult.Success;
                        iCustID = member.Id;
                        // MemberId must be written to the request before Coupons_Available_List
                        // runs, because that URL is built from request.MemberId.
                        request.MemberId = iCustID;

                        iPointBalance = Convert.ToInt32(member.Point);
                        if (member.FirstName != null)
                        {
                            sFirstName = member.FirstName.ToUpper();
                        }
                        if (member.LastName != null)
                        {
                            sLastName = member.LastName.ToUpper();
                        }

                        // Names are upper-cased and joined with a space; a missing part leaves an
                        // empty string on that side of the space.
                        sLoyProfName = sFirstName + " " + sLastName;

                        if (member.Telephone != null)
                        {
                            sPhone = member.Telephone;
                            // Only a 10-character value is reformatted, so 1234567890 becomes
                            // 123-456-7890; any other length is kept as received.
                            if(sPhone.Length == 10)
                            {
                                sPhone = sPhone.Substring(0, 3) + "-" + sPhone.Substring(3, 3) + "-" + sPhone.Substring(6, 4);
                            }
                        }

                        if (member.Number != null)
                        {
                            sNoCard = member.Number;
                        }
                        if (member.Language != null)
                        {
                            if (member.Language == "fr")
                            {
                                iLanguage = (int)EftLanguages.French;
                            }
                            else if (member.Language == "en")
                            {
                                iLanguage = (int)EftLanguages.English;
                            }
                        }

                        // Exactly one profile is produced per search, so the result is always {
                        // "NbProfiles": 1, "Profiles": [{...}] }. The trim below removes the comma
                        // appended here.
                        sProfiles = sProfiles + "{ \"NoCard\": " + JsonText(sNoCard) + ", " +
                            "\"Language\": " + iLanguage.ToString() + ", " +
                            "\"Name\": " + JsonText(sLoyProfName) + ", " +
                            "\"Phone\": " + JsonText(sPhone) + "},";
                        nbProfiles = nbProfiles + 1;

                        sProfiles = sProfiles.Substring(0, sProfiles.Length - 1);
                        sProfiles = "{ \"NbProfiles\": " + nbProfiles.ToString() + ", \"Profiles\": [" + sProfiles + "] }";

                        // The coupon request runs after every successful search, but its list
                        // becomes discounts only for the _EX and redeem types. A null or empty
                        // list leaves sJson empty.
                        listCoupons = MakeCouponsRequest(Coupons_Available_List(request), "", request.LOY_UserPw, request.LogPath, iTimeout);
                        if ((request.TransactionType == LOY_SEARCHINFO_EX || request.TransactionType == LOY_REDEEMPOINTS_EX) && listCoupons != null && listCoupons.Count > 0)
                        {
                            iResult = (int)LanvaliaEftResult.Success;
                            for (int zz = 0; zz < listCoupons.Count; zz++)
                            {
                                sDiscountDesc = "";

                                if (listCoupons[zz].PromotionText.Rebate != null)
                                {
                                    sDiscountDesc = listCoupons[zz].PromotionText.Rebate;
                                }

                                // Fixed-price coupons are skipped and not counted. A dollar coupon
                                // maps to type 1 and a percentage coupon to type 2.
                                if (listCoupons[zz].RebateType != LOY_COUPON_FIX_PRICE)
                                {
                                    if (listCoupons[zz].RebateType == LOY_COUPON_DOLLAR)
                                    {
                                        iDiscountType = LOY_CRM_FIX_DOLLAR;
                                    }
                                    else if (listCoupons[zz].RebateType == LOY_COUPON_PERCENT)
                                    {
                                        iDiscountType = LOY_CRM_PERCENTAGE;
                                    }

                                    // The value is read with the invariant culture, scaled by 100
                                    // and written as a quoted string. For example, 12.5 gives
                                    // "Value": "1250".
                                    iDiscountValue = Convert.ToInt32(Convert.ToDecimal(listCoupons[zz].Value, CultureInfo.InvariantCulture) * 100);
                                    sJson = sJson + "{ \"Discount\": " + listCoupons[zz].Id.ToString() + ", " +
                                        "\"Description\": " + JsonText(sDiscountDesc) + ", " +
                                        "\"Type\": " + iDiscountType.ToString() + ", " +
                                        "\"Value\": \"" + iDiscountValue.ToString() + "\"},";

                                    iDiscountCount = iDiscountCount + 1;
                                }
                            }
                            // If every coupon was fixed-price, nothing was appended, and this
                            // check keeps Substring from getting a length of -1. The result is
                            // then { "DiscountCount": 0, "Discounts": [] }.
                            if (sJson.Length > 0)
                            {
                                sJson = sJson.Substring(0, sJson.Length - 1);
                            }
                            sJson = "{ \"DiscountCount\": " + iDiscountCount.ToString() + ", \"Discounts\": [" + sJson + "] }";
                        }
                    }
                    else
                    {
                        notFoundMessage();
                    }
                    break;

                case LOY_ADDPOINTS:
                case LOY_ADDPOINTS_EX:
                    // Points are added only for a member found by card number. The id of that
                    // member is written to request.MemberId, which both query builders read.
                    request.SearchType = (int)Member.enumSearchType.BY_NUMBER;
                    request.SearchString = request.NoCard;

                    member = MakeSearchRequest(Search_Member(request), Build_Search_Query(request), request.LOY_UserPw, request.LogPath, iTimeout);
                    // A member not found leaves Result as Failed with the not-found text set.
                    if (member != null)
                    {
                        iCustID = member.Id;
                        request.MemberId = iCustID;
                        // Any items select the itemized JSON body; no items send the amount as a
                        // form query.
                        if (request.Items.Count > 0)
                        {
                            trans = MakeBodyRequest(Add_Points_Detail_Transaction(request), Build_Add_Point_Detail_Transaction_Query(request), request.LOY_UserPw, request.LogPath, iTimeout);
                        }
                        else
                        {
                            trans = MakeRequest(Add_Points_Transaction(request), Build_Add_Point_Transaction_Query(request), request.LOY_UserPw, request.LogPath, iTimeout);
                        }
                        if (trans != null)
                        {
                            iResult = (int)LanvaliaEftResult.Success;
                            // The id, the points added and the balance come from the transaction
                            // reply, and the balance is converted to an int.
                            iCustID = trans.MemberId;
                            dPointAdded = trans.Point;
                            iPointBalance = Convert.ToInt32(trans.PointBalance);
                        }
                        else
                        {
                            errorMessage();
                        }
                    }
                    else
                    {
                        notFoundMessage();
                    }
                    break;

                case LOY_PING:
                    // The ping reads the merchant record for LOY_UserId and only checks that the
                    // reply parses into a Member.
                    member = MakeSearchRequest(Communication_State(request), "", request.LOY_UserPw, request.LogPath, iTimeout);
                    if (member != null)
                    {
                        iResult = (int)LanvaliaEftResult.Success;
                    }
                    else
                    {
                        notFoundMessage();
                    }
                    break;

                default: break;
            }

            // These four fields are set for every type. The blocks below add the rest, and
            // LOY_ADDPOINTS and LOY_PING add nothing more.
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.Result = iResult;
            response.Message = messageRetour;

            if (request.TransactionType == LOY_SEARCHINFO)
            {
                response.ProfilesList = sProfiles;
            }
            else if (request.TransactionType == LOY_SEARCHINFO_EX)
            {
                // LoyRedeemable and PrintHeader take the True option. LastName carries the full
                // upper-cased name built above, not only the last name.
                response.LoyPtsTotal = iPointBalance;
                response.LoyRedeemable = Convert.ToInt32(LanvaliaEftGenericOption.True);
                response.PrintHeader = Convert.ToInt32(LanvaliaEftGenericOption.True);
                response.LastName = sLoyProfName;
            }
            else if (request.TransactionType == LOY_REDEEMPOINTS_EX)
            {
                // Only the redeem type returns the discount JSON.
                response.DiscountsList = sJson;
            }
            else if (request.TransactionType == LOY_ADDPOINTS_EX)
            {
                response.MemberId = request.MemberId;
                response.NbPoints = iPointBalance;
                response.PointsAdded = dPointAdded;
            }

            // Always true; the outcome is carried in response.Result.
            return true;
        }

        /// <summary>
        /// The five URL helpers join a constant API path to LOY_Host1 through Client.CreateRequest.
        /// Only the coupon and merchant paths insert request values.
        /// </summary>
        private string Search_Member(IVelbeTecRequest request)
        {
            return ZenmeTec.WinWin.Utils.Http.Client.CreateRequest("/api/members", request.LOY_Host1);
        }

        private string Coupons_Available_List(IVelbeTecRequest request)
        {
            return ZenmeTec.WinWin.Utils.Http.Client.CreateRequest("/api/members/" + request.MemberId.ToString() + "/availablecoupons", request.LOY_Host1);
        }

        private string Add_Points_Transaction(IVelbeTecRequest request)
        {
            return ZenmeTec.WinWin.Utils.Http.Client.CreateRequest("/api/transactions/member", request.LOY_Host1);
        }

        private string Add_Points_Detail_Transaction(IVelbeTecRequest request)
        {
            return ZenmeTec.WinWin.Utils.Http.Client.CreateRequest("/api/transactions/transaction", request.LOY_Host1);
        }

        private string Communication_State(IVelbeTecRequest request)
        {
            return ZenmeTec.WinWin.Utils.Http.Client.CreateRequest("/api/merchants/" + request.LOY_UserId, request.LOY_Host1);
        }

        /// <summary>
        /// Parses a reply into T; an empty or unparsable reply gives null, as for no reply.
        /// </summary>
        private static T _download_serialized_json_data<T>(string json_data, string logPath) where T : new()
        {
            // Null values and JSON keys with no matching property are ignored, so extra or empty
            // fields in a reply do not raise a parse error.
            var jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            if (string.IsNullOrEmpty(json_data))
            {
                return default(T);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json_data, jsonSettings);
            }
            catch (Exception e)
            {
                LogToFile("***Erreur: " + e.Message, logPath);
                return default(T);
            }
        }

        /// <summary>
        /// Returns a quoted, escaped JSON string literal; null becomes "" so the built JSON never
        /// holds null.
        /// </summary>
        private static string JsonText(string value)
        {
            return JsonConvert.ToString(value ?? "");
        }

        /// <summary>
        /// Amount is in cents: 1250 becomes amount=12.5, formatted with the invariant culture.
        /// </summary>
        public static string Build_Add_Point_Transaction_Query(IVelbeTecRequest request)
        {
            double dAmount;

            dAmount = (request.Amount / 100d);

            // memberId must already hold the id written by the member search in SendTransaction.
            return "memberId=" + request.MemberId.ToString() + "" +
                "&merchantId=" + request.LOY_UserId + "" +
                "&branchId=" + request.LOY_Branch + "" +
                "&type=add_point" +
                "&amount=" + dAmount.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds the itemized body. merchantId and branchId are inserted unquoted, so they must
        /// already be JSON numbers, and a CouponId of 0 leaves out the coupons array. Item prices
        /// are in cents, so 1999 gives "price":19.99.
        /// </summary>
        public static string Build_Add_Point_Detail_Transaction_Query(IVelbeTecRequest request)
        {
            double dPrice = 0;
            string json = "";

            json = "{\"memberId\":" + request.MemberId.ToString() + ",\"merchantId\":" + request.LOY_UserId + ",\"branchId\":" + request.LOY_Branch + ",\"type\":\"add_point\",\"amount\": 0";
            if (request.CouponId != 0)
            {
                json = json + ",\"coupons\": [{\"id\":" + request.CouponId.ToString() + "}]";
            }

            json = json + ",\"transactionProducts\": [";
            for (int ff = 0; ff < request.Items.Count; ff++)
            {
                dPrice = (request.Items[ff].Price / 100d);
                json = json + "{\"price\":" + dPrice.ToString(CultureInfo.InvariantCulture) + ",\"qty\":" + request.Items[ff].Qty.ToString() + ",\"product\":{\"code\": " + JsonText(request.Items[ff].NoItem) + ",\"name\": " + JsonText(request.Items[ff].Desc) + "}},";
            }
            if (json.Length > 0)
            {
                // Removes the comma after the last item, then closes the product array and the
                // object.
                json = json.Substring(0, json.Length - 1);
                json = json + "]}";
            }

            return json;
        }


        /// <summary>
        /// Maps SearchType to the number, telephone or email parameter, each preceded by
        /// merchantId. Any other SearchType returns an empty string.
        /// </summary>
        public static string Build_Search_Query(IVelbeTecRequest request)
        {
            string sJson = "";
            switch (request.SearchType)
            {
                case (int)Member.enumSearchType.BY_NUMBER: sJson = "merchantId=" + request.LOY_UserId + "&number=" + request.SearchString; break;
                case (int)Member.enumSearchType.BY_TELEPHONE: sJson = "merchantId=" + request.LOY_UserId + "&telephone=" + request.SearchString; break;
                case (int)Member.enumSearchType.BY_EMAIL: sJson = "merchantId=" + request.LOY_UserId + "&email=" + request.SearchString; break;
                default: break;
            }
            return sJson;
        }

        /// <summary>
        /// Posts the query as form data, logging it with WW &lt;- and the reply with WW -&gt;. An
        /// exception inside the try is logged and gives null, the same result as an unparsable
        /// reply.
        /// </summary>
        public static Transaction MakeRequest(string requestUrl, string query, string oauth_token, string logPath, int timeout)
        {
            try
            {
                LogToFile("WW <- " + query, logPath);
                string response = ZenmeTec.WinWin.Utils.Http.Client.HttpPost(requestUrl, query, oauth_token, timeout);
                LogToFile("WW -> " + response, logPath);
                return _download_serialized_json_data<Transaction>(response, logPath);
            }
            catch (Exception e)
            {
                LogToFile("***Erreur: " + e.Message, logPath);
                return null;
            }
        }

        /// <summary>
        /// Same flow as MakeRequest but through HttpPostBody, for the JSON built by
        /// Build_Add_Point_Detail_Transaction_Query.
        /// </summary>
        public static Transaction MakeBodyRequest(string requestUrl, string query, string oauth_token, string logPath, int timeout)
        {
            try
            {
                LogToFile("WW <- " + query, logPath);
                string response = ZenmeTec.WinWin.Utils.Http.Client.HttpPostBody(requestUrl, query, oauth_token, timeout);
                LogToFile("WW -> " + response, logPath);
                return _download_serialized_json_data<Transaction>(response, logPath);
            }
            catch (Exception e)
            {
                LogToFile("***Erreur: " + e.Message, logPath);
                return null;
            }
        }

        /// <summary>
        /// GET that parses the reply as one Member. It serves both the searches and the ping.
        /// </summary>
        public static Member MakeSearchRequest(string requestUrl, string query, string oauth_token, string logPath, int timeout)
        {
            try
            {
                LogToFile("WW <- " + query, logPath);
                string response = ZenmeTec.WinWin.Utils.Http.Client.HttpGet(requestUrl, query, oauth_token, logPath, timeout);
                LogToFile("WW -> " + response, logPath);
                return _download_serialized_json_data<Member>(response, logPath);
            }
            catch (Exception e)
            {
                LogToFile("***Erreur: " + e.Message, logPath);
                return null;
            }
        }

        /// <summary>
        /// GET for the coupon list. The reply must be a JSON array to parse, and an empty reply or
        /// a failure gives null, which the search branch treats as no coupons.
        /// </summary>
        public static List<Coupon> MakeCouponsRequest(string requestUrl, string query, string oauth_token, string logPath, int timeout)
        {
            try
            {
                LogToFile("WW <- " + query, logPath);
                string response = ZenmeTec.WinWin.Utils.Http.Client.HttpGet(requestUrl, query, oauth_token, logPath, timeout);
                LogToFile("WW -> " + response, logPath);
                return _download_serialized_json_data<List<Coupon>>(response, logPath);
            }
            catch (Exception e)
            {
                LogToFile("***Erreur: " + e.Message, logPath);
                return null;
            }
        }
    }
}
