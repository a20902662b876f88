/*
 * Two Json.NET converters write dictionaries whose keys are not strings as JSON objects, turning
 * each key into a property name and back again. ReadJson walks the object token by token: it
 * parses each property name into a key, deserializes the value through the serializer and adds the
 * pair. WriteJson does the reverse with the matching format helper. The first converter's keys are
 * a long; the second converter's keys are a pair of bools.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Client.Helpers
{
    public class StringKeyDictionaryConverter: JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Dictionary<string, ClientOpenApi.DocumentPredictedPricesWithTax>));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The reader must sit on the object's opening brace; any other token, including null,
            // throws.
            if (reader.TokenType != JsonToken.StartObject)
                throw new JsonSerializationException();
            var dict = new Dictionary<long, ClientOpenApi.DocumentPredictedPricesWithTax>();
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                    break;
                if (reader.TokenType != JsonToken.PropertyName)
                    throw new JsonSerializationException();
                var key = ParseStringKey((string)reader.Value);
                // Moves from the property name onto its value, so the serializer starts at the
                // right token.
                reader.Read();
                var value = serializer.Deserialize<ClientOpenApi.DocumentPredictedPricesWithTax>(reader);
                // Add throws on a repeated key; for example, "7" and "07" both parse to 7.
                dict.Add(key, value);
            }
            return dict;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var dict = (Dictionary<long, ClientOpenApi.DocumentPredictedPricesWithTax>)value;
            writer.WriteStartObject();
            foreach (var kv in dict)
            {
                writer.WritePropertyName(FormatStringKey(kv.Key));
                serializer.Serialize(writer, kv.Value);
            }
            writer.WriteEndObject();
        }

        private static long ParseStringKey(string key)
        {
            // Throws FormatException for a non-numeric name and OverflowException for a number
            // outside the long range.
            return long.Parse(key);
        }

        private static string FormatStringKey(long key)
        {
            return $"{key}";
        }
    }

    public class TupleKeyDictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Dictionary<Tuple<bool, bool>, ClientOpenApi.DocumentPrices>));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.StartObject)
                throw new JsonSerializationException();
            var dict = new Dictionary<Tuple<bool, bool>, ClientOpenApi.DocumentPrices>();
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndObject)
                    break;
                if (reader.TokenType != JsonToken.PropertyName)
                    throw new JsonSerializationException();
                var key = ParseTupleKey((string)reader.Value);
                reader.Read();
                var value = serializer.Deserialize<ClientOpenApi.DocumentPrices>(reader);
                // Tuple keys compare by value, so "true" and "True_False" collide and Add throws.
                dict.Add(new Tuple<bool, bool>(key.Item1, key.Item2), value);
            }
            return dict;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var dict = (Dictionary<Tuple <bool, bool>, ClientOpenApi.DocumentPrices>)value;
            writer.WriteStartObject();
            foreach (var kv in dict)
            {
                writer.WritePropertyName(FormatTupleKey(kv.Key));
                serializer.Serialize(writer, kv.Value);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Splits on the underscore, so "True_False" gives (true, false). A name with no
        /// underscore, such as "true", gives (true, false) as well, because the second value
        /// defaults to false. Parts after the second are ignored, and a part that is not a bool
        /// throws FormatException.
        /// </summary>
        private static Tuple<bool, bool> ParseTupleKey(string key)
        {
            var split = key.Split('_');
            var v1 = bool.Parse(split[0]);
            bool v2 = false;
            if (split.Length > 1)
            {
                v2 = bool.Parse(split[1]);
            }
            return new Tuple<bool, bool>(v1, v2);
        }

        private static string FormatTupleKey(Tuple<bool, bool> tuple)
        {
            // A bool formats as "True" or "False", which bool.Parse reads back case-insensitively,
            // so (true, true) round-trips as "True_True".
            return $"{tuple.Item1}_{tuple.Item2}";
        }
    }

}
