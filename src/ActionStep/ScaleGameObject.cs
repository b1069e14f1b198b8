/*
 * Grows or shrinks a named scene object by adding the "x", "y" and "z" parameters to its
 * localScale. The values are added, not multiplied, so 0/0/0 changes nothing, and -1 on an axis at
 * scale 1 gives 0. A missing object is skipped silently.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ActionStep;

namespace ActionStep
{
	/// <summary>
	/// ScaleObject action step.
	/// </summary>
	public class ScaleGameObject: ActionStep
	{
		string objectName;
		float x;
		float y;
		float z;

		public ScaleGameObject(Dictionary<string, object> parameters): base(parameters)
		{
			objectName = ConversionHelper.Get<string>(parameters, "name");
			x = ConversionHelper.Get<float>(parameters, "x");
			y = ConversionHelper.Get<float>(parameters, "y");
			z = ConversionHelper.Get<float>(parameters, "z");
		}
		
		/// <summary>
		/// Run action step.
		/// </summary>
		public override IEnumerator Run(object context)
		{
			Debug.Log("Scaling object: " + objectName + " of " + x + "/" + y + "/" + z);
			GameObject targetObject = GameObject.Find(objectName);
				if (targetObject != null)
				{
					targetObject.transform.localScale += new Vector3(x, y, z);
				}

			yield break;
		}
	}
}
