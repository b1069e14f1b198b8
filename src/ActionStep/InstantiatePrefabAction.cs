/*
 * Loads a prefab from a Resources path and creates an instance of it under a named parent object.
 * Run logs a warning and stops when the parent is not found, or when the load or the cast to
 * GameObject yields null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ActionStep;

namespace ActionStep
{
	/// <summary>
	/// InstantiatePrefab action step.
	/// </summary>
	public class InstantiatePrefabAction: ActionStep
	{
		string parentName;
		string prefabPath;
		
		public InstantiatePrefabAction(Dictionary<string, object> parameters): base(parameters)
		{
			parentName = ConversionHelper.Get<string>(parameters, "parent");
			prefabPath = ConversionHelper.Get<string>(parameters, "path");
		}
		
		/// <summary>
		/// Run action step.
		/// </summary>
		public override IEnumerator Run(object context)
		{
			Debug.Log("Instantiating: " + prefabPath);
			GameObject parent = GameObject.Find(parentName);
			if (parent == null)
			{
				Debug.LogWarning("Couldn't find parent " + parentName);
			}
			else
			{
				Object prefab = Resources.Load(prefabPath);
				GameObject instance = prefab == null ? null : Object.Instantiate(prefab) as GameObject;
				if (instance == null)
				{
					Debug.LogWarning("Couldn't instantiate " + prefabPath);
				}
				else
				{
					// Assigning parent keeps the world transform, so the scale is then reset to
					// one to show the instance at its own size in the parent's space.
					instance.transform.parent = parent.transform;
					instance.transform.localScale = new Vector3(1, 1, 1);
				}
			}
			yield break;
		}
	}
}
