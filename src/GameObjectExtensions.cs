/*
 * Returns the first component on a GameObject that implements T, or null.
 */
using System.Linq;
using UnityEngine;

public static class GameObjectExtensions
{
    public static T GetInterface<T>(this GameObject inObj) where T : class
    {
        return inObj.GetComponents<Component>().OfType<T>().FirstOrDefault();
    }
}
