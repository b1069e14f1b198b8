using UnityEngine;

/// <summary>
/// The menu prefab registry as its consumers see it (PrefabLinkInstaller binds only this interface):
/// a copy of the registered prefab of exactly type T, made inactive under the given parent.
/// </summary>
public interface IMenuPrefabs
{
    T Instantiate<T>(Transform parent) where T : MenuPage;
}
