/*
 * Loads a prefab from a Resources path and instantiates it as a child of a scene object found by
 * name. A missing parent, a missing resource or a loaded asset that isn't a GameObject each only
 * logs a warning, and Run finishes without waiting a frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    public class InstantiateAction : ActionStep
    {
	    string parentName;
	    string resourcesPath;

	    public InstantiateAction (Dictionary<string, object> actionStepDefinition) : base(actionStepDefinition)
	    {
	        parentName = ConversionHelper.Get<string>(actionStepDefinition, "parent", false, null);
	        resourcesPath = ConversionHelper.Get<string>(actionStepDefinition, "path", false, null);
	    }

		public override IEnumerator Run (object context)
		{
			Debug.Log( "Instantiating: " + resourcesPath);

			GameObject parent = GameObject.Find(parentName);
			if (parent == null)
			{
				Debug.LogWarning("Couldn't find parent " + parentName);
			}
			else
			{
				Object prefab = Resources.Load(resourcesPath);
				GameObject go = prefab == null ? null : GameObject.Instantiate(prefab) as GameObject;
				if (go == null)
				{
					Debug.LogWarning("Couldn't instantiate " + resourcesPath);
				}
				else
				{
					go.transform.parent = parent.transform;
					// Assigning transform.parent keeps world scale, so under a scaled parent the
					// local scale would change; it is reset to one here.
					go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				}
			}

			yield break;
		}
    }
}
