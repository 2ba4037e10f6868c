/*
 * Handles the VelCloud coupon transactions. SendTransaction switches on the transaction type,
 * builds the URL with Client.CreateRequest and calls Client.HttpGet or HttpPost using the CPN_
 * settings held in pipeValues, then maps the JSON reply onto the response. Every answer starts as
 * a connection error (RESULT_NOK, CPN_ERROR), and only SetSuccess turns it into a success once a
 * reply has been parsed, so any exception leaves the error in place. A successful apply stores its
 * coupon in the static lastCoupons dictionary under the request's pipe number, and a later
 * Duplicate on that pipe reads it back. A refused apply goes through SetRefusal, which reads the
 * Error body to choose a not-found or expired code.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ZenmeTec.VelCloud.Utils.Json;

namespace ZenmeTec.VelCloud.Client
{
    /// <summary>
    /// VelCloud coupons over REST JSON, at http(s)://CPN_Host (https when CPN_Secure is 1):
    /// GET /coupons lists the valid coupons, POST /coupons/apply applies one. The last coupon
    /// applied on each lane is kept for Duplicate.
    /// </summary>
    public class VcProcess : EftProcessTools
    {
        /// <summary>
        /// This value is in milliseconds, because it is passed to HttpWebRequest.Timeout, so 15000
        /// means 15 seconds; it is used only when CPN_Timeout is 0.
        /// </summary>
        private const int WAITING_DELAY = 15000;

        // Values of response.Code
        private const int CPN_OK = 0;
        /// <summary>
        /// Returned when the service reports NOT_FOUND on an apply, and also when a Duplicate finds
        /// no stored coupon for the pipe.
        /// </summary>
        private const int CPN_NOT_FOUND = 1;
        /// <summary>
        /// Returned only when a refused apply carries the EXPIRED error code.
        /// </summary>
        private const int CPN_EXPIRED = 2;
        /// <summary>
        /// Every SendTransaction answer starts with this code and keeps it unless SetSuccess or
        /// SetRefusal replaces it.
        /// </summary>
        private const int CPN_ERROR = -1;

        /// <summary>
        /// Compared with Error.Error_Code using ordinary case-sensitive string equality; any other
        /// value leaves the connection error untouched.
        /// </summary>
        private const string CPN_ERROR_NOT_FOUND = "NOT_FOUND";
        private const string CPN_ERROR_EXPIRED = "EXPIRED";

        /// <summary>
        /// Last coupon applied, by pipe number.
        /// </summary>
        private static Dictionary<int, Coupon> lastCoupons = new Dictionary<int, Coupon>();

        /// <summary>
        /// The settings are already kept in pipeValues by the dispatcher; this only answers.
        /// </summary>
        public bool VelCloudConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            // VelCloudConfig always answers success and returns true, without contacting the
            // service.
            SetHeader(request, response);
            response.Result = GatewayConst.RESULT_OK;
            response.Code = CPN_OK;
            response.Message = IsFrench(request) ? GeneralFrancais.MSG_SUCCESS : GeneralEnglish.MSG_SUCCESS;

            return true;
        }

        /// <summary>
        /// CouponsList, CouponApply and Duplicate. The settings are read from pipeValues, which
        /// holds them for all three (Duplicate requests do not get them restored).
        /// </summary>
        public bool SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool french = IsFrench(request);
            // A CPN_Timeout of 0 (the default when the POS omits it) becomes 15000 ms; any other
            // value is passed to the HTTP call unchanged.
            int timeout = (pipeValues.CPN_Timeout == 0) ? WAITING_DELAY : pipeValues.CPN_Timeout;

            SetHeader(request, response);
            // The error answer is preset so that an exception, an unknown transaction type or a
            // null reply all end with Result not OK, which makes the method return false.
            response.Result = GatewayConst.RESULT_NOK;
            response.Code = CPN_ERROR;
            response.Message = french ? GeneralFrancais.MSG_CONNECTION_ERROR : GeneralEnglish.MSG_CONNECTION_ERROR;

            try
            {
                // Any transaction type other than the three cases below matches nothing and keeps
                // the connection error.
                switch (request.TransactionType)
                {
                    case (int)LanvaliaEftTypeTransaction.CouponsList:
                        {
                            // Only the employee name is escaped, because station and employee ID
                            // are integers. For example, station 3, employee 12 and name "A B"
                            // give ?station=3&employeeId=12&employeeName=A%20B.
                            string url = Utils.Http.Client.CreateRequest("/coupons", pipeValues.CPN_Host, pipeValues.CPN_Secure)
                                + "?station=" + request.NoStation
                                + "&employeeId=" + request.NoEmployee
                                + "&employeeName=" + Uri.EscapeDataString(request.NameEmployee ?? "");

                            LogToFile("VelCloud <- " + url, request.LogPath);
                            string result = Utils.Http.Client.HttpGet(url, pipeValues.CPN_Token, pipeValues.CPN_Licence, pipeValues.CPN_Secure, request.LogPath, timeout);
                            LogToFile("VelCloud -> " + result, request.LogPath);

                            // A reply of "null" deserialises to null and becomes an empty list, so
                            // the POS gets "[]". A malformed reply throws and is caught by the
                            // outer catch.
                            List<Coupon> coupons = JsonConvert.DeserializeObject<List<Coupon>>(result) ?? new List<Coupon>();

                            // The list is re-serialised so that ReportDetail holds a JSON array
                            // that VelbeTecResponse inserts unquoted; it keeps only the Coupon
                            // properties.
                            response.ReportDetail = JsonConvert.SerializeObject(coupons);
                            SetSuccess(response, french);
                            break;
                        }

                    case (int)LanvaliaEftTypeTransaction.CouponApply:
                        {
                            string url = Utils.Http.Client.CreateRequest("/coupons/apply", pipeValues.CPN_Host, pipeValues.CPN_Secure);
                            string body = JsonConvert.SerializeObject(new
                            {
                                coupon = request.Coupon,
                                station = request.NoStation,
                                employeeId = request.NoEmployee,
                                employeeName = request.NameEmployee
                            });

                            LogToFile("VelCloud <- " + url + " " + body, request.LogPath);
                            string result;
                            // The POST has its own catch because Client puts a refusal's response
                            // body in the exception message, and that body must reach SetRefusal
                            // rather than the generic outer catch.
                            try
                            {
                                result = Utils.Http.Client.HttpPost(url, body, pipeValues.CPN_Token, pipeValues.CPN_Licence, pipeValues.CPN_Secure, request.LogPath, timeout);
                            }
                            catch (Exception ex)
                            {
                                LogToFile("VelCloud -> " + ex.Message, request.LogPath);
                                SetRefusal(response, ex.Message, french);
                                // SetRefusal changes only Code and Message, so Result stays
                                // RESULT_NOK and the method returns false.
                                break;
                            }
                            LogToFile("VelCloud -> " + result, request.LogPath);

                            // A reply of "null" gives no coupon; the break then keeps the
                            // connection-error answer and nothing is stored.
                            Coupon coupon = JsonConvert.DeserializeObject<Coupon>(result);
                            if (coupon == null)
                            {
                                break;
                            }

                            // lastCoupons is static and shared by every instance, so each read and
                            // write locks on it. A new apply on the same pipe replaces the earlier
                            // coupon.
                            lock (lastCoupons)
                            {
                                lastCoupons[request.PipeNumber] = coupon;
                            }

                            SetCoupon(response, coupon);
                            SetSuccess(response, french);
                            break;
                        }

                    case (int)LanvaliaEftTypeTransaction.Duplicate:
                        {
                            Coupon coupon = null;
                            lock (lastCoupons)
                            {
                                lastCoupons.TryGetValue(request.PipeNumber, out coupon);
                            }

                            // Nothing has been stored for this pipe since the process started, so
                            // the code becomes not-found while Result stays RESULT_NOK.
                            if (coupon == null)
                            {
                                response.Code = CPN_NOT_FOUND;
                                response.Message = french ? VelCloudFrancais.MSG_COUPON_NOT_FOUND : VelCloudEnglish.MSG_COUPON_NOT_FOUND;
                                break;
                            }

                            SetCoupon(response, coupon);
                            // The coupon code is sent back as the transaction number, and a null
                            // code becomes an empty string.
                            response.NoTransaction = coupon.Code ?? "";
                            SetSuccess(response, french);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged; the response keeps whatever was set before it was
                // thrown, which is the connection error unless a later step had already run.
                LogToFile("***Erreur: " + ex.Message, request.LogPath);
            }

            // The return value follows Result alone, so the not-found and expired refusals also
            // return false.
            return response.Result == GatewayConst.RESULT_OK;
        }

        private static bool IsFrench(IVelbeTecRequest request)
        {
            // Any Language value other than French, including the default 0, gives English
            // messages.
            return request.Language == (int)LanvaliaEftCardLanguage.French;
        }

        private static void SetHeader(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            // Echoes the request's routing fields so the answer can be matched to its request; it
            // is called before any result is set.
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;
        }

        private static void SetSuccess(IVelbeTecResponse response, bool french)
        {
            // Overwrites both Result and Code, so it must come after any step that could set an
            // error code.
            response.Result = GatewayConst.RESULT_OK;
            response.Code = CPN_OK;
            response.Message = french ? GeneralFrancais.MSG_SUCCESS : GeneralEnglish.MSG_SUCCESS;
        }

        private static void SetCoupon(IVelbeTecResponse response, Coupon coupon)
        {
            // CardType is copied as a number (0 when the JSON lacks it); null strings become empty
            // so the response never carries null text.
            response.CardType = coupon.CardType;
            response.Plu1 = coupon.Plu1 ?? "";
            response.Plu2 = coupon.Plu2 ?? "";
            response.Plu1Amount = coupon.Plu1Amount ?? "";
            response.Plu2Amount = coupon.Plu2Amount ?? "";
        }

        /// <summary>
        /// A refused apply carries an Error body; anything else (no reply, another body) stays a
        /// connection error.
        /// </summary>
        private static void SetRefusal(IVelbeTecResponse response, string body, bool french)
        {
            // The body may not be JSON at all; for example, when no reply came it is the
            // WebException message. A JsonException is then swallowed and error stays null.
            Error error = null;
            try
            {
                error = JsonConvert.DeserializeObject<Error>(body);
            }
            catch (JsonException)
            {
            }

            // When error is null, error?.Error_Code is null and matches neither constant, so Code
            // and Message keep the connection error.
            if (error?.Error_Code == CPN_ERROR_NOT_FOUND)
            {
                response.Code = CPN_NOT_FOUND;
                response.Message = french ? VelCloudFrancais.MSG_COUPON_NOT_FOUND : VelCloudEnglish.MSG_COUPON_NOT_FOUND;
            }
            else if (error?.Error_Code == CPN_ERROR_EXPIRED)
            {
                response.Code = CPN_EXPIRED;
                response.Message = french ? VelCloudFrancais.MSG_COUPON_EXPIRED : VelCloudEnglish.MSG_COUPON_EXPIRED;
            }
        }
    }
}
