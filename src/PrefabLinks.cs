/*
 * Holds prefab references, registering itself as the singleton on Awake and unregistering when
 * destroyed.
 */
using UnityEngine;

public class PrefabLinks: SingletonBehaviour<PrefabLinks>
{
    // Prefabs linking
    public GameObject sheetMusicPrefab;
    public GameObject pianoKeysUIPrefab;
    public GameObject editorUIPrefab;
    public GameObject tabCanvasPrefab;
    public GameObject FretboardCanvas;

    public void Awake()
    {
        RegisterSingleton();
    }

    public void OnDestroy()
    {
        UnregisterSingleton();
    }
}
