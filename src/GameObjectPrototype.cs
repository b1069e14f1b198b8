using UnityEngine;

/// <summary>
/// A prefab known by its resource name, loaded the first time it is needed; views are cloned from
/// its Reference.
/// </summary>
public class GameObjectPrototype<T> where T : Component
{
    private readonly string resourceName;
    private T reference;

    public GameObjectPrototype(string resourceName)
    {
        this.resourceName = resourceName;
    }

    /// <summary>The prefab's component of type T.</summary>
    public T Reference
    {
        get
        {
            if (reference == null)
            {
                reference = Resources.Load<T>(resourceName);
            }
            return reference;
        }
    }
}
