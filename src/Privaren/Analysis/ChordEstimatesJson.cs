/*
 * Reads chord estimates from JSON. Each entry holds a root string, a chord kind and start and end
 * times, and each is read through a property converter. ToCmjChordEstimate then wraps an entry's
 * kind and root in a Harmony and returns it with the same time span as a
 * CMJChordEstimator.ChordEstimate.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Reflection;
using MusicXMLUtils.Structure;
using Newtonsoft.Json;
using UnityEngine;

namespace Privaren.Analysis
{
    /// <summary>
    /// Json structure for <see cref="CMJChordEstimator.ChordEstimate"/>.
    /// Excludes the bass/group children.
    /// Used for reading the debug json files with chord recognizer.
    /// </summary>
    [JsonObject]
    public class ChordEstimatesJson
    {
        [JsonObject]
        public class ChordEstimate
        {
            public ChordEstimate(Root root, KindValue type, TimeSpan start, TimeSpan end)
            {
                Root = root;
                Type = type;
                Start = start;
                End = end;
            }

            /// <example>"root":"E"</example>
            /// <example>"root":"B#"</example>
            [JsonProperty("root")]
            [JsonConverter(typeof(RootConverter))]
            public Root Root { get; set; }

            /// <example>"type":"major"</example>
            [JsonProperty("type")]
            [JsonConverter(typeof(XmlEnumAttributeConverter<KindValue>))]
            public KindValue Type { get; set; }

            /// <example>"start":"00:00:07.2010000"</example>
            [JsonProperty("start")]
            [JsonConverter(typeof(TimeSpanJsonConverter))]
            public TimeSpan Start { get; set; }

            /// <example>"end":"00:00:07.7440000"</example>
            [JsonProperty("end")]
            [JsonConverter(typeof(TimeSpanJsonConverter))]
            public TimeSpan End { get; set; }

            /// <summary>
            /// The Harmony gets a one-element Kind array built from Type and a root set from Root.
            /// Nothing else from the JSON entry reaches it.
            /// </summary>
            public CMJChordEstimator.ChordEstimate ToCmjChordEstimate()
            {
                Harmony harmony = new Harmony();
                Kind kind = new Kind(Type);
                harmony.Kind = new Kind[] { kind };
                harmony.SetSingleRoot(Root);
                return new CMJChordEstimator.ChordEstimate(Start, End, harmony);
            }
        }

        [Obfuscation(Exclude = true)]
        private class RootConverter : CustomCreationConverter<Root>
        {
            /// <summary>
            /// ReadJson builds the Root from the string itself, so this creation path is never
            /// needed and just throws.
            /// </summary>
            public override Root Create(Type objectType)
            {
                throw new NotSupportedException();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Only string tokens are accepted, so a JSON null or a number for root fails with
                // a serialization error instead of giving a default root.
                if (reader.TokenType != JsonToken.String)
                {
                    throw new JsonSerializationException($"Unexpected JsonToken type {reader.TokenType} for Root conversion.");
                }
                string text = reader.Value as string;
                if (string.IsNullOrEmpty(text))
                {
                    throw new JsonSerializationException("Null or empty string for deserializing root");
                }
                // The first character names the step, for example 'B' in "B#". Handling of case
                // and unknown letters is left to ParseEnum.
                Step step = text.Substring(0, 1).ParseEnum<Step>();
                int value = 0;
                // An optional second character gives the alteration: 'b' lowers by one and '#'
                // raises by one. So "B#" becomes step B with alter 1, and "Eb" becomes step E with
                // alter -1. Any other second character throws, and characters after the second are
                // not read.
                if (text.Length > 1)
                {
                    switch (text[1])
                    {
                        case 'b':
                            value = -1;
                            break;
                        case '#':
                            value = 1;
                            break;
                        default:
                            throw new JsonSerializationException("Failed to get alter for " + text);
                    }
                }
                return step.CreateRoot(value);
            }
        }
    }
}
