/*
 * Builds an action step that adds one of a fixed set of UI components to a scene object found by
 * name. The constructor reads the object and component names from the parameter dictionary and
 * rejects any component name that does not begin with "UI". Run then finds the object and adds the
 * matching component type, logging warnings rather than failing when the object or the type is
 * missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ActionStep;

namespace ActionStep
{
	/// <summary>
	/// AddNewComponent action step.
	/// </summary>
	public class AddComponentAction: ActionStep
	{
		string objectName;
		string componentName;
		
		public AddComponentAction(Dictionary<string, object> parameters): base(parameters)
		{
			objectName = ConversionHelper.Get<string>(parameters, "object");
			componentName = ConversionHelper.Get<string>(parameters, "component");
			
			// The prefix check runs at construction, so a step naming "Rigidbody" throws before it
			// can run.
			if (!componentName.StartsWith("UI"))
			{
				throw new System.Exception("Adding new component " + componentName + " is not allowed!");
			}
		}

		/// <summary>
		/// Run action step.
		/// </summary>
		public override IEnumerator Run(object context)
		{
			Debug.Log("AddNewComponent " + componentName);
			GameObject targetObject = GameObject.Find(objectName);
			if (targetObject == null)
			{
				Debug.LogWarning("Couldn't find object " + objectName);
			}
			else
			{
				Component component = null;

				switch (componentName)
				{
				case "UILabel":
					component = targetObject.AddComponent<UILabel>();
					break;
				case "UISprite":
					component = targetObject.AddComponent<UISprite>();
					break;
				case "UI2DSprite":
					component = targetObject.AddComponent<UI2DSprite>();
					break;
				case "UITexture":
					component = targetObject.AddComponent<UITexture>();
					break;
				// A name such as "UIButton" passes the constructor check but lands here, leaving
				// component null, so both warnings are logged.
				default:
					Debug.LogWarning("Unknown component type " + componentName);
					break;
				}

				if (component == null)
				{
					Debug.LogWarning("Couldn't add component " + componentName);
				}
			}
			yield break;
		}
	}
}
