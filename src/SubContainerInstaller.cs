/*
 * Base for the installers: fields marked with the attribute are filled by injection when the
 * installer is resolved, and BindInstancesTo re-binds each of those values, by field type, into
 * another container.
 */
using System.Reflection;
using System.Linq;
using System;
using UnityEngine;
using Zenject;
using ModestTree;

public abstract class SubContainerInstaller
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    protected class BindBySelfAttribute : InjectAttributeBase
    {
    }

    private static bool HasBindBySelfAttribute(FieldInfo field)
    {
        return field.HasAttribute(typeof(BindBySelfAttribute));
    }

    public void BindInstancesTo(DiContainer container)
    {
        Type type = GetType();
        System.Collections.Generic.IEnumerable<FieldInfo> fields = from field in type.DeclaredInstanceFields() where HasBindBySelfAttribute(field) select field;
        foreach (FieldInfo fieldInfo in fields)
        {
            // Binds by the field's declared type, so an interface field exposes its value under
            // that interface.
            container.Bind(fieldInfo.FieldType).FromInstance(fieldInfo.GetValue(this)).AsSingle();
        }
    }

    protected abstract void InstallSubContainer(DiContainer outerContainer, DiContainer subContainer, GameObject subContainerObject);
}
