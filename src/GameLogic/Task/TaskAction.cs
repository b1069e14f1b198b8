using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace GameLogic.Task {
    /// <summary>
    /// A task that is executed by running a script
    /// </summary>
    public class TaskAction : BaseTask {
        /// <summary>
        /// The script
        /// </summary>
        public ActionScript Script { get; private set; }

        /// <summary>
        /// ID of the action's target song
        /// </summary>
        public string SongId { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TaskAction(Mission ParentMission, string type, System.Collections.Generic.Dictionary<string, object> dict) : base(ParentMission, type, dict) {
            // "song" is optional; without it SongId stays null.
            if (dict.ContainsKey("song")) {
                SongId = ConversionHelper.Get<string>(dict, "song");
            }
            // The nested "script" dictionary is handed to ActionScript as it is.
            Script = new ActionScript(ConversionHelper.Get<System.Collections.Generic.Dictionary<string, object>>(dict, "script"));
        }
    }
}
