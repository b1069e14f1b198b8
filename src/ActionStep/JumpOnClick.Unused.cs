/*
 * Script steps that move a running script between actions, each built from a parameter dictionary
 * and run as a coroutine. JumpOnClick arranges a later jump by wiring a click handler on a scene
 * object, while JumpToAction and GoBackToPreviousJump ask the shared ScriptRunner instance to jump
 * right away. Every Run finishes on its first step without waiting a frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ActionStep
{
    public class JumpOnClick : ActionStep
    {
        #region Variables

        private readonly string objectName;
        private readonly string toName;

        #endregion

        public JumpOnClick(Dictionary<string, object> parameters) : base(parameters)
        {
            // The scene object is looked up by the "object" value and the target action by the
            // "to" value.
            objectName = Get<string>(parameters, "object");
            toName = Get<string>(parameters, "to");
        }

        public override IEnumerator Run(System.Action onCompleted = null)
        {


            Debug.Log("JumpOnClick to " + toName);
            // GameObject.Find searches active objects by name, so an inactive or missing object
            // only logs a warning and the step still ends normally.
            var gameObject = GameObject.Find(objectName);
            if (gameObject == null)
            {
                Debug.LogWarning("Couldn't find object " + objectName);
            }
            else
            {
                // A new UIEventTrigger is added on every run, even if the object already has one.
                var c = gameObject.AddComponent<UIEventTrigger>();
                if (c == null)
                {
                    Debug.LogWarning("Couldn't find component UIEventTrigger");
                }
                else
                {
                    // The delegate names the runner method as a string, so the target action name
                    // is carried as the name of a ScriptableObject passed in the delegate's first
                    // parameter slot.
                    var eventDelegate = new EventDelegate(ScriptRunner.Instance, "JumpToActionObject");
                    var t = UnityEngine.ScriptableObject.CreateInstance<ScriptableObject>();
                    t.name = toName;
                    eventDelegate.parameters[0].obj = t;
                    c.onClick.Add(eventDelegate);
                }
            }
            yield break;
        }

    }

    public class JumpToAction : ActionStep
    {
        #region Variables

        private readonly string toName;

        #endregion

        public JumpToAction(Dictionary<string, object> parameters) : base(parameters)
        {
            toName = Get<string>(parameters, "to");
        }

        public override IEnumerator Run(System.Action onCompleted = null)
        {


            Debug.Log("Jump to " + toName);
            // The jump is handed straight to the shared runner, and this step does not wait for
            // it.
            ScriptRunner.Instance.JumpToAction(toName);
            yield break;
        }

    }


    public class GoBackToPreviousJump : ActionStep
    {
        #region Variables

        private readonly string from;

        #endregion

        public GoBackToPreviousJump(Dictionary<string, object> parameters) : base(parameters)
        {
            from = Get<string>(parameters, "from");
        }

        public override IEnumerator Run(System.Action onCompleted = null)
        {


            Debug.Log("GoBackToPreviousJump from " + from);
            // The "from" value is passed through unchanged, and the runner decides which earlier
            // jump to return to.
            ScriptRunner.Instance.GoBackToPreviousJump(from);
            yield break;
        }

    }


    public class JumpToActionWhen : ActionStep
    {
        public JumpToActionWhen(Dictionary<string, object> parameters) : base(parameters)
        {
        }

        /// <summary>
        /// It reads no parameters and ends at once, so it has no effect on the script.
        /// </summary>
        public override IEnumerator Run(System.Action onCompleted = null)
        {
            yield break;
        }

    }
}
