/*
 * Holds the name of a track and the first and last measure indexes of the range given to a game,
 * read from and written to JSON under the keys track, start and end.
 */
using Newtonsoft.Json;

namespace GameLogic.Task {
    /// <summary>
    /// A range of measures of a track assigned to a game.
    /// </summary>
    public class AssignedTrack {
        /// <summary>
        /// The parameterless constructor lets the JSON deserializer create the object before it
        /// sets the properties.
        /// </summary>
        public AssignedTrack() {
        }

        public AssignedTrack(string trackName, int firstMeasureIndex, int lastMeasureIndex) {
            this.TrackName = trackName;
            this.FirstMeasureIndex = firstMeasureIndex;
            this.LastMeasureIndex = lastMeasureIndex;
        }

        [JsonProperty("track")]
        public string TrackName { get; set; }

        [JsonProperty("start")]
        public int FirstMeasureIndex { get; set; }

        [JsonProperty("end")]
        public int LastMeasureIndex { get; set; }
    }
}
