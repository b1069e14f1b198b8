/*
 * Lets the user pick one of their own collections and passes the choice to a caller's callback on
 * confirm. Show opens the page and sets the heading, button text and callback. Loading runs two
 * requests in turn: first the user's collections, then the Home collection groups, keeping only
 * those owned by the current profile. Only after that is one grid filled. The choice comes from
 * outside through UpdateSelection, and the confirm button is shown only while a collection is
 * chosen.
 */
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine;


public class SelectCollectionPage: SimpleMenuPage<SelectCollectionPage>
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
    private CollectionDetails selectedCollection;
    private CollectionGrid collectionGridInstance;

    private Action<CollectionDetails> callbackOnSelect;

    public static void Show(string step, string nextStep, Action<CollectionDetails> callback = null)
    {
        SimpleMenuPage<SelectCollectionPage>.Show();
        MenuPage<SelectCollectionPage>.Instance.SetupSelections(step, nextStep, callback);
    }

    public static void UpdateSelection(CollectionDetails newCollection)
    {
        MenuPage<SelectCollectionPage>.Instance.HandleNewSelection(newCollection);
    }

    public void OnConfirmClick()
    {
        if(callbackOnSelect != null)
        {
            // Passes the current selection; the page closes whether or not a callback was given.
            callbackOnSelect(selectedCollection);
        }
        Close();
    }

    private void SetupSelections(string step, string nextStep, Action<CollectionDetails> callback)
    {
        callbackOnSelect = callback;
        confirmButtonText.text = nextStep;
        // step must not be null, as it is uppercased here.
        headingText.text = step.ToUpper();

        // Hidden until HandleNewSelection receives a non-null collection.
        confirmButton.gameObject.SetActive(false);

        if (userCollectionGroup == null)
        {
            userCollectionGroup = new CollectionGroup();
            userCollectionGroup.Title = "My Collections";
            userCollectionGroup.Collections = new List<CollectionEntry>();
        }
        // Emptied on every setup so that showing the page again does not add to the previous
        // entries.
        userCollectionGroup.Collections.Clear();

        LoadCollections();
    }

    private void HandleNewSelection(CollectionDetails newCollection)
    {
        selectedCollection = newCollection;
        confirmButton.gameObject.SetActive(selectedCollection != null);
    }

    private void LoadCollections()
    {
        CollectionsApi.GetUserCollections((collections) =>
        {
            PopulateUserCollections(collections);
        });
    }

    void PopulateUserCollections(List<CollectionEntry> collections)
    {
        // A null list means the request failed; the page closes without calling the callback.
        if (collections == null)
        {
            GenericErrorPopup.Show("Error loading collections, please try again later", null);
            Close();
            return;
        }

        userCollectionGroup.Collections.AddRange(collections);

        CollectionsApi.GetCollectionGroups(SongPageType.Home, (groups) =>
        {
            PopulateCollectionGroups(groups);
        });
    }

    void PopulateCollectionGroups(List<CollectionGroup> groups)
    {
        // With null groups the grid is still built, from the user's collections alone.
        if(groups != null)
        {
            for (int j = 0; j < groups.Count; j++)
            {
                for (int i = 0; i < groups[j].Collections.Count; i++)
                {
                    var collection = groups[j].Collections[i];
                    // Keeps only collections whose owner id equals the current profile's id.
                    if(collection.Details.Owner == ProfileManager.Instance.Current.Id)
                    {
                        userCollectionGroup.Collections.Add(collection);
                    }
                }
            }
        }

        // The grid is built only after both requests have answered.
        // A page shown again fills the grid it made before (Populate clears it) instead of
        // adding another.
        if (collectionGridInstance == null)
            collectionGridInstance = collectionContent.InstantiateAndPrepare(collectionGridSmallPrefab);
        collectionGridInstance.Populate(userCollectionGroup, true, true);
    }
}
