/*
 * Opens the collection search page for a phrase: Show makes sure the page instance exists, then
 * opens it, activates the group list view, sets its search phrase and reloads it.
 */
using Fab.SongPlayerV1;
using P31Extensions;
using P31RestKit;
using UnityEngine;
using UnityEngine.UI;

public class CollectionSearchMenuPage : AnimatedMenuPage<CollectionSearchMenuPage> {
    
    [SerializeField]
    private CollectionGroupListView collectionGroupListView;
    
    public static void Show(string phrase) {
        MenuPage<CollectionSearchMenuPage>.CreateInstance();

        MenuPage<CollectionSearchMenuPage>.Instance.ShowInstance(phrase);
    }

    private void ShowInstance(string phrase) {
        this.Open();
        this.collectionGroupListView.gameObject.SetActive(true);
        this.collectionGroupListView.SearchPhrase = phrase;
        this.collectionGroupListView.Reload();
    }
}
