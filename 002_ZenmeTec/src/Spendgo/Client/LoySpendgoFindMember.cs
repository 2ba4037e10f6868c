/*
 * Looks up a member's status by phone number or email by POSTing a JSON body to
 * /api/v1/member/status. The constructor chooses the identifier from the request: the search
 * fields when they are usable, otherwise the sanitised card number as a phone. Send turns blank
 * values into nulls so they drop out of the body, then parses id, status and the linked flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace ZenmeTec.Spendgo.Client
{
    // NOTE: we are requesting here by phone number
    // 		for emails, omit the PhoneNumber property
    internal class LoySpendgoFindMember : LoySpendgoBase<LoySpendgoFindMember.FoundResponseBody>
    {
        public LoySpendgoFindMember( IVelbeTecRequest req ) : base( req ) 
        {
            // The search string is used only when it is non-empty and SearchType is at least 1.
            // Type 2 fills PhoneNumber and type 3 fills Email; any other positive type, e.g. 1,
            // fills neither, so the body is sent with no identifier.
            if( !(string.IsNullOrEmpty(req.SearchString) || req.SearchType < 1) )
            {
                switch( req.SearchType )
                {
                    case 2: PhoneNumber = req.SearchString; break; // phone
                    case 3: Email       = req.SearchString; break; // email
                }
            }
            else PhoneNumber = SanitiseCardNum( req.NoCard );
        }
        public string PhoneNumber { get; set; }
        public string Email       { get; set; }



        public class JsonRequestBody
        {
            /// <summary>
            /// NullValueHandling.Ignore omits a null property from the JSON, so only the chosen
            /// identifier key is sent.
            /// </summary>
            [JsonProperty("phone", NullValueHandling =NullValueHandling.Ignore )] public string Phone { get; set; }
            [JsonProperty("email", NullValueHandling =NullValueHandling.Ignore )] public string Email { get; set; }
        }


        public class FoundResponseBody
        {
            [JsonProperty("id"               )] public string Id               { get; set; }
            [JsonProperty("status"           )] public string Status           { get; set; }
            [JsonProperty("linked_to_account")] public bool   LinkedToAccount { get; set; }
        }

        public override ValueTuple<FoundResponseBody,Error> Send( IVelbeTecRequest req )
        {
            var (code, body, err) =
                Send( POST, "/api/v1/member/status", null, new JsonRequestBody
                {
                    Phone = string.IsNullOrWhiteSpace( PhoneNumber ) ? null : PhoneNumber,
                    Email = string.IsNullOrWhiteSpace( Email       ) ? null : Email
                });

            if( err != null ) return ( null, err );

            if( code.HasValue )
            {
                HttpStatusCode statusCode = code.GetValueOrDefault();
            }

            return ParseJson<FoundResponseBody>( body );
        }
    }
}
