/*
 * Shifts a named scene object's local position by the definition's x, y and z values; an object
 * that isn't found is skipped without a warning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    public class MoveObjectAction : ActionStep
    {
	    string objectName;
	    float x;
		float y;
		float z;
	    
	    public MoveObjectAction (Dictionary<string, object> actionStepDefinition) : base(actionStepDefinition)
	    {
			objectName = ConversionHelper.Get<string>(actionStepDefinition, "name", false, null);
			x = ConversionHelper.Get<float>(actionStepDefinition, "x", false, 0f);
			y = ConversionHelper.Get<float>(actionStepDefinition, "y", false, 0f);
			z = ConversionHelper.Get<float>(actionStepDefinition, "z", false, 0f);
	    }

		public override IEnumerator Run (object context)
		{

			Debug.Log( "Moving object: " + objectName + " of " + x + "/" + y + "/" + z);
			GameObject foundObject = GameObject.Find(objectName);

			if (foundObject != null)
			{
				// The offset is added, not assigned: an object at local (1,1,0) with x=2, y=0, z=0
				// ends at (3,1,0), and running the step twice moves it twice.
				foundObject.transform.localPosition += new Vector3(x, y, z);
			}

			yield break;
		}

	}

}
