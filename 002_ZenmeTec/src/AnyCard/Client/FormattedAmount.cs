/*
 * Models a currency amount as a text symbol plus a decimal, and converts it to and from one JSON
 * string such as "$12.50". Reading splits the string at the first digit, minus sign or period and
 * parses the rest as a decimal. Writing goes through ToString.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenmeTec.AnyCard.Client
{
    public class FormattedAmount
    {
        public string Symbol { get; set; }
        public decimal Amount { get; set; }
        public override string ToString()
        {
            // Always two decimals in invariant culture, e.g. Symbol "$" and Amount 5 give "$5.00".
            return Symbol + Amount.ToString( "0.00", CultureInfo.InvariantCulture );
        }
    }

    public class FormattedAmountConverter : JsonConverter<FormattedAmount>
    {
        public override FormattedAmount ReadJson( JsonReader reader, Type objectType, FormattedAmount existingValue, bool hasExistingValue, JsonSerializer serializer )
        {
            if ( reader.TokenType != Newtonsoft.Json.JsonToken.String )
                throw new JsonSerializationException( "Expected currency value" );
            var str = reader.Value as string;
            // A null or empty string yields a null amount rather than an error.
            if ( String.IsNullOrEmpty( str ) )
                return null;
            // Find offset to first number( or ething else than non-digit, -, .(period)
            int offs = 0;
            // Leading characters other than digits, '-' and '.' form the symbol. For "CA$-3.5",
            // offs stops at 3, giving symbol "CA$" and money "-3.5"; a string with no such
            // character at all is rejected.
            while ( offs < str.Length && !char.IsDigit( str[offs] ) && str[offs] != '-' && str[offs] != '.' )
                offs++;
            if ( offs >= str.Length )
                throw new JsonSerializationException( "Expected currency value, did not find numbers" );
            var sym = str.Substring( 0, offs );
            var money = str.Substring( offs );
            decimal amt;
            if ( !Decimal.TryParse(money, NumberStyles.Any, CultureInfo.InvariantCulture ,  out amt ) )
                throw new JsonSerializationException( "Expected currency value, failed to parse decimal part" );
            return new FormattedAmount{ Symbol = sym, Amount = amt };
        }

        public override void WriteJson( JsonWriter writer, FormattedAmount value, JsonSerializer serializer )
        {
            writer.WriteValue( value.ToString() );
        }
    }
}
