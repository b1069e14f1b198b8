/*
 * Builds a game chat message whose task data comes from the gameData entry.
 */
namespace Privaren.Models
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class AIMessageGame : ChatMessage
    {
        public AIMessageGame(ChatUser sender, string type, Dictionary<string, object> data)
            : base(sender, type, data)
        {
            // Serializing the entry and deserializing it again turns the loose dictionary value
            // into a typed GameTaskData.
            this.TaskData = JsonConvert.DeserializeObject<GameTaskData>(JsonConvert.SerializeObject(JsonUtils.Get<object>(data, "gameData", false, (object)null)));
        }

        public GameTaskData TaskData { get; private set; }
    }
}
