/*
 * Fetches one loyalty account's balance. The constructor stores the account id, and Send GETs
 * /loyalty/accounts/{id}/balance with no query string and no body. Any transport or API error is
 * passed back as is. Otherwise the JSON body is deserialized into FoundResponseBody, whose nested
 * Reward and RewardReference types mirror the returned reward entries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace ZenmeTec.Spendgo.Client
{
    // https://docs.spendgo.com/reference#getbycustomer
    internal class LoySpendgoBalance : LoySpendgoBase<LoySpendgoBalance.FoundResponseBody>
    {
        /// <summary>
        /// The card argument is used as the account id in the URL path; the callers shown pass the
        /// member id returned by LoySpendgoFindMember, not the card number.
        /// </summary>
        public LoySpendgoBalance( string card, IVelbeTecRequest req ) : base( req ) => SpendgoId = card;
        public string SpendgoId { get; set; }


        public class RewardReference
        {
            [JsonProperty("type")] public string Type { get; set; }
            [JsonProperty("code")] public string Code { get; set; }
        }

        public class Reward
        {
            [JsonProperty("currency"       )] public string          Currency       { get; set; }
            [JsonProperty("offer"          )] public string          Offer          { get; set; }
            [JsonProperty("label"          )] public string          Label          { get; set; }
            [JsonProperty("type"           )] public string          Type           { get; set; }
            [JsonProperty("value"          )] public decimal         Value          { get; set; }
            [JsonProperty("next_expires_on")] public string          NextExpiresOn  { get; set; }
            [JsonProperty("next_expires_at")] public string          NextExpiresAt  { get; set; }
            [JsonProperty("points"         )] public decimal         Points         { get; set; }
            [JsonProperty("value_per_point")] public decimal         ValuePerPoint  { get; set; }
            [JsonProperty("reference"      )] public RewardReference Reference      { get; set; }
            [JsonProperty("quantity"       )] public decimal         Quantity       { get; set; }
        }

        public class FoundResponseBody
        {
            /// <summary>
            /// Callers cast this to int for points available and total, so any fraction is dropped,
            /// e.g. 12.7 becomes 12.
            /// </summary>
            [JsonProperty( "quantity" )] public decimal Quantity { get; set; }

            [JsonProperty( "spend_threshold" )] public decimal SpendThreshold { get; set; }

            // UI strings
            [JsonProperty( "units" )] public string Units { get; set; }
            [JsonProperty( "label" )] public string Label { get; set; }
            /// <summary>
            /// Can be null when the JSON has no rewards key, since nothing here assigns a default.
            /// </summary>
            [JsonProperty( "rewards" )] public Reward[] Rewards { get; set; }
        }

        public override ValueTuple<FoundResponseBody,Error> Send( IVelbeTecRequest req )
        {
            // EscapeDataString percent-encodes the id, so a '/' or a space in it cannot change the
            // path; it becomes %2F or %20.
            string            url  = $"/loyalty/accounts/{System.Uri.EscapeDataString(SpendgoId)}/balance"        ;
            var (code, body, err)  = Send( GET, url, null, null )                             ;

            // On error the body slot is null, so callers must check the error before touching the
            // result.
            if( err != null ) return ( null, err );

            if( code.HasValue )
            {
                HttpStatusCode statusCode = code.GetValueOrDefault();
            }

            return ParseJson<FoundResponseBody>( body );
        }
    }
}
