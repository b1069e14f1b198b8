using UnityEngine;

/// <summary>
/// Base of the game's behaviours that exist once in a scene. An instance registers itself
/// (RegisterSingleton, from its own Awake or Start) and leaves with UnregisterSingleton; until one
/// registers, Instance is the live object of that type found in the scene, or null when none is.
/// </summary>
public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;

    public static T Instance
    {
        get
        {
            // A destroyed instance compares equal to null, so a new live one is looked up.
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }

    protected void RegisterSingleton()
    {
        instance = this as T;
    }

    protected void UnregisterSingleton()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
