/*
 * Video task that adds a source string, which falls back to empty, and a URL read from the task
 * data.
 */
using System.Collections.Generic;

namespace Privaren.Models
{
    public class VideoTask : BaseTask
    {
        public VideoTask(
            MissionObject parentMission,
            string type,
            Dictionary<string, object> data)
            : base(parentMission, type, data)
        {
            Source = DataAccess.Get<string>(data, "source", true, string.Empty);
            Url = DataAccess.Get<string>(data, "url");
        }

        public string Source { get; private set; }

        public string Url { get; private set; }
    }
}
