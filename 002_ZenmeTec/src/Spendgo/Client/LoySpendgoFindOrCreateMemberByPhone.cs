/*
 * Finds or creates a loyalty account keyed by phone number. The constructor takes req.Phone, and
 * Send POSTs it as {"customer":{"phone":...}} to /loyalty/accounts, then parses the id, status and
 * loyalty status. A 202 reply is logged but still parsed like any other success.
 */
using Newtonsoft.Json;
using System;
using System.Net;

namespace ZenmeTec.Spendgo.Client
{
    internal class LoySpendgoFindOrCreateMemberByPhone : LoySpendgoBase<LoySpendgoFindOrCreateMemberByPhone.FoundResponseBody>
    {
        /// <summary>
        /// req.Phone is used as is; unlike the member lookup, no card-number sanitising is applied.
        /// </summary>
        public LoySpendgoFindOrCreateMemberByPhone( IVelbeTecRequest req ) : base( req ) => PhoneNumber = req.Phone;

        public string PhoneNumber { get; set; }

        public class JsonRequestBody
        {
            [JsonProperty("customer")] public CustomerT Customer { get; set; }

            public class CustomerT
            {
                [JsonProperty("phone"  )] public string   Phone     { get; set; }
            }
        }

        public class FoundResponseBody
        {
            [JsonProperty("id"            )] public string Id            { get; set; }
            [JsonProperty("status"        )] public string Status        { get; set; }
            [JsonProperty("loyalty_status")] public string LoyaltyStatus { get; set; }
        }

        public override ValueTuple<FoundResponseBody,Error> Send( IVelbeTecRequest req )
        {
            var (code, body, err) =
                Send( POST, $"/loyalty/accounts", null, new JsonRequestBody
                {
                    Customer = new JsonRequestBody.CustomerT
                    {
                        Phone = PhoneNumber
                    }
                });

            if( err != null ) return ( null, err );

            if( code.HasValue )
            {
                switch( code )
                {
                    // 202 Accepted only writes a log line; execution falls through to parse the
                    // body.
                    case HttpStatusCode.Accepted:
                        Log( "***Erreur: Somehow got status code 202 on Spendgo /loyalty/accounts" );
                        break;
                }
            }

            return ParseJson<FoundResponseBody>( body );
        }
    }
}
