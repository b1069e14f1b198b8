/*
 * Adds one of four UI component types to a scene object found by name. The constructor reads the
 * object and component names from the definition and rejects any component name not starting with
 * "UI". Run maps the name to a concrete type through a switch. A missing object, an unknown type
 * or a failed add only logs a warning, and Run finishes without waiting a frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    public class AddNewComponentAction : ActionStep
    {
	    string objectName;
	    string componentName;
	    
	    public AddNewComponentAction (Dictionary<string, object> actionStepDefinition) : base(actionStepDefinition)
	    {
			objectName = ConversionHelper.Get<string>(actionStepDefinition, "object", false, null);
			componentName = ConversionHelper.Get<string>(actionStepDefinition, "component", false, null);

			// The prefix check runs at construction, so a name like "UIButton" passes here but
			// only reaches the default case in Run.
			if (!componentName.StartsWith("UI"))
			{
				throw new Exception("Adding new component " + componentName +" is not allowed!");
			}
	    }

	    public override IEnumerator Run (object context)
	    {
			Debug.Log("AddNewComponent " + componentName);
			GameObject foundObject = GameObject.Find(objectName);
			if (foundObject == null)
			{
				Debug.LogWarning("Couldn't find object " + objectName);
			}
			else
			{
				Component newComponent = null;

				switch (componentName)
				{
				case "UILabel":
					newComponent = foundObject.AddComponent<UILabel>();
					break;
				case "UISprite":
					newComponent = foundObject.AddComponent<UISprite>();
					break;
				case "UI2DSprite":
					newComponent = foundObject.AddComponent<UI2DSprite>();
					break;
				case "UITexture":
					newComponent = foundObject.AddComponent<UITexture>();
					break;
				default:
					Debug.LogWarning("Unknown component type " + componentName);
					break;
				}

				// This is also reached after the default case, so an unknown name logs two
				// warnings.
				if (newComponent == null)
				{
					Debug.LogWarning("Couldn't add component " + componentName);
				}
			}

			yield break;
	    }
	}

}
