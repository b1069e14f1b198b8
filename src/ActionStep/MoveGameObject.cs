/*
 * Shifts a named scene object by an offset read from the "x", "y" and "z" parameters. Run adds the
 * offset to localPosition, so the move is relative to the parent and repeated runs add up. A
 * missing object is skipped without a warning.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ActionStep;

namespace ActionStep
{
	/// <summary>
	/// MoveObject action step.
	/// </summary>
	public class MoveGameObject: ActionStep
	{
		string objectName;
		float x;
		float y;
		float z;

		public MoveGameObject(Dictionary<string, object> parameters): base(parameters)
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
			Debug.Log("Moving object: " + objectName + " of " + x + "/" + y + "/" + z);
			GameObject targetObject = GameObject.Find(objectName);
				if (targetObject != null)
				{
					targetObject.transform.localPosition += new Vector3(x, y, z);
				}

			yield break;
		}
	}
}
