using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using MiniJSON;

namespace ActionStep
{
    /// <summary>
    /// ActionStep that makes a scene object jump to another block when it is clicked.
    /// </summary>
    public class JumpOnClick : ActionStep
    {

        /// <summary>
        /// ObjectName and _to_block are both required fields, so construction fails through Get
        /// when either is absent.
        /// </summary>
        private string ObjectName;
        private string _to_block;

        /// Constructs the JumpOnClick ActionStep based upon a raw JSON representation
        /// 
        /// @param fields JSON representation of the JumpOnClick object
        public JumpOnClick(Dictionary<string, object> fields) : base(fields)
        {
            ObjectName = Get<string>(fields, "object", optional: false);
            _to_block = Get<string>(fields, "to", optional: false);
        }

        /// Runs the JumpOnClick ActionStep. Adds a click handler to the object specified in the constructor
        /// that jumps to the block specified in the constructor.
        [System.Diagnostics.DebuggerHidden]
        public override IEnumerator Run(System.Object environment)
        {
            Debug.Log("JumpOnClick to " + _to_block);

            // GameObject.Find returns only active objects. A missing or inactive object ends the
            // step with a warning and adds no handler.
            GameObject targetObject = GameObject.Find(ObjectName);
            if(targetObject == null)
            {
                Debug.LogWarning("Couldn't find object " + ObjectName);
                yield break;
            }

            // Each run adds another UIEventTrigger, so running this step twice on the same object
            // adds a second click handler.
            UIEventTrigger trigger = targetObject.AddComponent<UIEventTrigger>();
            if(trigger == null)
            {
                Debug.LogWarning("Couldn't find component UIEventTrigger");
                yield break;
            }

            // The target block's name travels as the name of a throwaway ScriptableObject, passed
            // as the first argument to the runner's JumpToActionObject.
            EventDelegate arg = new EventDelegate(ScriptRunner.Instance, "JumpToActionObject");
            EventDelegate.Parameter[] args = arg.parameters;
            args[0].obj = ScriptableObject.CreateInstance<ScriptableObject>();
            args[0].obj.name = _to_block;

            // The step ends here. The jump happens later, when the object is clicked.
            trigger.onClick.Add(arg);
        }
    }
}
