/*
 * Flattens one ExerciseEvent into public fields that Newtonsoft.Json can write: the event type,
 * onset and duration (written through TimeSpanJsonConverter), the per-string frets and actions,
 * optional expression data split into two parallel arrays, and an optional score region as a small
 * string-keyed dictionary. All values are taken in the constructor, and the class holds no other
 * logic.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Newtonsoft.Json;
using Drasaren.WelEvaluator;

namespace Drasaren.WelEvaluator
{
    class SerializedExerciseEvent
    {
        [Obfuscation(Exclude = true)]
        public ExerciseEventType type;
        
        [Obfuscation(Exclude = true)]
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan onsetTime;
        
        [Obfuscation(Exclude = true)]
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan duration;

        [Obfuscation(Exclude = true)]
        public sbyte[] frets;

        [Obfuscation(Exclude = true)]
        public ActionType[] actions;

        [Obfuscation(Exclude = true)]
        public sbyte[] expressionTypes;

        [Obfuscation(Exclude = true)]
        public float[] expressionExtentMIDIs;

        [Obfuscation(Exclude = true)]
        public Dictionary<string, object> parentScoreRegion;

        [Obfuscation(Exclude = true)]
        public sbyte version;

        public SerializedExerciseEvent(ExerciseEvent jsonObject)
        {
			// Fixed at 2 for every instance built by this constructor.
			version = 2;
            type      = jsonObject.Type;
            onsetTime = jsonObject.Time.Start;
            duration  = jsonObject.Time.Duration;
            frets     = jsonObject.Frets.ToArray();
            actions   = jsonObject.Actions.ToArray();

            if (jsonObject.Expressions != null)
            {
                // Each expression type is stored shifted down by one, so an ExpressionType whose
                // numeric value is 1 is written as 0. Index i of both arrays describes the same
                // expression. When Expressions is null, both arrays stay null.
                expressionTypes      = jsonObject.Expressions.Value.Select(e => (sbyte)(e.Type - 1)).ToArray();
                expressionExtentMIDIs = jsonObject.Expressions.Value.Select(e => e.MidiExtent).ToArray();
            }

            if (jsonObject.ScoreRegion != null)
            {
                // The region is written under three keys: "type" holds the name of the region type
                // as a string, and "start" and "end" hold the region's time bounds.
                parentScoreRegion = new Dictionary<string, object>();

                var regionType = jsonObject.ScoreRegion.RegionType.ToString();
                parentScoreRegion["type"] = regionType;
                
                parentScoreRegion["start"] = jsonObject.ScoreRegion.Time.Start;
                parentScoreRegion["end"] = jsonObject.ScoreRegion.Time.End;
            }
            else
            {
                parentScoreRegion = null;
            }
        }
    }
}
