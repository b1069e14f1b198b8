/*
 * Sets a public property on a component of a named scene object from text parameters using
 * reflection. The constructor reads the object, component, property and value names and refuses
 * any component name that does not begin with "UI". Run finds the object, gets the component by
 * type name, converts the string value to the property's type and assigns it, logging warnings
 * instead of throwing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ActionStep;

namespace ActionStep
{
    /// <summary>
    /// SetcomponentParameter action step.
    /// </summary>
    public class SetComponentProperty : ActionStep
    {
        string objectName;
        string componentName;
        string propertyName;
        string propertyValue;

        public SetComponentProperty(Dictionary<string, object> parameters) : base(parameters)
        {
            objectName = ConversionHelper.Get<string>(parameters, "object");
            componentName = ConversionHelper.Get<string>(parameters, "component");
            propertyName = ConversionHelper.Get<string>(parameters, "param");
            propertyValue = ConversionHelper.Get<string>(parameters, "value");

            if (!componentName.StartsWith("UI"))
            {
                throw new System.Exception("Modifying property of component " + componentName + " is not allowed!");
            }
        }

        /// <summary>
        /// Run action step.
        /// </summary>
        public override IEnumerator Run(object context)
        {
            Debug.Log("SetcomponentParameter");
            GameObject targetObject = GameObject.Find(objectName);
            if (targetObject == null)
            {
                Debug.LogWarning("Couldn't find object " + objectName);
            }
            else
            {
                // GetComponent(string) looks the component up by its type name, so componentName
                // must be the exact class name, such as "UILabel".
                Component component = targetObject.GetComponent(componentName);
                if (component == null)
                {
                    Debug.LogWarning("Couldn't get component " + componentName);
                }
                else
                {
                    try
                    {
                        System.Type type = component.GetType();
                        PropertyInfo property = type.GetProperty(propertyName);
                        // The property needs a public setter. An unknown property name makes
                        // GetProperty return null, and the resulting exception is caught below.
                        if (property.CanWrite && property.GetSetMethod(true).IsPublic)
                        {
                            // Convert.ChangeType parses the text for the target type, turning "12"
                            // into int 12. A value that cannot be converted throws and is logged
                            // by the catch.
                            object value = System.Convert.ChangeType(propertyValue, property.PropertyType);
                            property.SetValue(component, value, null);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogWarning("Exception in SetComponentProperty action step: " + e.ToString());
                    }
                }
            }

            yield break;
        }
    }
}
