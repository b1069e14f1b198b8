/*
 * Two coroutine steps for the action-step system, each finishing in a single pass. The first marks
 * the mission manager's current task as fully complete, if there is one. The second reads a
 * mission id from its construction data, finds that mission in the current syllabus and opens the
 * mission menu page for it. A null syllabus or an unknown mission is only logged, and the step
 * stops without showing anything.
 */
using System.Collections;
using UnityEngine;

namespace ActionStep.Mission
{
    public class ToggleLoadingCurtainAction : ActionStep
    {
        public ToggleLoadingCurtainAction(System.Collections.Generic.Dictionary<string, object> data) : base(data)
        {
        }

        public override IEnumerator Run(object caller)
        {
            UnityEngine.Debug.Log("Completing task.");
            // With no current task this step does nothing except log.
            if (MissionManager.CurrentTask != null)
            {
                MissionManager.CurrentTask.SetCompletion(1f, true, true);
            }
            yield break;
        }
    }

    public class ShowMissionAction : ActionStep
    {
        private string _missionId;

        public ShowMissionAction(System.Collections.Generic.Dictionary<string, object> data) : base(data)
        {
            // The id is read once at construction; a missing key is handled by ConversionHelper.Get.
            _missionId = ConversionHelper.Get<string>(data, "missionId");
        }

        public override IEnumerator Run(object caller)
        {
            UnityEngine.Debug.Log("Starting mission " + _missionId);
            
            var syllabus = Syllabi.CurrentSyllabus;
            if (syllabus == null)
            {
                UnityEngine.Debug.LogWarning("There is no sillabus!");
                yield break;
            }
            
            // The lookup goes through the current syllabus only, so an id from another syllabus is
            // treated as missing and the menu stays unchanged.
            var mission = syllabus.GetMission(_missionId);
            if (mission == null)
            {
                UnityEngine.Debug.LogWarning("Couldn't find mission " + _missionId + " in the current sillabus.");
                yield break;
            }
            MissionMenuPage.Show(mission);
        }
    }
}
