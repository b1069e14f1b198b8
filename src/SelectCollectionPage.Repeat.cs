/*
 * A menu page that lists the current user's collections and passes the chosen one to a callback.
 * Show opens the page, sets the heading, button label and callback, hides the confirm button and
 * starts loading. Loading fetches the user-created collection indices first, then the Home section
 * groups, keeping only collections whose owner matches the current profile id. It finally fills
 * one reused grid. UpdateSelection records a choice made elsewhere and shows the confirm button
 * only for a non-null collection; confirming calls the callback and then closes the page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectCollectionPage : SimpleMenuPage<SelectCollectionPage>
{
    [SerializeField]
    private Text headingText;
    [SerializeField]
    private Button confirmButton;
    [SerializeField]
    private Text confirmButtonText;
    [SerializeField]
    private GameObject collectionContent;
    [SerializeField]
    private CollectionGrid collectionGridSmallPrefab;

    private CollectionGroup userCollectionGroup;
    private Collection selectedCollection;
    private CollectionGrid collectionGridInstance;
    private Action<Collection> callbackOnSelect;

    public static void Show(string heading, string confirmButtonLabel, Action<Collection> callback = null)
    {
        SimpleMenuPage<SelectCollectionPage>.Show();
        Instance.SetupSelections(heading, confirmButtonLabel, callback);
    }

    public static void UpdateSelection(Collection selectedCollection)
    {
        Instance.HandleNewSelection(selectedCollection);
    }

    public void OnConfirmClick()
    {
        // With no callback, confirming only closes the page.
        if (callbackOnSelect != null)
        {
            callbackOnSelect(selectedCollection);
        }
        // Close after callback:
        Close();
    }

    private void SetupSelections(string heading, string confirmButtonLabel, Action<Collection> callback)
    {
        callbackOnSelect = callback;
        confirmButtonText.text = confirmButtonLabel;
        headingText.text = heading.ToUpper();
        // selectedCollection is not reset here, so a choice from an earlier showing stays until
        // UpdateSelection is called, even though the button starts hidden.
        confirmButton.gameObject.SetActive(false);

        // The group is created once and reused across Show calls; its list is cleared before each load.
        if (userCollectionGroup == null)
        {
            userCollectionGroup = new CollectionGroup();
            userCollectionGroup.Title = "My Collections";
            userCollectionGroup.Collections = new List<CollectionDataObject>();
        }
        userCollectionGroup.Collections.Clear();

        LoadCollections();
    }

    private void HandleNewSelection(Collection selectedCollection)
    {
        this.selectedCollection = selectedCollection;
        confirmButton.gameObject.SetActive(this.selectedCollection != null);
    }

    private void LoadCollections()
    {
        // Load user collections
        CollectionService.GetUserCreatedCollectionIndices(PopulateUserCollections);
    }

    private void PopulateUserCollections(List<CollectionDataObject> collections)
    {
        // A null list means the load failed; the page closes and the Home groups are never
        // requested.
        if (collections == null)
        {
            GenericErrorPopup.Show("Error loading collections, please try again later");
            Close();
            return;
        }
        userCollectionGroup.Collections.AddRange(collections);

        // Home groups are fetched only after the user's own list has been added, so any matches
        // are placed after it in the group.
        CollectionService.GetCollections(Cloud.Section.Home, PopulateCollectionGroups);
    }

    private void PopulateCollectionGroups(List<CollectionGroup> collectionGroups)
    {
        // A null result is skipped, and the grid still shows the user-created collections.
        if (collectionGroups != null)
        {
            for (int i = 0; i < collectionGroups.Count; i++)
            {
                for (int j = 0; j < collectionGroups[i].Collections.Count; j++)
                {
                    CollectionDataObject collectionDataObject = collectionGroups[i].Collections[j];

                    // If credentials match, add collection to the user's list:
                    if (collectionDataObject.Details.Owner == ProfileManager.Instance.Current.Id)
                    {
                        userCollectionGroup.Collections.Add(collectionDataObject);
                    }
                }
            }
        }

        // A page shown again fills the grid it made before (Populate clears it) instead of
        // adding another.
        if (collectionGridInstance == null)
            collectionGridInstance = collectionContent.InstantiateAndPrepare(collectionGridSmallPrefab);
        collectionGridInstance.Populate(userCollectionGroup, true, true);
    }
}
