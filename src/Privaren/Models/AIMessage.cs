/*
 * Wraps a chat message around a script, built either from received data or from a ready script as
 * an action with no sender.
 */
namespace Privaren.Models
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class AIMessage : ChatMessage
    {
        public AIMessage(ChatUser sender, string type, Dictionary<string, object> data)
            : base(sender, type, data)
        {
            // Without a song entry, SongId stays null.
            if (data.ContainsKey("song"))
            {
                this.SongId = JsonUtils.Get(data, "song", false, (string)null);
            }

            this.Script = new ChatScript(JsonUtils.Get<Dictionary<string, object>>(data, "script", false, (Dictionary<string, object>)null));
        }

        /// <summary>
        /// This path never sets SongId.
        /// </summary>
        public AIMessage(ChatScript script)
            : base(null, "action")
        {
            this.Script = script;
        }

        public ChatScript Script { get; private set; }

        public string SongId { get; private set; }
    }
}
