/*
 * A mission action step whose Run coroutine only logs a completion message and then ends at once,
 * yielding no frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep.Mission
{
    public class CompleteTaskStep : ActionStep
    {
        public CompleteTaskStep(Dictionary<string, object> args) : base(args)
        {
        }

        public override IEnumerator Run(object mission = null)
        {
            Debug.Log("Completing task.");

            yield break;
        }
    }
}
