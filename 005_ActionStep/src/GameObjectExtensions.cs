using System.Linq;
using UnityEngine;

public static class GameObjectExtensions
{
    public static T GetInterface<T>(this GameObject inObj) where T : class
    {
        // Returns the first component implementing T, or null when none does.
        return inObj.GetComponents<Component>().OfType<T>().FirstOrDefault();
    }

    /// <summary>
    /// Puts the object under the parent. With resetLocalTransform it then sits at the parent's
    /// origin, unrotated and at scale one.
    /// </summary>
    public static void AddChildToParent(this GameObject child, Transform parent, bool resetLocalTransform)
    {
        child.transform.SetParent(parent, false);
        if (resetLocalTransform)
        {
            child.transform.localPosition = Vector3.zero;
            child.transform.localRotation = Quaternion.identity;
            child.transform.localScale = Vector3.one;
        }
    }
}
