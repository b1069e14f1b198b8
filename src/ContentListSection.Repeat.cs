/*
 * Shows up to five content rows under a header, followed by a show-more row that carries the
 * remaining count. OnEnable collects the ContentListRow children already under this object as a
 * reusable pool. PopulateRow fills and activates them in order, and Clear hides them all and
 * resets the fill position. Setting IsLoading notifies the registered observer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContentListSection : MonoBehaviour, ILoadableContent
{
    private const int MaxObjects = 5;

    [SerializeField] private SongListHeader songListHeader;
    [SerializeField] private ShowMoreRow showMoreRow;
    
    private List<ContentListRow> contents;

    private int noOfObjects;
    private bool isLoadingBackingField;
    public bool IsLoading 
    {
        get
        {
            return isLoadingBackingField;
        }
        set
        { 
            // Every assignment fires the callback, for true as well as false, even when the value
            // does not change.
            isLoadingBackingField = value;            
            if (OnLoadedCallback != null)
            {
                OnLoadedCallback(this);
            }
        }
    }

    public Action<ILoadableContent> OnLoadedCallback { get; set; } //Observer Pattern

    public string HeaderText
    {
        set
        {
            songListHeader.Text = value;
        }
    }

    public string ShowMoreText
    {
        set
        {
            this.showMoreRow.CustomLabel = value;
        }
    }

    public int TotalCount
    {
        set
        {
            if (value > 0)
            {
                this.showMoreRow.gameObject.SetActive(true);
                this.showMoreRow.NoOfRemainingRows = value;
            }
            else
            {
                this.showMoreRow.gameObject.SetActive(false);
            }
        }
    }

    public Action ShowMoreCallback
    {
        // Each assignment adds another listener rather than replacing the last, so setting it
        // twice runs both actions on one click.
        set { showMoreRow.GetComponent<Button>().onClick.AddListener(() => value()); }
    }
    
    public void AddRow(Transform rowTransform)
    {
        rowTransform.SetParent(transform);
        // Keeps the show-more row after any row added here.
        showMoreRow.transform.SetAsLastSibling();
    }
    
    public ContentListRow PopulateRow(ContentRowData dataForRow)
    {
        // Returns null once five rows are filled or the pool runs out; for example, with three
        // pooled rows the fourth call returns null.
        if (noOfObjects == MaxObjects || noOfObjects >= contents.Count) // ignore extra entries
            return null;

        var contentListRow = contents[noOfObjects];
        contentListRow.Initialize(dataForRow);
        contentListRow.gameObject.SetActive(true);

        noOfObjects++;

        // After Clear, the header reappears only with the first filled row.
        if (!this.songListHeader.gameObject.activeSelf)
        {
            this.songListHeader.gameObject.SetActive(true);
        }

        return contentListRow;
    }
    
    public void Clear()
    {
        noOfObjects = 0;
        this.songListHeader.gameObject.SetActive(false);

        foreach (var contentListRow in contents)
        {
            contentListRow.gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (contents == null)
        {
            contents = new List<ContentListRow>();
        }
        // Rebuilt on every enable so the pool matches the current children. Rows added later by
        // AddRow join it only at the next enable, and only if they carry a ContentListRow.
        contents.Clear();

        for( var i = 0; i < transform.childCount; ++i )
        {
            var child = transform.GetChild(i).GetComponent<ContentListRow>();

            if (child != null)
            {
                contents.Add(child);
            }
        }
    }
}
