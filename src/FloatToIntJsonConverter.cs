/*
 * Reads a JSON number into an int property, accepting either integer or floating tokens, and
 * writes an int back out as a double.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public class FloatToIntJsonConverter : JsonConverter
   {
   public override bool CanConvert( Type objectType )
      {
      return objectType == typeof( int );
      }

   public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
      {
      var value = serializer.Deserialize<JValue>( reader );

      if ( value.Type == JTokenType.Float )
         {
         // The cast truncates toward zero, so 2.7 reads as 2 and -2.7 reads as -2.
         return ( int )value.Value<double>();
         }
      else if ( value.Type == JTokenType.Integer )
         {
         return value.Value<int>();
         }
      // Strings, booleans and other non-numeric tokens are rejected here.
      throw new FormatException( "Invalid type: " + value.Type );
      }

   public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
      {
      writer.WriteValue( Convert.ChangeType( value, typeof( double ) ) );
      }
   }
