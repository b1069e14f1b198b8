/*
 * Lists the songs and tasks of one collection, either a stored collection fetched by Id or a smart
 * collection built from an algorithm and a title. Show sets Collection and reloads. ShowMore first
 * waits for the cover to populate, then asks CollectionsApi for the next page starting at the
 * current item count, within the min and max level. ShowMoreFinished turns the mixed reply into
 * content items, and a reply exactly PageSize long is taken to mean more may follow. A result
 * count row is kept first in the scroll content and shown only while a level filter is active.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class CollectionListView : FilteredSongListView
{
    [SerializeField]
    private SongListResultCountRow countRowPrefab;
    private SongListResultCountRow countRowInstance;

    public Fader NoResults;

    public Text Title;

    public CollectionCover Cover;

    public Text NoResultsText;

    private CollectionAlgorithm algorithm;

    public CollectionDetails Collection { get; private set; }

    public override void ShowMore()
    {
        if (Collection == null)
        {
            return;
        }
        base.ShowMore();
        Cover.Populate(Collection, delegate(bool loaded)
        {
            if (loaded)
            {
                // Smart collections created by the algorithm overload of Show have no Id. They use
                // the algorithm endpoint, with the level range packed into a query dictionary.
                if (Collection.Id != null)
                {
                    CollectionsApi.GetCollectionItems(Collection, Items.Count, PageSize, MinLevel, MaxLevel, ShowMoreFinished);
                }
                else
                {
                    Dictionary<string,object> query = new Dictionary<string,object>();
                    query.Add(CollectionsApi.KeyMinLevel, MinLevel);
                    query.Add(CollectionsApi.KeyMaxLevel, MaxLevel);
                    CollectionsApi.GetSmartCollectionItems(algorithm, Collection, Items.Count, PageSize, query, ShowMoreFinished);
                }
            }
            else
            {
                // If the cover fails to load, no items are requested and paging ends with an empty
                // result.
                ShowItems(null, false);
            }
        });
    }

    private void ShowMoreFinished(List<CollectionSongWithDetailsOrTaskWithDetailsDTO> results)
    {
        if (results == null)
        {
            ShowItems(null, false);
            return;
        }
        List<IContentData> contentItems = new List<IContentData>();
        foreach (CollectionSongWithDetailsOrTaskWithDetailsDTO result in results)
        {
            switch (result.Type)
            {
                case CollectionSongWithDetailsOrTaskWithDetailsDTO.ItemType.Song:
                    contentItems.Add(result.SongDetails);
                    break;
                case CollectionSongWithDetailsOrTaskWithDetailsDTO.ItemType.Task:
                    // Tasks are dropped until the syllabus manager has loaded, and also when
                    // ParseTask returns null.
                    if (SingletonBehaviour<SyllabusManager>.Instance.Loaded)
                    {
                        // Re-parsed with MiniJSON so ParseTask receives the value types MiniJSON
                        // produces rather than Json.NET's.
                        string json = JsonConvert.SerializeObject(result.TaskDetails);
                        Dictionary<string, object> data = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
                        Task task = Task.ParseTask(data, null);
                        if (task != null)
                        {
                            contentItems.Add(task);
                        }
                    }
                    break;
            }
        }
        // The raw result count decides whether more pages exist, so dropped tasks don't end paging
        // early: 20 results with PageSize 20 means ask again, 19 means stop.
        ShowItems(contentItems, results != null && results.Count == PageSize);
        UpdateResultCountRow();
    }

    public void Show(CollectionDetails collection)
    {
        // This is a reference comparison. The same details object keeps the current list, while a
        // new object with identical content reloads.
        if (this.Collection == collection)
        {
            return;
        }
        Title.text = collection.Title;
        Collection = collection;
        Reload();
    }

    public void Show(CollectionAlgorithm algorithm, string title)
    {
        // Smart collections are told apart by title only, so another algorithm with the current
        // title is ignored.
        if (Collection != null && Collection.Title == title)
        {
            return;
        }
        Collection = new CollectionDetails();
        Collection.Title = title;
        Title.text = title;
        this.algorithm = algorithm;
        Reload();
    }

    protected override void ShowNoResults()
    {
        NoResultsText.text = (LevelRange.IsFilterEnabled(MinLevel, MaxLevel) ? "Couldn’t find any songs matching your filter" : "This collection is empty");
        NoResults.Show();
    }

    protected override void HideNoResults()
    {
        NoResults.Hide();
    }

    public override void Reload()
    {
        if (Collection == null)
        {
            return;
        }
        base.Reload();
    }

    public void SetEditMode(bool editMode)
    {
        foreach (ContentListRow item in Items)
        {
            ContentListRow component = item.GetComponent<ContentListRow>();
            if (!(component == null))
            {
                component.IsInEditMode = editMode;
            }
        }
    }

    private void UpdateResultCountRow()
    {
        if (countRowInstance == null)
        {
            countRowInstance = InstantiateExtensions.InstantiateAndPrepare<SongListResultCountRow>(base.ScrollRect.content, countRowPrefab);
            countRowInstance.IsTotalCountShown = false;
        }

        // Moved to the top on every page so it stays above the rows in the scroll content.
        countRowInstance.transform.SetAsFirstSibling();

        if (LevelRange.IsFilterEnabled(MinLevel, MaxLevel))
        {
            countRowInstance.gameObject.SetActive(true);
            countRowInstance.SetFilter(MinLevel, MaxLevel);
        }
        else
        {
            countRowInstance.gameObject.SetActive(false);
        }
    }
}
