/*
 * Lists the songs and syllabus tasks of one collection, either a stored collection fetched by id
 * or an algorithm-driven list known only by its title. Show sets the collection and reloads.
 * ShowMore first populates the cover and, when the cover's callback allows, requests the next page
 * from the current item count using the level filter. Results are turned into song list items and
 * shown with a flag saying whether another page may exist. While a level filter is active, a
 * result-count row is kept at the top of the list.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class CollectionListView : FilteredSongListView
{
    public Fader NoResults;
    public Text Title;
    public CollectionCover Cover;
    public Text NoResultsText;

    [SerializeField] SongListResultCountRow countRowPrefab;
    SongListResultCountRow countRowInstance;

    CollectionAlgorithm algorithm;

    public CollectionData Collection { get; private set; }

    public override void ShowMore()
    {
        if (Collection == null)
        {
            return;
        }

        base.ShowMore();

        Cover.Populate(Collection, isTriggeringFromShowMore =>
        {
            if (isTriggeringFromShowMore)
            {
                // Null leaves licensing unfiltered; false is sent when the licensed-song feature
                // is unavailable.
                bool? includeOnlyLicensed = null;

                if (!SongDataManager.IsLicensedSongFeatureAvailable())
                {
                    includeOnlyLicensed = false;
                }

                // Algorithm lists built by Show(algo, title) set no Id, so they fetch with the
                // algorithm and a filter dictionary instead.
                if (Collection.Id != null)
                {
                    CollectionApi.GetCollectionItems(Collection, Items.Count, PageSize, MinLevel, MaxLevel, includeOnlyLicensed, ShowMoreFinished);
                }
                else
                {
                    var filters = new Dictionary<string, object>();
                    filters.Add(CollectionApi.KeyMinLevel, MinLevel);
                    filters.Add(CollectionApi.KeyMaxLevel, MaxLevel);
                    filters.Add(CollectionApi.KeyIsLicensed, includeOnlyLicensed);
                    CollectionApi.GetAlgorithmItems(algorithm, Collection, Items.Count, PageSize, filters, ShowMoreFinished);
                }
            }
            else
            {
                ShowItems(null,false);
            }
        });
    }

    void ShowMoreFinished(List<CollectionContentItem> list)
    {
        if (list == null)
        {
            ShowItems(null,false);
            return;
        }

        var songList = new List<SongListItem>();
        foreach (var item in list)
        {
            switch (item.Type)
            {
            case CollectionContentItem.ItemType.Song:
                songList.Add(item.SongDetails);
                break;
            case CollectionContentItem.ItemType.Task:
                // Tasks are dropped while the syllabus is not loaded.
                if (SingletonBehaviour<SyllabusManager>.Instance.Loaded)
                {
                    // Round-trips the Newtonsoft dictionary through a JSON string into a MiniJSON
                    // dictionary, the form that SyllabusTask.FromDictionary reads.
                    var taskString = JsonConvert.SerializeObject(item.TaskDetails);
                    var taskDictionary = Json.Deserialize(taskString) as Dictionary<string, object>;
                    var task = SyllabusTask.FromDictionary(taskDictionary, null);
                    if (task != null)
                    {
                        songList.Add(task);
                    }
                }

                break;
            }
        }

        // Another page is assumed when the server returned a full page, counted before any tasks
        // were dropped: with PageSize 20, 20 items gives true even if some tasks were skipped,
        // while 13 items gives false.
        ShowItems(songList, list.Count == PageSize);
        UpdateResultCountRow();
    }

    public void Show(CollectionData collection)
    {
        // Compares references, so showing the same object again does not reload.
        if (Collection == collection)
        {
            return;
        }

        Title.text = collection.Title;
        Collection = collection;
        Reload();
    }

    public void Show(CollectionAlgorithm algo, string title)
    {
        // Only the title is compared, so another algorithm under the same title does not reload.
        if (Collection != null && Collection.Title == title)
        {
            return;
        }

        Collection = new CollectionData();
        Collection.Title = title;
        Title.text = title;
        algorithm = algo;
        Reload();
    }

    protected override void ShowNoResults()
    {
        NoResultsText.text = LevelRange.IsFilterEnabled(MinLevel, MaxLevel) ? "Couldn’t find any songs matching your filter" : "This collection is empty";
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

    public void SetEditMode(bool on)
    {
        foreach (ContentListRow item in Items)
        {
            var editableSongListRow = item.GetComponent<ContentListRow>();

            if (editableSongListRow != null)
            {
                editableSongListRow.IsInEditMode = on;
            }
        }
    }

    void UpdateResultCountRow()
    {
        if (countRowInstance == null)
        {
            countRowInstance = PrefabInstantiation.InstantiateAndPrepare<SongListResultCountRow>(ScrollRect.content, countRowPrefab, false, null);
            countRowInstance.IsTotalCountShown = false;
        }

        // Kept as the first child after each page so it stays above the rows.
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

    void OnDisable()
    {
        // Both handlers toggle, so the notification state depends on enable and disable calls
        // alternating.
        FrameBoundNotificationManager.ToggleFrameBoundNotifications();
    }

    void OnEnable()
    {
        FrameBoundNotificationManager.ToggleFrameBoundNotifications();
    }
}
