/*
 * Keeps the row views for a list of models, reusing row objects through a pool that creates new
 * rows under the scroll content on demand. AddItems takes a row for each model, activates and
 * initializes it, places it at the front or end in both the hierarchy and Items, then shows or
 * hides the no-results view. Clear deactivates and returns every row and scrolls back to the top.
 * Awake creates Items and the pool, so it must run before any other member is used.
 */
using System;
using System.Collections.Generic;
using Analyzer.Presentation.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

// ReSharper disable once CheckNamespace
public abstract class PooledListView<TView, TModel> : MonoBehaviour where TView : PagedListRow<TModel> {
    public ScrollRect ScrollRect;
    public TView RowPrefab;
    /// <summary>
    /// Called after each row is initialized and placed, giving outside code the row and its model.
    /// </summary>
    public Action<TView, TModel> OnRowInitialized;

    protected List<TView> Items { get; private set; }
    protected ObjectPool<TView> ItemPool { get; private set; }

    protected virtual void Awake() {
        Items = new List<TView>();
        ItemPool = new ObjectPool<TView>(CreateRow, 0);
    }

    private TView CreateRow() { return ScrollRect.content.InstantiateAndPrepare(RowPrefab); }

    /// <summary>
    /// Overrides may return null, which makes AddItems skip that model.
    /// </summary>
    protected virtual TView GetItem(TModel model) { return ItemPool.Get(); }

    protected virtual void Clear() {
        foreach(var item in Items) {
            item.gameObject.SetActive(false);
            ItemPool.Return(item);
        }

        Items.Clear();
        // In a ScrollRect, 1 is the top of the content.
        ScrollRect.verticalNormalizedPosition = 1;
    }

    public void AddItems(List<TModel> models, bool addToFront = false) {
        if (this == null) return;

        foreach(var model in models) {
            var item = GetItem(model);
            if (item == null) continue;

            item.gameObject.SetActive(true);
            item.Initialize(model);

            if (addToFront) {
                item.transform.SetAsFirstSibling();
                Items.Insert(0, item);
            }
            else {
                item.transform.SetAsLastSibling();
                Items.Add(item);
            }

            if (OnRowInitialized != null) OnRowInitialized(item, model);
        }

        // Uses the total row count, so adding an empty list to existing rows still hides the
        // no-results view.
        ToggleNoResults(Items.Count == 0);
    }

    protected void ToggleNoResults(bool state) {
        if (state) ShowNoResults();
        else HideNoResults();
    }

    protected abstract void ShowNoResults();
    protected abstract void HideNoResults();
}
