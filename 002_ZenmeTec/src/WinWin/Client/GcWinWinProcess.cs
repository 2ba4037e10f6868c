/*
 * Handles gift-card requests against a remote web API. GiftCardConfig copies connection settings
 * into pipeValues. SendTransaction dispatches on the transaction type code to a member search, a
 * coupon list, a points addition or a reachability check. Each HTTP step goes through a
 * Make*Request helper, which logs the outgoing query and the reply, parses the reply with
 * Newtonsoft.Json, and turns an exception or an empty or unparsable reply into null.
 * SendTransaction reports that null as failure with a message in the request language. Results
 * travel only through the response object, because both public methods return true whatever
 * happens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using ZenmeTec.WinWin.Utils.Json;
using ZenmeTec.WinWin.Utils.Http;
using Newtonsoft.Json;

namespace ZenmeTec.WinWin.Client
{
    public class GcWinWinProcess : EftProcessTools
    {
        /// <summary>
        /// Transaction type codes compared with request.TransactionType. The loyalty class reuses
        /// 41 and 44 for its own search and add-points types.
        /// </summary>
        private const int GCW_INIT = 32;
        private const int LOY_SEARCHINFO_GC = 41;
        private const int LOY_GETREWARDS = 42;
        private const int LOY_ADDPOINTS_GC = 44;
        private const int GC_PING = 49;

        /// <summary>
        /// bRetour never becomes false here, so Result is always 1 and the settings are always
        /// copied. Message is set only for the init type, and only in English or French; otherwise
        /// it stays empty.
        /// </summary>
        public bool GiftCardConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool bRetour = true;
            string messageRetour = "";

            if (request.TransactionType == GCW_INIT)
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
                // Copies the gift-card host, credentials, token, branch and log path into
                // pipeValues. The language stored is OriginalLanguage, not the Language used for
                // the message above.
                pipeValues.AcquirerGC = request.Acquirer;
                pipeValues.Language = request.OriginalLanguage;
                pipeValues.GC_Host1 = request.GC_Host1;
                pipeValues.LogPath = request.LogPath;
                pipeValues.GC_UserId = request.GC_UserId;
                pipeValues.GC_UserPw = request.GC_UserPw;
                pipeValues.GC_Token = request.GC_Token;
                pipeValues.GC_Branch = request.GC_Branch;
            }

            return bRetour;
        }

        /// <summary>
        /// Starts at Failed with a success message in the request language. Each branch sets
        /// Success only when its HTTP helper returns an object; a null swaps the message for a
        /// not-found, no-coupons or connection-error text. A type not listed in the switch keeps
        /// Failed and the success text.
        /// </summary>
        public bool SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            Int32 iResult = (int)LanvaliaEftResult.Failed;
            string messageRetour = "";

            // These local functions overwrite messageRetour in the request language. For any other
            // language they leave it unchanged, and it is then empty because the success text was
            // not set either.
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

            void noCouponsAvailable()
            {
                switch (request.Language)
                {
                    case (int)EftLanguages.English: messageRetour = "NO COUPONS AVAILABLE"; break;
                    case (int)EftLanguages.French: messageRetour = "AUCUN COUPON N'EST DISPONIBLE"; break;
                    default: break;
                }
            }

            string sFirstName = "";
            string sLastName = "";
            Int32 iCustID = 0;
            double dPointBalance = 0;
            double dPointAdded = 0;
            string sJson = "";
            int nbCoupons = 0;
            string sRebate = "";
            string sCondition = "";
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

            // A LOY_Timeout of 0 counts as unset and becomes 15000 before it is passed to every
            // HTTP call below.
            iTimeout = request.LOY_Timeout;
            if (iTimeout == 0)
            {
                iTimeout = 15000;
            }

            // Every capital M is removed from the card number in place, so the request object
            // itself changes. For example, M0012 becomes 0012.
            request.NoCard = request.NoCard.Replace("M", "");

            switch (request.TransactionType)
            {
                case LOY_SEARCHINFO_GC:
                    // Search_Member gives the URL and Build_Search_Query the query string; an
                    // unknown SearchType gives an empty query. A null member covers no match, a
                    // failed call, and an empty or unparsable reply alike.
                    member = MakeSearchRequest(Search_Member(request), Build_Search_Query(request), request.GC_Token, request.LogPath, iTimeout);
                    if (member != null)
                    {
                        iResult = (int)LanvaliaEftResult.Success;

                        // Missing names stay empty strings, so the response never receives null
                        // for them.
                        iCustID = member.Id;
                        dPointBalance = member.Point;
                        if (member.FirstName != null)
                        {
                            sFirstName = member.FirstName;
                        }
                        if (member.LastName != null)
                        {
                            sLastName = member.LastName;
                        }
                    }
                    else
                    {
                        notFoundMessage();
                    }
                    break;

                case LOY_GETREWARDS:
                    // The URL is built from request.MemberId, so the caller must supply a member
                    // id. The null-or-empty check sends both a failed call and an empty list to
                    // the no-coupons message.
                    listCoupons = MakeCouponsRequest(Coupons_Available_List(request), "", request.GC_Token, request.LogPath, iTimeout);
                    if (listCoupons != null && listCoupons.Count > 0)
                    {
                        iResult = (int)LanvaliaEftResult.Success;
                        for (int zz = 0; zz < listCoupons.Count; zz++)
                        {
                            sRebate = "";
                            sCondition = "";

                            if (listCoupons[zz].PromotionText.Rebate != null)
                            {
                                sRebate = listCoupons[zz].PromotionText.Rebate;
                            }
                            if (listCoupons[zz].PromotionText.Condition != null)
                            {
                                sCondition = listCoupons[zz].PromotionText.Condition;
                            }

                            // Each coupon is appended as a JSON object followed by a comma.
                            // Strings pass through JsonText for quoting and escaping, while Id,
                            // RebateType and Value are written as bare ToString text.
                            sJson = sJson + "{ \"Id\": " + listCoupons[zz].Id.ToString() + ", \"Code\": " + JsonText(listCoupons[zz].Code) + ", " +
                                "\"RebateType\": " + listCoupons[zz].RebateType.ToString() + ", " +
                                "\"Value\": " + listCoupons[zz].Value.ToString() + ", " +
                                "\"PromotionText\": " + JsonText(sRebate) + ", " +
                                "\"Condition\": " + JsonText(sCondition) + " },";

                            nbCoupons = nbCoupons + 1;
                        }
                        // Drops the final comma, then wraps the list. Two coupons give {
                        // "NbCoupons": 2, "Coupons": [{...},{...}] }. This branch runs only when
                        // at least one coupon was appended, so there is always a comma to remove.
                        sJson = sJson.Substring(0, sJson.Length - 1);
                        sJson = "{ \"NbCoupons\": " + nbCoupons.ToString() + ", \"Coupons\": [" + sJson + "] }";
                    }
                    else
                    {
                        noCouponsAvailable();
                    }
                    break;

                case LOY_ADDPOINTS_GC:
                    // An amount of 0 selects the itemized JSON body built from request.Items. Any
                    // other amount sends the amount as a form query instead.
                    if (request.Amount == 0)
                    {
                        trans = MakeBodyRequest(Add_Points_Detail_Transaction(request), Build_Add_Point_Detail_Transaction_Query(request), request.GC_Token, request.LogPath, iTimeout);
                    }
                    else
                    {
                        trans = MakeRequest(Add_Points_Transaction(request), Build_Add_Point_Transaction_Query(request), request.GC_Token, request.LogPath, iTimeout);
                    }
                    if (trans != null)
                    {
                        iResult = (int)LanvaliaEftResult.Success;
                        // The id and point totals come from the transaction reply. The response
                        // later reports request.MemberId rather than this id.
                        iCustID = trans.MemberId;
                        dPointAdded = trans.Point;
                        dPointBalance = trans.PointBalance;
                    }
                    else
                    {
                        errorMessage();
                    }
                    break;

                case GC_PING:
                    // The ping reads the merchant record for GC_UserId and only checks that the
                    // reply parses into a Member; none of its fields are used.
                    member = MakeSearchRequest(Communication_State(request), "", request.GC_Token, request.LogPath, iTimeout);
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

            // Acquirer, type, result and message are set for every type. Other fields are set only
            // for the three types below, so a ping returns just these four.
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.Result = iResult;
            response.Message = messageRetour;

            if (request.TransactionType == LOY_SEARCHINFO_GC)
            {
                response.FirstName = sFirstName;
                response.LastName = sLastName;
                response.MemberId = iCustID;
                response.NbPoints = dPointBalance;
            }
            else if (request.TransactionType == LOY_GETREWARDS)
            {
                response.RewardsList = sJson;
                response.MemberId = request.MemberId;
            }
            else if (request.TransactionType == LOY_ADDPOINTS_GC)
            {
                response.MemberId = request.MemberId;
                response.NbPoints = dPointBalance;
                response.PointsAdded = dPointAdded;
            }

            // Always true; success or failure is carried in response.Result.
            return true;
        }

        /// <summary>
        /// The five URL helpers join a constant API path to GC_Host1 through Client.CreateRequest.
        /// Only the coupon and merchant paths insert request values.
        /// </summary>
        private string Search_Member(IVelbeTecRequest request)
        {
            return ZenmeTec.WinWin.Utils.Http.Client.CreateRequest("/api/members", request.GC_Host1);
        }

        private string Coupons_Available_List(IVelbeTecRequest request)
        {
            return ZenmeTec.WinWin.Utils.Http.Client.CreateRequest("/api/members/" + request.MemberId.ToString() + "/availablecoupons", request.GC_Host1);
        }

        private string Add_Points_Transaction(IVelbeTecRequest request)
        {
            return ZenmeTec.WinWin.Utils.Http.Client.CreateRequest("/api/transactions/member", request.GC_Host1);
        }

        private string Add_Points_Detail_Transaction(IVelbeTecRequest request)
        {
            return ZenmeTec.WinWin.Utils.Http.Client.CreateRequest("/api/transactions/transaction", request.GC_Host1);
        }

        private string Communication_State(IVelbeTecRequest request)
        {
            return ZenmeTec.WinWin.Utils.Http.Client.CreateRequest("/api/merchants/" + request.GC_UserId, request.GC_Host1);
        }

        /// <summary>
        /// Parses a reply into T; an empty reply or a parse error gives null, as for no reply.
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
        /// Returns a quoted, escaped JSON string literal, with null turned into "" so the built
        /// JSON never holds null. For example, a"b becomes "a\"b".
        /// </summary>
        private static string JsonText(string value)
        {
            return JsonConvert.ToString(value ?? "");
        }

        /// <summary>
        /// Amount is in cents and is divided by 100, then formatted with the invariant culture so
        /// the decimal separator is always a dot. For example, 1250 gives amount=12.5.
        /// </summary>
        public static string Build_Add_Point_Transaction_Query(IVelbeTecRequest request)
        {
            double dAmount;

            dAmount = (request.Amount / 100d);

            return "memberId=" + request.MemberId.ToString() + "" +
                "&merchantId=" + request.GC_UserId + "" +
                "&branchId=" + request.GC_Branch + "" +
                "&type=add_point" +
                "&amount=" + dAmount.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds the itemized body. merchantId and branchId are inserted unquoted, so they must
        /// already be JSON numbers, and a CouponId of 0 means no coupons array. Item prices are in
        /// cents, so 1999 gives "price":19.99.
        /// </summary>
        public static string Build_Add_Point_Detail_Transaction_Query(IVelbeTecRequest request)
        {
            double dPrice = 0;
            string json = "";

            json = "{\"memberId\":" + request.MemberId.ToString() + ",\"merchantId\":" + request.GC_UserId + ",\"branchId\":" + request.GC_Branch + ",\"type\":\"add_point\",\"amount\":0";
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
                case (int)Member.enumSearchType.BY_NUMBER: sJson = "merchantId=" + request.GC_UserId + "&number=" + request.SearchString; break;
                case (int)Member.enumSearchType.BY_TELEPHONE: sJson = "merchantId=" + request.GC_UserId + "&telephone=" + request.SearchString; break;
                case (int)Member.enumSearchType.BY_EMAIL: sJson = "merchantId=" + request.GC_UserId + "&email=" + request.SearchString; break;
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
        /// Same flow as MakeRequest but through HttpPostBody. SendTransaction uses it for the JSON
        /// built by Build_Add_Point_Detail_Transaction_Query.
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
        /// GET that parses the reply as one Member. It also serves the ping, where only a non-null
        /// result matters.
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
        /// GET returning the coupon list; an empty reply gives null, which the caller treats as no coupons.
        /// </summary>
        public static List<Coupon> MakeCouponsRequest(string requestUrl, string query, string oauth_token, string logPath, int timeout)
        {
            // The reply must be a JSON array to parse into the list; anything else is logged and
            // gives null.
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
