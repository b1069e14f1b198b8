/*
 * Builds a vertical list of collection grids under this object from server responses. Load asks
 * for the discovered groups of a page and adds one prefab per non-empty group, chosen by its
 * display size; on the MySongs page it then chains a second request for followed collections
 * before reporting success. The loaded flag and currentPage let a repeated Load for the same page
 * skip the request until ResetLoadStatus. The search preview path clears the list, waits until the
 * end of the frame, and fills one shared grid with at most three entries. Clear empties the two
 * groups made in Awake, so Awake must have run first.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Messages;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;
using UniRx;
using Zenject;



public class CollectionsList : MonoBehaviour
{
	/// <summary>
	/// Most entries the search preview shows; a longer list also gets a "See more" link.
	/// </summary>
	public const int NoOfPreviewCollections = 3;
	public const int CollectionResultPageSize = 20;

	/// <summary>
	/// True once any non-empty group or entry has been added; Clear and the start of
	/// PopulateCollectionGroups set it back to false.
	/// </summary>
	public bool HasLoadedCollections { get; private set; }

	public CollectionGrid collectionGridSmallPrefab;
	public CollectionGrid collectionGridMediumPrefab;
	public CollectionFeatured collectionGridLargePrefab;

	CollectionGroup userCollectionGroup;
	CollectionGroup searchResultCollectionGroup;
	/// <summary>
	/// Holds the subscriptions of requests in flight, so that clearing it stops a late answer for
	/// an earlier page from adding grids.
	/// </summary>
	readonly CompositeDisposable requestDisposable = new CompositeDisposable();

	/// <summary>
	/// One grid shared by CreateListGrid and the search preview, kept at sibling index 0 so it is
	/// drawn first.
	/// </summary>
	CollectionGrid searchResultGridInstance;
	bool loaded;
	SearchMenuPage.Page currentPage;

	public void Load(SearchMenuPage.Page page, Action<bool> callback)
	{
        // Skips the request only when the last load for this page finished, since loaded is set at
        // the end of each populate path.
        if (loaded && currentPage == page)
        {
			// This is already loaded
            if (callback != null)
                callback(true);
            return;
        }

		currentPage = page;
		loaded = false;
		// Pending requests are disposed before Clear, so a late answer for the previous page
		// cannot add grids to the emptied list.
		requestDisposable.Clear();

		Clear();
        var observable = DiscoverCollectionsMessageHandler.Request(page);
		observable.Subscribe(r => PopulateCollectionGroups(r.Groups, page, callback), 
		                     e => callback(false)).AddTo(requestDisposable);
	}

	public void ShowCollectionSearchPreview(List<CollectionEntry> collections)
	{
		Clear();
		if (collections != null && collections.Count > 0)
		{
			// Unity defers Destroy to the end of the frame, so waiting lets the grids removed by
			// Clear go first; a destroyed shared grid then compares equal to null and is made
			// again.
			StartCoroutine(PopulateCoroutine(collections));
		}
	}

	IEnumerator PopulateCoroutine(List<CollectionEntry> collections, Action<bool> callback = null)
	{
		yield return new WaitForEndOfFrame();
		PopulateSearchPreviewCollections(collections, callback);
	}

	public void Clear()
	{
		HasLoadedCollections = false;

		var grids = transform.GetComponentsInChildren<CollectionGrid>();
		for (int j = 0; j < grids.Length; j++)
		{
			Destroy(grids[j].gameObject);
		}

		var featured = transform.GetComponentsInChildren<CollectionFeatured>();
		for (int j = 0; j < featured.Length; j++)
		{
			Destroy(featured[j].gameObject);
		}
		
		// Emptied so the next populate starts from nothing, because the populate methods append to
		// these lists.
		userCollectionGroup.Collections.Clear();
		searchResultCollectionGroup.Collections.Clear();
	}

	/// <summary>
	/// Will discard the cached data and refresh on next load
	/// </summary>
	public void ResetLoadStatus()
	{
		loaded = false;
	}

	/// <summary>
	/// Makes the shared grid once, bound to the search result group, and empties it on every call
	/// so the caller fills the returned transform.
	/// </summary>
	public Transform CreateListGrid()
	{
		if (searchResultGridInstance == null)
		{
			searchResultGridInstance = this.InstantiateAndPrepare(collectionGridSmallPrefab);
			searchResultGridInstance.transform.SetSiblingIndex(0);
			searchResultGridInstance.name = "SearchResult" + searchResultGridInstance.name;
			searchResultGridInstance.Setup(searchResultCollectionGroup, false, false);
		}

		searchResultGridInstance.Clear();
		return searchResultGridInstance.transform;
	}

	/// <summary>
	/// Returns the first active item in hierarchy order across all grids, or null when none is
	/// active.
	/// </summary>
	public GameObject GetCollectionItemForGuide()
	{
		var grids = transform.GetComponentsInChildren<CollectionGrid>();
		for (int i = 0; i < grids.Length; i++)
		{
			CollectionGridItem[] items = grids[i].GetComponentsInChildren<CollectionGridItem>();
			for (int j = 0; j < items.Length; j++)
			{
				if (items[j].gameObject.activeInHierarchy)
					return items[j].gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as above, but the item must also match refId; returns null when none does.
	/// </summary>
	public CollectionGridItem GetCollectionItemByReference(string refId)
	{
		var grids = transform.GetComponentsInChildren<CollectionGrid>();
		for (int i = 0; i < grids.Length; i++)
		{
			CollectionGridItem[] items = grids[i].GetComponentsInChildren<CollectionGridItem>();
			for (int j = 0; j < items.Length; j++)
			{
				if (items[j].gameObject.activeInHierarchy && items[j].ReferenceId == refId)
					return items[j];
			}
		}
		return null;
	}

	/// <summary>
	/// The groups are made here because Clear and the populate methods use them without a null
	/// check.
	/// </summary>
	void Awake()
	{
		if(userCollectionGroup == null)
		{
			userCollectionGroup = new CollectionGroup();
			userCollectionGroup.Title = "My Collections";
			userCollectionGroup.Collections = new List<CollectionEntry>();
		}

		if(searchResultCollectionGroup == null)
		{
			searchResultCollectionGroup = new CollectionGroup();
			searchResultCollectionGroup.Title = "COLLECTIONS";
			searchResultCollectionGroup.Collections = new List<CollectionEntry>();
		}
	}

    void OnDestroy()
    {
        requestDisposable.Clear();
    }

	void PopulateCollectionGroups(List<CollectionGroup> groups, SearchMenuPage.Page page, Action<bool> callback)
	{
        HasLoadedCollections = false;
		if(groups == null)
		{
			callback(false);
			return;
		}

        // Counts empty groups for the callback result. With 3 groups all empty it reports false;
        // with 3 groups and 1 non-empty it reports true.
        int noOfEmptyGroups = 0;
		foreach (var group in groups)
		{
            if (group.Collections.Count == 0)
            {
                noOfEmptyGroups++;
                continue;
            }

            HasLoadedCollections = true;
			switch(group.DisplayType)
			{
				case CollectionSize.Large:
				{
					// A large group shows only the details of its first collection.
					var featured = this.InstantiateAndPrepare(collectionGridLargePrefab);
                    featured.Populate(group.Collections[0].Details);
				}
				break;

				case CollectionSize.Medium:
				{
					var grid = this.InstantiateAndPrepare(collectionGridMediumPrefab);
					// The second argument is false on the MySongs page and true on every other
					// page.
					grid.Populate(group, page != SearchMenuPage.Page.MySongs, false);
				}
				break;

				case CollectionSize.Small:
				{
					var grid = this.InstantiateAndPrepare(collectionGridSmallPrefab);
					grid.Populate(group, page != SearchMenuPage.Page.MySongs, false);
				}
				break;
			}
		}

        // Tests the currentPage field; on MySongs the load counts as finished only after the
        // second request answers.
        if (currentPage == SearchMenuPage.Page.MySongs)
        {
            // Load user collections
            var observable = FollowingCollectionsMessageHandler.Request(page);
            observable.Subscribe(r => PopulateUserCollections(r.Collections, callback),
                                 e => callback(false)).AddTo(requestDisposable);
        }
        else
        {
            loaded = true;
            callback(groups.Count > noOfEmptyGroups);
        }
	}

	void PopulateUserCollections(List<CollectionEntry> collections, Action<bool> callback)
	{
		if(collections == null)
		{
			callback(false);
			return;
		}

		// Appends to the group that Clear emptied at the start of this Load.
		userCollectionGroup.Collections.AddRange(collections);
		if (userCollectionGroup.Collections.Count > 0)
		{
			HasLoadedCollections = true;
		}

		// The user grid is added and true is reported even when the list is empty.
		var grid = this.InstantiateAndPrepare(collectionGridSmallPrefab);
		grid.name = "User" + grid.name;
		grid.Populate(userCollectionGroup, true, false);

		loaded = true;
		callback(true);
	}

	void PopulateSearchPreviewCollections(List<CollectionEntry> collections, Action<bool> callback)
    {
		if(collections == null)
		{
			return;
		}

        // With 5 entries the first 3 are added and the link is shown; with 3 entries all are added
        // and there is no link.
        if (collections.Count > NoOfPreviewCollections)
            searchResultCollectionGroup.Collections.AddRange(collections.GetRange(0, NoOfPreviewCollections));
        else
            searchResultCollectionGroup.Collections.AddRange(collections);

        if (searchResultCollectionGroup.Collections.Count > 0)
        {
            HasLoadedCollections = true;
        }

        // If CreateListGrid made the grid earlier, it is reused and keeps its "SearchResult" name.
        if (searchResultGridInstance == null)
        {
            searchResultGridInstance = this.InstantiateAndPrepare(collectionGridSmallPrefab);
            searchResultGridInstance.transform.SetSiblingIndex(0);
            searchResultGridInstance.name = "SearchPreview" + searchResultGridInstance.name;
        }

        searchResultGridInstance.Populate(searchResultCollectionGroup, true, false);
		searchResultGridInstance.Indent();

        if (collections.Count > NoOfPreviewCollections)
        {
			searchResultGridInstance.AddLink("See more", () =>
			{
				MenuPage<TopSearchMenuPage>.Instance.ShowCollectionSearchResults();
			});
        }

        // Sets loaded without changing currentPage, so a Load that follows for the current page
        // returns at once.
        loaded = true;

        if (callback != null)
            callback(true);
    }
}
