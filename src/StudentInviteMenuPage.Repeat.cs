using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The page where teachers can search for students and invite them.
/// </summary>
public class StudentInviteMenuPage : SimpleMenuPage<StudentInviteMenuPage>
{
    public InputField SearchInput;
    public StudentSearchListItem ItemPrefab;
    public GameObject ListObject;
    
    /// <summary>
    /// Called when the teacher clicks the search button.
    /// Queries the API for searched usernames and populates the list if successful.
    /// </summary>
    public void OnSearchClicked()
    {
        string search = this.SearchInput.text;
        // An empty query clears the results without calling the service.
        if (string.IsNullOrEmpty(search))
        {
            this.ClearList();
            return;
        }

        // UpdateList runs when the service calls back, and it replaces whatever list is shown at
        // that time.
        StudentSyllabusService.SearchUsernames(search, this.UpdateList);
    }

    /// <summary>
    /// Clears the search list and input field
    /// </summary>
    public void Reset()
    {
        this.SearchInput.text = string.Empty;
        this.ClearList();
    }

    /// <summary>
    /// Clears the search list
    /// </summary>
    private void ClearList()
    {
        foreach (Transform child in this.ListObject.transform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Populate the list with the searched usernames.
    /// </summary>
    private void UpdateList(List<string> usernames)
    {
        this.ClearList();
        // Sorts the received list in place with the default string comparer before it is shown.
        usernames.Sort();

        foreach (string username in usernames)
        {
            StudentSearchListItem item = InstantiateExtensions.InstantiateAndPrepare<StudentSearchListItem>(this.ListObject, this.ItemPrefab, false, null);
            item.Initialize(username);
        }
    }
}
