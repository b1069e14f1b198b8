/*
 * Context popup for one collection offering edit, rename and delete. Show creates the instance,
 * stores the collection and writes its uppercased title into the heading. Delete asks for
 * confirmation, then calls the API; on success it hides the collection page and reloads song
 * pages.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionContextPopup : AnimatedMenuPage<CollectionContextPopup>
{
    [SerializeField]
    private Text heading;

    public CollectionDetails SelectedCollection { get; private set; }

    public static void Show(CollectionDetails collection)
    {
        CreateInstance();
        Instance.ShowInstance(collection);
    }

    void ShowInstance(CollectionDetails collection)
    {
        SelectedCollection = collection;
        heading.text = collection.Title.ToUpper();
        Open();
    }

    public void OnEditSongsClicked()
    {
        CollectionMenuPage.Instance.SetEditMode(true);
        Close();
    }

    public void OnRenameClicked()
    {
        EditCollectionPage.Show(SelectedCollection);
        Close();
    }

    public void OnDeleteClicked()
    {
        // Choice 0 is "Yes"; any other index does nothing and the popup stays open.
        GenericChoicePopup.Show("Are you sure?", "Delete the collection " + SelectedCollection.Title + "?", new string[] { "Yes", "No" }, (choice) =>
        {
            if (choice == 0)
            {
                DeleteCollection();
            }
        });
    }

    void DeleteCollection()
    {
        // The popup closes before the API answers; SelectedCollection stays set and is what the
        // request receives.
        Close();
        CollectionsApi.DeleteCollection(SelectedCollection, OnCollectionDeleted);
    }

    private void OnCollectionDeleted(bool success)
    {
        if (!success)
        {
            GenericErrorPopup.Show("Could not delete collection");
            return;
        }

        CollectionMenuPage.Hide();
        SongMenuPage.Instance.ReloadSongPages();
    }
}
