/*
 * Sets a public, writable property on a component of a named scene object. The component, property
 * and value all come as strings from the definition. The constructor rejects component names not
 * starting with "UI". Run finds the object, looks up the component by its type name, finds the
 * property by reflection and converts the string to the property's type. Every failure along this
 * path is logged as a warning and does not stop the step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ActionStep
{
    public class SetComponentParameterAction : ActionStep
    {
	    string objectName;
	    string componentName;
	    string paramName;
	    string paramValue;
	    
	    public SetComponentParameterAction (Dictionary<string, object> actionStepDefinition) : base(actionStepDefinition)
	    {
			objectName = ConversionHelper.Get<string>(actionStepDefinition, "object", false, null);
			componentName = ConversionHelper.Get<string>(actionStepDefinition, "component", false, null);
	        paramName = ConversionHelper.Get<string>(actionStepDefinition, "param", false, null);
	        paramValue = ConversionHelper.Get<string>(actionStepDefinition, "value", false, null);

			if (!componentName.StartsWith("UI"))
			{
				throw new Exception("Modifying property of component " + componentName +" is not allowed!");
			}
	    }

	    public override IEnumerator Run (object context)
    	{
			Debug.Log( "SetcomponentParameter" );
			GameObject foundObject = GameObject.Find(objectName);
			if (foundObject == null)
			{
				Debug.LogWarning("Couldn't find object " + objectName);
			}
			else
			{
				// The string overload of GetComponent matches by type name on this object only.
				Component foundComponent = foundObject.GetComponent(componentName);
				if (foundComponent == null)
				{
					Debug.LogWarning("Couldn't get component " + componentName);
				}
				else
				{
					// An unknown property name leaves propInfo null and a value that can't be
					// converted makes ChangeType throw; both end in the catch below.
					try
					{
						Type componentType = foundComponent.GetType();
						var propInfo = componentType.GetProperty(paramName);

						// only if this got a visible setter and is not readonly continue
						if (propInfo.CanWrite && propInfo.GetSetMethod(true).IsPublic)
						{
							// "12" becomes 12 for an int property and "true" becomes true for a
							// bool, but target types that aren't IConvertible, such as enums or
							// Color, throw here.
							object convertedValue = Convert.ChangeType(paramValue, propInfo.PropertyType);
							propInfo.SetValue(foundComponent, convertedValue, null);
						}
					}
					catch (Exception e)
					{
						Debug.LogWarning("Exception in SetComponentProperty action step: " + e);
					}
				}
			}

			yield break;
	    }
	}

}
