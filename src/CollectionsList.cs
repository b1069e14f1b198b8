/*
 * Builds the collection area of a song page as a stack of grid objects under this transform. Load
 * fetches the groups for a page and turns each non-empty group into a featured or grid child. On
 * the MySongs page it then fetches and appends the user's own collections, and it skips all work
 * when the same page is already loaded. ShowCollectionSearchPreview instead shows up to three
 * search hits with a link to the full results. CreateListGrid hands out an emptied search grid for
 * other code to fill. Clear destroys every child grid and empties both local groups, which Awake
 * must have created first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using P31RestKit;
using UnityEngine;

public class CollectionsList : MonoBehaviour {
    /// <summary>
    /// Search previews show at most this many collections; any more adds the See more link.
    /// </summary>
    public const int NoOfPreviewCollections = 3;
    public const int CollectionResultPageSize = 20;
    public CollectionGrid collectionGridSmallPrefab;
    public CollectionGrid collectionGridMediumPrefab;
    public CollectionFeatured collectionGridLargePrefab;

    //Container for user collections
    private CollectionGroup userCollectionGroup;

    //Container for search results
    private CollectionGroup searchResultCollectionGroup;
    /// <summary>
    /// One grid instance is shared by the search preview and CreateListGrid. Clear destroys it
    /// along with the other grids, after which Unity's null comparison is true and the grid is
    /// recreated on next use.
    /// </summary>
    private CollectionGrid searchResultGridInstance;

    //State
    private bool loaded;
    private SongPageType currentPage;
    /// <summary>
    /// Becomes true once any grid has received at least one collection.
    /// </summary>
    public bool HasLoadedCollections { get; private set; }

    public void Load(SongPageType page, System.Action<bool> onCompleted) {
        // Same page and already loaded: report success at once without touching the existing
        // grids.
        if (this.loaded && this.currentPage == page) {
            if (onCompleted != null) onCompleted(true);
            return;
        }

        // Clear runs before the request, so the old grids are gone while the groups are being
        // fetched.
        this.Clear();
        CollectionsApi.GetCollectionGroups(page, (groups) => PopulateCollectionGroups(groups, page, onCompleted));
    }

    public void ShowCollectionSearchPreview(List<CollectionEntry> collections) {
        this.Clear();

        if ((collections == null) || (collections.Count == 0)) {
            return;
        }

        StartCoroutine(PopulateCoroutine(collections));
    }

    /// <summary>
    /// Waits one frame before populating, because Unity carries out the Destroy calls from Clear at
    /// the end of the frame. Without the wait, the shared searchResultGridInstance would still
    /// compare non-null and be reused just before it is destroyed.
    /// </summary>
    private IEnumerator PopulateCoroutine(List<CollectionEntry> collections, System.Action<bool> onCompleted = null) {
        yield return null;
        PopulateSearchPreviewCollections(collections, onCompleted);
    }

    public void Clear() {

        this.HasLoadedCollections = false;

        //Destroy all instantiated collection grids
        foreach (var grid in transform.GetComponentsInChildren<CollectionGrid>(true)) {
            Destroy(grid.gameObject);
        }
        foreach (var featured in transform.GetComponentsInChildren<CollectionFeatured>(true)) {
            Destroy(featured.gameObject);
        }

        //Clear the result group
        this.userCollectionGroup.Collections.Clear();
        this.searchResultCollectionGroup.Collections.Clear();
    }

    public void ResetLoadStatus() {
        this.loaded = false;
    }

    /// <summary>
    /// Unlike the preview path, this grid is prepared with Setup and emptied before it is returned.
    /// Callers therefore get a blank grid placed first among the siblings.
    /// </summary>
    public Transform CreateListGrid() {

        //Always return the existing instance if there is one
        if (this.searchResultGridInstance == null) {
            searchResultGridInstance = InstantiateExtensions.InstantiateAndPrepare<CollectionGrid>(this, collectionGridSmallPrefab);
            this.searchResultGridInstance.transform.SetSiblingIndex(0);
            this.searchResultGridInstance.name = "SearchResult" + this.searchResultGridInstance.name;
            this.searchResultGridInstance.Setup(this.searchResultCollectionGroup, false);
        }

        this.searchResultGridInstance.Clear();
        return this.searchResultGridInstance.transform;
    }

    public GameObject GetCollectionItemForGuide() {

        // Returns the first active CollectionGridItem in hierarchy order, or null when none is
        // shown. Inactive grids are skipped because no includeInactive flag is passed.
        foreach (var grid in transform.GetComponentsInChildren<CollectionGrid>()) {
            foreach (var item in grid.GetComponentsInChildren<CollectionGridItem>()) {
                if (item.gameObject.activeInHierarchy) {
                    return item.gameObject;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Creates both local groups once. Clear and the populate methods use their Collections lists
    /// without null checks, so this must run first.
    /// </summary>
    private void Awake() {
        if (userCollectionGroup == null) {
            userCollectionGroup = new CollectionGroup();
            userCollectionGroup.Title = "My Collections";
            userCollectionGroup.Collections = new List<CollectionEntry>();
        }

        if (searchResultCollectionGroup == null) {
            searchResultCollectionGroup = new CollectionGroup();
            searchResultCollectionGroup.Title = "Collections";
            searchResultCollectionGroup.Collections = new List<CollectionEntry>();
        }
    }

    /// <summary>
    /// onCompleted is invoked on this path without a null check, so Load callers must pass one
    /// whenever Load does not return early.
    /// </summary>
    private void PopulateCollectionGroups(List<CollectionGroup> groups, SongPageType page, System.Action<bool> onCompleted) {
        //If any group is loaded, return true
        this.HasLoadedCollections = false;

        if (groups == null) {
            onCompleted(false);
        } else {

            var noCollectionCount = 0;

            foreach (var result in groups) {

                // Empty groups create no object and are counted, so the final result can tell
                // whether anything was shown.
                if (result.Collections.Count == 0) {
                    noCollectionCount++;
                    continue;
                }
                    
                this.HasLoadedCollections = true;

                switch (result.DisplayType) {
                    // A Large group shows only its first collection, as a featured item.
                    case CollectionSize.Large: {
                            var featured = InstantiateExtensions.InstantiateAndPrepare<CollectionFeatured>(this, this.collectionGridLargePrefab);
                            featured.Populate(result.Collections[0].Details);
                        }
                        break;
                        
                    case CollectionSize.Medium: {
                            var grid = InstantiateExtensions.InstantiateAndPrepare<CollectionGrid>(this, this.collectionGridMediumPrefab);
                            grid.Populate(result, page != SongPageType.MySongs);
                            break;
                        }

                    case CollectionSize.Small: {
                            var grid = InstantiateExtensions.InstantiateAndPrepare<CollectionGrid>(this, this.collectionGridSmallPrefab);
                            grid.Populate(result, page != SongPageType.MySongs);
                            break;
                        }
                }
            }

            // On MySongs, loaded is set only once the user collections arrive, so a failed fetch
            // leaves the page unloaded.
            this.currentPage = page;

            //Retrieve the user's collections.
            if (page == SongPageType.MySongs) {
                CollectionsApi.GetUserCollections(collections => PopulateUserCollections(collections, onCompleted));
            }
            else {
                this.loaded = true;
                // True when at least one group had collections: 5 groups with 5 empty gives false,
                // and 5 groups with 4 empty gives true.
                onCompleted(groups.Count > noCollectionCount);
            }
        }
    }

    /// <summary>
    /// Appends to userCollectionGroup, which Clear emptied at the start of Load. Even with no user
    /// collections a grid is created and onCompleted gets true, so MySongs success does not depend
    /// on any group being non-empty.
    /// </summary>
    private void PopulateUserCollections(List<CollectionEntry> collections, System.Action<bool> onCompleted) {
        if (collections == null) {
            onCompleted(false);
        } else {
            this.userCollectionGroup.Collections.AddRange(collections);

            if (userCollectionGroup.Collections.Count > 0) {
                this.HasLoadedCollections = true;
            }

            var grid = InstantiateExtensions.InstantiateAndPrepare<CollectionGrid>(this, this.collectionGridSmallPrefab);
            grid.name = "User" + grid.name;
            grid.Populate(this.userCollectionGroup, true);
            this.loaded = true;
            onCompleted(true);
        }
    }

    /// <summary>
    /// ShowCollectionSearchPreview passes no callback, so onCompleted is null on that path.
    /// </summary>
    private void PopulateSearchPreviewCollections(List<CollectionEntry> collections, System.Action<bool> onCompleted) {
        if (collections == null) {
            return;
        }

        //Setup the container that will hold the preview
        if (collections.Count > NoOfPreviewCollections) {
            this.searchResultCollectionGroup.Collections.AddRange(collections.GetRange(0, NoOfPreviewCollections));
        } else {
            this.searchResultCollectionGroup.Collections.AddRange(collections);
        }

        if (this.searchResultCollectionGroup.Collections.Count > 0) {
            this.HasLoadedCollections = true;
        }

        //Create the grid for the search results
        if (this.searchResultGridInstance == null) {
            searchResultGridInstance = InstantiateExtensions.InstantiateAndPrepare<CollectionGrid>(this, collectionGridSmallPrefab);
            this.searchResultGridInstance.transform.SetSiblingIndex(0);
            this.searchResultGridInstance.name = "SearchPreview" + this.searchResultGridInstance.name;
        }

        // The group was emptied by Clear beforehand, so it holds only this preview.
        this.searchResultGridInstance.Populate(this.searchResultCollectionGroup, true);
        this.searchResultGridInstance.Indent();

        //If there were more results than the preview allows, add a link for them
        if (collections.Count > NoOfPreviewCollections) {
            this.searchResultGridInstance.AddLink("See more", () => MenuPage<SongMenuPage>.Instance.ShowCollectionSearchResults());
        }

        this.loaded = true;

        if (onCompleted != null) {
            onCompleted(true);
        }
    }
}
