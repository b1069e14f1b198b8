/*
 * Lays out a student's mission tree as stacked horizontal rows, one per depth level, and draws
 * connector lines from each mission to its children. Initialize runs four steps in a fixed order.
 * Clear removes earlier rows and lines, and PopulateRows groups the missions by depth. SpawnViews
 * creates one StudentMissionView per mission and records its GameObject, and SpawnLines uses those
 * records to link parents to children. IsInitialized is false during a rebuild and true once it
 * completes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StudentSyllabusView : MonoBehaviour
{
    public StudentMissionView MissionPrefab;

    public ConnectorLine LinePrefab;

    public GameObject ConnectorRoot;

    private List<ConnectorLine> lines = new List<ConnectorLine>();

    private List<List<StudentMission>> missionRows = new List<List<StudentMission>>();

    /// <summary>
    /// Maps each mission to its spawned view, so SpawnLines can find both ends of a connection.
    /// </summary>
    private Dictionary<StudentMission, GameObject> missionGameObjects = new Dictionary<StudentMission, GameObject>();

    private List<GameObject> rowGameObjects = new List<GameObject>();

    public bool IsInitialized { get; private set; }

    public void Initialize(Student profile)
    {
        this.Clear();
        this.PopulateRows(profile.Progression.RootMission, 0);
        this.SpawnViews();
        this.SpawnLines();
        this.IsInitialized = true;
    }

    private void Clear()
    {
        this.IsInitialized = false;

        foreach (var line in this.lines)
        {
            GameObject.Destroy(line.gameObject);
        }
        this.lines.Clear();

        foreach (var row in this.rowGameObjects)
        {
            GameObject.Destroy(row);
        }
        this.rowGameObjects.Clear();

        this.missionGameObjects.Clear();

        this.missionRows.Clear();
    }

    /// <summary>
    /// A depth-first walk in which index is the depth. For example, a root with two children, one
    /// of which has a child, gives rows of 1, 2 and 1 missions. Rows are appended on demand when a
    /// deeper level is first reached.
    /// </summary>
    private void PopulateRows(StudentMission mission, int index)
    {
        while (this.missionRows.Count <= index)
        {
            this.missionRows.Add(new List<StudentMission>());
        }
        this.missionRows[index].Add(mission);

        foreach (var child in mission.Children)
        {
            this.PopulateRows(child, index + 1);
        }
    }

    private void SpawnViews()
    {
        foreach (var missionRow in this.missionRows)
        {
            // Each row is a new GameObject under this transform with a HorizontalLayoutGroup that
            // spreads its missions across the width.
            var go = new GameObject("Mission Row");
            go.transform.parent = this.transform;
            go.transform.localScale = new Vector3(1, 1, 1);

            var rect = go.AddComponent<HorizontalLayoutGroup>();
            rect.childForceExpandHeight = false;
            rect.childForceExpandWidth = true;

            foreach (var mission in missionRow)
            {
                StudentMissionView view = InstantiateExtensions.InstantiateAndPrepare<StudentMissionView>(
                    go, 
                    this.MissionPrefab,
                    false,
                    null
                );
                view.Initialize(mission);
                this.missionGameObjects[mission] = view.gameObject;
            }
            this.rowGameObjects.Add(go);
        }
    }

    private void Connect(GameObject left, GameObject right)
    {
        ConnectorLine line = InstantiateExtensions.InstantiateAndPrepare<ConnectorLine>(this.ConnectorRoot, this.LinePrefab, false, null);
        line.Connect(left, right);
        this.lines.Add(line);
    }

    private void SpawnLines()
    {
        foreach (var pair in this.missionGameObjects)
        {
            var mission = pair.Key;
            var parentObject = pair.Value;

            foreach (var child in mission.Children)
            {
                // Every child has an entry here because PopulateRows put all descendants of the
                // root into rows, and SpawnViews recorded each one before this ran.
                this.Connect(parentObject, this.missionGameObjects[child]);
            }
        }
    }
}
