using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep.Mission
{
    /// <summary>
    /// The script's "mission_start" step: opens the page of the mission "missionId" of the current
    /// syllabus. With no syllabus or an unknown mission it only logs a warning and ends.
    /// Obfuscated name with no plain declaration of this step generation, written from ActionSequence's
    /// step table and StartMissionCommandHandler (the same command in another action framework).
    /// </summary>
    public class acBBQTA : ActionStep
    {
        readonly string missionId;

        public acBBQTA(Dictionary<string, object> data) : base(data)
        {
            missionId = Get<string>(data, "missionId");
        }

        public override IEnumerator Run(object context)
        {
            Debug.Log("Starting mission " + missionId);
            var syllabus = Syllabi.CurrentSyllabus;
            if (syllabus == null)
            {
                Debug.LogWarning("There is no syllabus!");
                yield break;
            }
            var mission = syllabus.GetMission(missionId);
            if (mission == null)
            {
                Debug.LogWarning("Couldn't find mission " + missionId + " in the current syllabus.");
                yield break;
            }
            MissionMenuPage.Show(mission);
        }
    }
}
