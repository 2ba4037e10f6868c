/*
 * Holds a money amount that can be read from a JSON string, integer or float and is written back
 * as a bare number with two decimals. FormattedAmountConverter parses in the invariant culture and
 * writes through the struct's ToString.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace ZenmeTec.AntavoSoldezo.Client
{
    public struct FormattedAmount
    {
        public decimal Amount { get; set; }

        public override string ToString()
        {
            // Rounds to two places with a dot separator whatever the machine culture, e.g. 12.5
            // gives "12.50" and 3.456 gives "3.46".
            return Amount.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }

    public class FormattedAmountConverter : JsonConverter<FormattedAmount>
    {
        public override FormattedAmount ReadJson(JsonReader reader, Type objectType, FormattedAmount existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                var valueDec = 0.0m;
                // NumberStyles.Any also accepts thousands separators and exponents, so "1,234.50"
                // parses to 1234.50; a string that still fails to parse throws.
                if (!decimal.TryParse(reader.Value as string, NumberStyles.Any, CultureInfo.InvariantCulture, out valueDec))
                {
                    throw new JsonSerializationException("Expected currency value, failed to parse decimal part");
                }
                return new FormattedAmount { Amount = valueDec };
            }
            else if (reader.TokenType == JsonToken.Integer)
            {
                var valueDec = Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
                return new FormattedAmount { Amount = valueDec };
            }
            else if (reader.TokenType == JsonToken.Float)
            {
                var valueDec = Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
                return new FormattedAmount { Amount = valueDec };
            }
            else
            {
                throw new JsonSerializationException("Expected currency value");
            }
        }

        public override void WriteJson(JsonWriter writer, FormattedAmount value, JsonSerializer serializer)
        {
            // Written raw so the amount is an unquoted JSON number, e.g. 7.5 is emitted as 7.50.
            writer.WriteRawValue(value.ToString());
        }
    }
}
