using System.Collections;
using System.Collections.Generic;
using P31.ActionForge;
using P31.ActionForge.ActionLibrary;
using P31.ActionForge.ActionCore;
using UnityEngine;
using RSG;

namespace ActionStep.Mission
{
    public class CompleteTaskCommandHandler : CommandHandler
    {
        public CompleteTaskCommandHandler(Dictionary<string, object> data) : base(data) { }

        public override IEnumerator Run(CommandContext context = null)
        {
            Debug.Log("Completing task.");
            // With no active task, the command does nothing and still finishes in a single step.
            if (LessonContext.CurrentTask != null)
            {
                LessonContext.CurrentTask.SetCompletion(1f, true, true);
            }
            yield break;
        }
    }
}
