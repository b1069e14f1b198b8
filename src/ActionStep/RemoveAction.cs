/*
 * Destroys a scene object found by name, or logs a warning when nothing matches. Run ends at once,
 * while Unity's Destroy removes the object only at the end of the current frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    public class RemoveAction : ActionStep
    {
	    string objectName;
	    
	    public RemoveAction (Dictionary<string, object> actionStepDefinition) : base(actionStepDefinition)
	    {
	        objectName = ConversionHelper.Get<string>(actionStepDefinition, "name", false, null);
	    }

	    public override IEnumerator Run (object context)
    	{
			Debug.Log( "removing game object: " + objectName);

			GameObject go = GameObject.Find(objectName);
			if (go == null)
			{
				Debug.LogWarning("Couldn't find object " + objectName);
			}
			else
			{
				GameObject.Destroy(go);
			}

			yield break;
	    }
	}

}
