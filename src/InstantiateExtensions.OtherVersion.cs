/*
 * Clones a prefab or component with Unity's Object.Instantiate, optionally runs Zenject injection
 * on the whole clone, then attaches it under a parent. The Transform overloads do the work and the
 * Component and GameObject overloads only forward to them. PrepareInstance is the shared step that
 * parents the clone, resets its scale and local position, and can switch it on.
 */
using UnityEngine;
using Zenject;

public static class InstantiateExtensions
{
    public static GameObject InstantiatePrefab (this Transform parent, GameObject prefab, bool activate= false, DiContainer container= null) {
        GameObject instance= Object.Instantiate (prefab);
        // Injection runs before PrepareInstance, while the clone is still at the scene root.
        if (container != null) {
            container.InjectGameObject (instance);
        }
        PrepareInstance (instance, parent, activate);
        return instance;
    }
    public static T InstantiateAndPrepare<T> (this Transform parent, T prefab, bool activate= false, DiContainer container= null) where T : Component {
        T instance= Object.Instantiate (prefab);
        if (container != null) {
            container.InjectGameObject (instance.gameObject);
        }
        PrepareInstance (instance.gameObject, parent, activate);
        return instance;
    }
    /// <summary>
    /// Skips injection and the position reset. With worldPositionStays false, the prefab's local
    /// position and rotation are kept under the new parent.
    /// </summary>
    public static T InstantiateUGUI<T> (this Transform parent, T prefab, bool worldPositionStays= false)where T: Component {
        T instance= Object.Instantiate (prefab);
        instance.transform.SetParent (parent, worldPositionStays);
        instance.transform.localScale= Vector3.one;
        return instance;
    }
    /// <summary>
    /// SetParent keeps world values here, but scale and local position are then overwritten, so a
    /// clone always lands at its parent's origin with unit local scale. Rotation is not reset.
    /// </summary>
    public static void PrepareInstance (GameObject instance, Transform parent, bool activate) {
        instance.transform.SetParent (parent);
        instance.transform.localScale= Vector3.one;
        instance.transform.localPosition= Vector3.zero;
        // With activate false, the clone keeps whatever active state it copied from the prefab. It
        // is not switched off.
        if (activate) {
            instance.SetActive (true);
        }
    }
    /// <summary>
    /// Forwards to the Transform overload through parent.transform.
    /// </summary>
    public static GameObject InstantiatePrefab (this Component parent, GameObject prefab, bool activate= false, DiContainer container= null) {
        return parent.transform.InstantiatePrefab (prefab, activate, container);
    }
    public static T InstantiateAndPrepare<T> (this Component parent, T prefab, bool activate= false, DiContainer container= null) where T : Component {
        return parent.transform.InstantiateAndPrepare (prefab, activate, container);
    }
    public static GameObject InstantiatePrefab (this GameObject parent, GameObject prefab, bool activate= false, DiContainer container= null) {
        return parent.transform.InstantiatePrefab (prefab, activate, container);
    }
    public static T InstantiateAndPrepare<T> (this GameObject parent, T prefab, bool activate= false, DiContainer container= null) where T : Component {
        return parent.transform.InstantiateAndPrepare (prefab, activate, container);
    }
}
