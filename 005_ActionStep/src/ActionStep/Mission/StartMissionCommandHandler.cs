using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RSG;
using P31.ActionForge.ActionCore;

namespace ActionStep.Mission
{
    public class StartMissionCommandHandler : CommandHandler
    {
        private string missionId;

        public StartMissionCommandHandler(Dictionary<string, object> data) : base(data)
        {
            // The mission id is read once, when the command is built from its data.
            missionId = DictionaryReader.Get<string>(data, "missionId", false, null);
        }

        public override IEnumerator Run(CommandContext context = null)
        {
            Debug.Log("Starting mission " + missionId);
            // A missing syllabus or unknown mission only logs a warning. The command still ends
            // normally, without opening any menu.
            var syllabus = LessonContext.CurrentSyllabus;
            if (syllabus == null)
            {
                Debug.LogWarning("There is no syllabus!");
            }
            else
            {
                var mission = syllabus.GetMission(missionId);
                if (mission == null)
                {
                    Debug.LogWarning("Couldn't find mission " + missionId + " in the current syllabus.");
                }
                else
                {
                    MissionMenuPage.Show(mission);
                }
            }
            yield break;
        }
    }
}
