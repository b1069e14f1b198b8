/*
 * Searches for potential students and lists the returned usernames, sorted, as invite rows.
 * Results arrive through the UpdateList callback, which clears the old rows first. Reset, which
 * the invite form calls after sending, empties both the input and the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StudentInviteMenuPage : SimpleMenuPage<StudentInviteMenuPage>
{
	public InputField SearchInput;
	public StudentSearchListItem ItemPrefab;
	public GameObject ListObject;

	public void OnSearchClicked()
	{
		var text = SearchInput.text;
		// An empty query skips the server call and just clears the list.
		if (string.IsNullOrEmpty(text))
		{
			ClearList();
			return;
		}
		
		TeacherProfileManager.SearchPotentialStudents(text, UpdateList);
	}
	
	public void Reset()
	{
		SearchInput.text = string.Empty;
		ClearList();
	}
	
	void ClearList()
	{
		foreach (Transform child in ListObject.transform)
		{
			Destroy(child.gameObject);
		}
	}
	
	void UpdateList(List<string> usernames)
	{
		ClearList();
		
		usernames.Sort();
		foreach (var name in usernames)
		{
			var item = ListObject.InstantiateAndPrepare(ItemPrefab);
			item.Initialize(name);
		}
	}
}
