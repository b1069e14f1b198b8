/*
 * Switches a scene object on or off by a slash-separated path under "/Root". The constructor sets
 * state to true only for the exact string "true". Run scans every transform under the root,
 * including inactive ones, and matches the path from its last part upward through the parents.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ActionStep;

namespace ActionStep
{
	/// <summary>
	/// SetObjectState action step.
	/// </summary>
	public class EnableGameObject: ActionStep
	{
		string objectName;
		bool state;

		public EnableGameObject(Dictionary<string, object> parameters): base(parameters)
		{
			objectName = ConversionHelper.Get<string>(parameters, "name");
			state = (ConversionHelper.Get<string>(parameters, "state") == "true");
		}
		
		/// <summary>
		/// Run action step.
		/// </summary>
		public override IEnumerator Run(object context)
		{
			if (state)
			{
				Debug.Log("Enabling object: " + objectName);
			}
			else
			{
				Debug.Log("Disabling object: " + objectName);
			}
			
			GameObject root = GameObject.Find("/Root");
			// Passing true includes inactive children, which GameObject.Find cannot see, so
			// disabled objects can be re-enabled.
			Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
			string[] pathParts = objectName.Split('/');
			GameObject target = null;
			Transform parent = null;
			foreach (Transform child in transforms)
			{
				// For example, with "Menu/Panel", a child named "Panel" whose parent is "Menu"
				// takes index from 1 down to -1 and is chosen.
				int index = pathParts.Length - 1;
				if (pathParts[index] == child.gameObject.name)
				{
					target = child.gameObject;
					parent = child.parent;
					index--;
					while (index >= 0 && parent != null)
					{
						if (pathParts[index] == parent.gameObject.name)
						{
							index--;
							parent = parent.parent;
						}
						else
						{
							parent = null;
							target = null;
						}
					}
					
					// Parts are left over when the parent chain ended first, so a deeper path than
					// the hierarchy does not match.
					if (index >= 0)
					{
						target = null;
					}
					else
					{
						break;
					}
				}
			}
			
			if (target != null)
			{
				target.SetActive(state);
			}
			
			yield break;
		}
	}
}
