/*
 * Action step that reads a mission id from its step data and, when run, looks that mission up in
 * the current syllabus and shows its menu page. A missing syllabus or an unknown id only logs a
 * warning. Either way the coroutine ends at once, without waiting on the page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RSG;

namespace ActionStep.Mission
{
    public class StartMissionCommandHandler : ActionStep
    {
        private string missionId;

        public StartMissionCommandHandler(Dictionary<string, object> data) : base(data)
        {
            missionId = ConversionHelper.Get<string>(data, "missionId", false, null);
        }

        public override IEnumerator Run(object context)
        {
            Debug.Log("Starting mission " + missionId);
            var syllabus = Syllabi.CurrentSyllabus;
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
