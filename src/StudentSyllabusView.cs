/*
 * Lays out a student's mission tree as rows by depth and links parents to children with connector
 * lines. Initialize first clears earlier views and lines, then walks the tree from the root
 * mission to fill missionRows. Next it spawns one horizontal row object per depth, holding a view
 * for each mission. Finally it draws lines using the mission-to-object map built while spawning,
 * which is why lines come last.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StudentSyllabusView : MonoBehaviour
{
	public StudentMissionView MissionPrefab;
	public ConnectorLine LinePrefab;
	public GameObject ConnectorRoot;
	public bool IsInitialized
	{
		get;
		private set;
	}
	
	List<ConnectorLine> lines = new List<ConnectorLine>();
	
	// Layout
	List<List<MissionResult>> missionRows = new List<List<MissionResult>>();
	/// <summary>
	/// Maps each mission to its spawned view so SpawnLines can find both ends of each connection.
	/// </summary>
	Dictionary<MissionResult, GameObject> missionGameObjects = new Dictionary<MissionResult, GameObject>();
	List<GameObject> rowGameObjects = new List<GameObject>();
	
	public void Initialize(Student profile)
	{
		Clear();
		PopulateRows(profile.Progression.RootMission, 0);
		SpawnViews();
		SpawnLines();
		this.IsInitialized = true;
	}
	
	void Clear()
	{
		this.IsInitialized = false;
		foreach (var line in lines)
			Destroy(line.gameObject);
		lines.Clear();
		
		foreach (var row in rowGameObjects)
			Destroy(row);
		// Destroying the row objects also destroys the mission views inside them, so only the map
		// needs clearing.
		rowGameObjects.Clear();
		
		missionGameObjects.Clear(); 
		missionRows.Clear();
	}
	
	void PopulateRows(MissionResult mission, int row)
	{
	    // This is a depth-first walk that adds rows on demand; e.g. a root with two children, each
	    // having one child, gives rows of 1, 2 and 2 missions.
	    while (missionRows.Count <= row)
			missionRows.Add(new List<MissionResult>());
			
		missionRows[row].Add(mission);
		
		foreach (var child in mission.Children)
			PopulateRows(child, row + 1);
	}
	
	void SpawnViews()
	{
		foreach (var row in missionRows)
		{
			var rowGameObject = new GameObject("Mission Row");
			rowGameObject.transform.parent = this.transform;
			rowGameObject.transform.localScale = new Vector3(1f, 1f, 1f);
			var group = rowGameObject.AddComponent<HorizontalLayoutGroup>();
			group.childForceExpandHeight = false;
			group.childForceExpandWidth = true;
			
		    foreach (var mission in row)
		    {
		        var missionView = rowGameObject.InstantiateAndPrepare(MissionPrefab);
		        missionView.Initialize(mission);
		        
		        missionGameObjects[mission] = missionView.gameObject;
		    }
		    
		    rowGameObjects.Add(rowGameObject);
		}
	    
	}
	
    void Connect(GameObject parent, GameObject child)
    {
		var line = ConnectorRoot.InstantiateAndPrepare(LinePrefab);
        line.Connect(parent, child);
		
		lines.Add(line);
    }
	
	void SpawnLines()
	{
		foreach (var kvp in missionGameObjects)
		{
			var mission = kvp.Key;
			var go = kvp.Value;
			
		    foreach (var child in mission.Children)
		    {
		    	// Each child must already be in missionGameObjects; a missing one makes the
		    	// dictionary lookup throw.
		    	Connect(go, missionGameObjects[child]);
           	}
		}
	}
}
