/*
 * Removes the active scene object named by the "name" parameter, or logs a warning when
 * GameObject.Find returns nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ActionStep;

namespace ActionStep
{
	/// <summary>
	/// RemoveGameObject action step.
	/// </summary>
	public class DestroyAction: ActionStep
	{
		string objectName;
		public DestroyAction(Dictionary<string, object> parameters): base(parameters)
		{
			objectName = ConversionHelper.Get<string>(parameters, "name");
		}

		/// <summary>
		/// Run action step.
		/// </summary>
		public override IEnumerator Run(object context)
		{
			Debug.Log("removing game object: " + objectName);
			GameObject targetObject = GameObject.Find(objectName);
			if (targetObject == null)
			{
				Debug.LogWarning("Couldn't find object " + objectName);
			}
			else
			{
				// Object.Destroy defers the removal to the end of the current frame, so the object
				// still exists for the rest of this frame.
				Object.Destroy(targetObject);
			}

			yield break;
		}
	}
}
