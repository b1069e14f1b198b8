/*
 * Grows a named scene object's local scale by the definition's x, y and z values; an object that
 * isn't found is skipped without a warning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    public class ScaleObjectAction : ActionStep
    {
	    string objectName;
	    float x;
		float y;
		float z;
	    
	    public ScaleObjectAction (Dictionary<string, object> actionStepDefinition) : base(actionStepDefinition)
	    {
			objectName = ConversionHelper.Get<string>(actionStepDefinition, "name", false, null);
			x = ConversionHelper.Get<float>(actionStepDefinition, "x", false, 0f);
			y = ConversionHelper.Get<float>(actionStepDefinition, "y", false, 0f);
			z = ConversionHelper.Get<float>(actionStepDefinition, "z", false, 0f);
	    }

		public override IEnumerator Run (object context)
		{

			Debug.Log( "Scaling object: " + objectName + " of " + x + "/" + y + "/" + z);
			GameObject foundObject = GameObject.Find(objectName);

			if (foundObject != null)
			{
				// The values are offsets, not factors: scale (1,1,1) with x=0.5, y=0, z=0 becomes
				// (1.5,1,1), and negative values shrink it.
				foundObject.transform.localScale += new Vector3(x, y, z);
			}

			yield break;
		}

	}

}
