using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;

/// <summary>
/// TreeLayout group implementation specific to syllabus structure.
/// Visualized mission structure (as a tree) to RectTransfrom layout by first separating that tree into linked lists (using breadth first tree search)
/// where each element of linked lists represent vertical layout group, and adding each to horizontal layout group representing specific depth.
/// </summary>
public class MissionLayoutGroup : TreeLayoutGroup<Mission>
{
    public SkillTestMissionView SkillTestPrefab;
    public CategoryMissionView CategoryPrefab;
    public PlaceholderMissionView PlaceholderPrefab;
    public MissionView MissionPrefab;
    public ConnectorLine LinePrefab;
    public GameObject ConnectorRoot;

    List<ConnectorLine> lines = new List<ConnectorLine>();

    /// <summary>
    /// The first matching check wins. A skill-test placeholder uses PlaceholderPrefab, not
    /// SkillTestPrefab.
    /// </summary>
    protected override GameObject CreateView(Mission node, VerticalLayoutGroup layent)
    {
        MissionViewBase view;

        if (node.IsCategoryPlaceholder) {
            view = InstantiateExtensions.InstantiateAndPrepare(layent, CategoryPrefab);
        } else if (node.IsSkillTestPlaceholder) {
            view = InstantiateExtensions.InstantiateAndPrepare(layent, PlaceholderPrefab);
        } else if (node.IsSkillTest) {
            view = InstantiateExtensions.InstantiateAndPrepare(layent, SkillTestPrefab);
        } else {
            view = InstantiateExtensions.InstantiateAndPrepare(layent, MissionPrefab);
        }

        view.Initialize(node);
        return view.gameObject;
    }

    protected override void Connect(GameObject o, GameObject parent)
    {
        // Lines sit under ConnectorRoot, outside the depth rows, so the base Clean does not
        // destroy them. They are tracked in lines for that.
        ConnectorLine line = InstantiateExtensions.InstantiateAndPrepare(ConnectorRoot, LinePrefab);
        line.Connect(o, parent);
        lines.Add(line);
    }

    protected override void Clean()
    {
        // The base destroys the rows and views, and the connector lines are removed here.
        base.Clean();

        foreach (ConnectorLine line in lines) {
            Destroy(line.gameObject);
        }

        lines.Clear();
    }
}
