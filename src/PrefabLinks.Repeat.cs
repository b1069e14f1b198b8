/*
 * Singleton that holds prefab references for other code; it registers itself on Awake and
 * unregisters on destroy.
 */
using UnityEngine;

public class PrefabLinks : SingletonBehaviour<PrefabLinks> 
{
	public GameObject sheetMusicPrefab;
	public GameObject pianoKeysUIPrefab;
	public GameObject editorUIPrefab;
    public GameObject tabCanvasPrefab;
    public GameObject FretboardCanvas;
	
	public void Awake () {
		RegisterSingleton ();
	}
	
	public void OnDestroy()
	{
		UnregisterSingleton ();
	}
}
