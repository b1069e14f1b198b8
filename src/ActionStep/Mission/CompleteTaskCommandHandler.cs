/*
 * Action step that, when run, marks the mission manager's current task as fully complete and ends
 * after one coroutine step; with no current task it only logs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RSG;

namespace ActionStep.Mission
{
    public class CompleteTaskCommandHandler : ActionStep
    {
        public CompleteTaskCommandHandler(Dictionary<string, object> data) : base(data) { }

        public override IEnumerator Run(object context)
        {
            Debug.Log("Completing task.");
            if (MissionManager.CurrentTask != null)
            {
                MissionManager.CurrentTask.SetCompletion(1f, true, true);
            }
            yield break;
        }
    }
}
