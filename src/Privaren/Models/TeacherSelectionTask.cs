/*
 * Task whose "gameData" object is converted into a TaskDataModel through a JSON round-trip after
 * the shared task fields are read.
 */
using System.Collections.Generic;

namespace Privaren.Models
{
    public class TeacherSelectionTask : BaseTask
    {
        public TeacherSelectionTask(
            MissionObject parentMission,
            string type,
            Dictionary<string, object> data)
            : base(parentMission, type, data)
        {
            TaskData = Newtonsoft.Json.JsonConvert.DeserializeObject<TaskDataModel>(
                Newtonsoft.Json.JsonConvert.SerializeObject(DataAccess.Get<object>(data, "gameData")));
        }

        public TaskDataModel TaskData { get; private set; }
    }
}
