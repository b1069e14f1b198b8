/*
 * Builds the mission tree view on top of TreeLayoutGroup. CreateView picks one of four view
 * prefabs for each DBWBAAA node and initializes it with that node. Connect draws a ConnectorLine
 * from a node's view to its parent's view. The lines sit under ConnectorRoot rather than in the
 * depth rows, so this class tracks them and destroys them in Clean, together with the rows that
 * the base class removes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissionLayoutGroup : TreeLayoutGroup<DBWBAAA> {

	public SkillTestMissionView SkillTestPrefab;
	public CategoryMissionView CategoryPrefab;
	public PlaceholderMissionView PlaceholderPrefab;
	public MissionView MissionPrefab;
	public ConnectorLine LinePrefab;
	public GameObject ConnectorRoot;

	/// <summary>
	/// Every line created since the last Clean. It is needed because the lines sit outside the rows
	/// that base.Clean destroys.
	/// </summary>
	List<ConnectorLine> lines = new List<ConnectorLine>();
	
	protected override GameObject CreateView (DBWBAAA node, VerticalLayoutGroup layout) {
		MissionViewBase prefab;
		
		// The flags are checked in this order, so a node with several flags set gets the first
		// match, and a node with none gets the plain mission view.
		if (node.IsCategoryPlaceholder) {
			prefab = InstantiateExtensions.InstantiateAndPrepare(layout, CategoryPrefab);
		}
		else if (node.IsSkillTestPlaceholder) {
			prefab = InstantiateExtensions.InstantiateAndPrepare(layout, PlaceholderPrefab);
		}
		else if (node.IsSkillTest) {
			prefab = InstantiateExtensions.InstantiateAndPrepare(layout, SkillTestPrefab);
		}
		else {
			prefab = InstantiateExtensions.InstantiateAndPrepare(layout, MissionPrefab);
		}
		
		prefab.Initialize(node);
		return prefab.gameObject;
	}
	
	protected override void Connect (GameObject source, GameObject target) {
		ConnectorLine line = InstantiateExtensions.InstantiateAndPrepare(ConnectorRoot, LinePrefab);
		line.Connect(source, target);
		lines.Add(line);
	}
	
	protected override void Clean() {
		base.Clean();
		
		// clean prefabs
		foreach (ConnectorLine line in lines) {
			Destroy(line.gameObject);
		}
		lines.Clear();
	}
}
