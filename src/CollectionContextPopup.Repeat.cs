/*
 * Context popup for one collection. Show creates the instance, remembers the collection and puts
 * its title in upper case in the heading. The buttons either switch the collection page into edit
 * mode, open the rename page, or ask for confirmation and delete through CollectionManager. Each
 * action closes the popup, and deletion reports back through a callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CollectionContextPopup : AnimatedMenuPage<CollectionContextPopup>
{
    [SerializeField] private Text heading;

    public ContentCollection SelectedCollection { get; private set; }

    public static void Show(ContentCollection collection)
    {
        CreateInstance();
        Instance.ShowInstance(collection);
    }

    private void ShowInstance(ContentCollection collection)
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
        GenericChoicePopup.Show("Are you sure?", "Delete the collection " + SelectedCollection.Title + "?", new[] { "Yes", "No" },
            (buttonIndex) =>
            {
                // Index 0 is the "Yes" button; any other answer does nothing.
                if (buttonIndex == 0)
                {
                    DeleteCollection();
                }
            });
    }

    private void DeleteCollection()
    {
        Close();

        CollectionManager.DeleteCollection(SelectedCollection, OnCollectionDeleted);
    }

    private void OnCollectionDeleted(bool success)
    {
        if (!success)
        {
            GenericErrorPopup.Show("Could not delete collection");
            return;
        }

        // On success, the collection page is force-closed only if one exists, and then the song
        // pages are reloaded.
        if (CollectionMenuPage.Instance != null)
        {
            CollectionMenuPage.Instance.ForceClose();
        }

        SongMenuPage.Instance.ReloadSongPages();
    }
}
