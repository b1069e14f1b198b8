/*
 * Reads a JSON number into an int property, rounding floating tokens to the nearest integer, and
 * writes ints back out as doubles.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public class FloatToRoundedIntJsonConverter : JsonConverter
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
         // Math.Round rounds halves to even by default, so 2.5 reads as 2, 3.5 as 4 and 2.6 as 3.
         return ( int )Math.Round( value.Value<double>() );
         }
      else if ( value.Type == JTokenType.Integer )
         {
         return value.Value<int>();
         }
      throw new FormatException( "Invalid type: " + value.Type );
      }

   public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
      {
      // The int is converted to double before writing, so 5 is emitted as the floating value 5.0.
      writer.WriteValue( Convert.ChangeType( value, typeof( double ) ) );
      }
   }
