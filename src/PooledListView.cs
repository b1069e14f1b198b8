/*
 * Displays models as pooled rows under a scroll view's content, and the pool builds rows on demand
 * through the injected container. Adding a batch activates, initializes and orders each row, then
 * toggles the subclass's empty-state display; Clear deactivates and returns every row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public abstract class PooledListView<TView, TModel> : MonoBehaviour
where TView : PooledListRow<TModel>
{
	protected List<TView> Items { get; private set; }
	protected Pool<TView> ItemPool { get; private set; }

	[Inject]
	public void InjectDependencies(DiContainer dContainer)
	{
		// CreateRow hands this container to the instantiation of each new row.
		diContainer = dContainer;
	}

	public ScrollRect ScrollRect;
	public TView RowPrefab;

	public Action<TView, TModel> OnRowInitialized;

	private DiContainer diContainer;

	protected abstract void ShowNoResults();
	protected abstract void HideNoResults();

	protected virtual void Awake()
	{
		Items = new List<TView>();
		ItemPool = new Pool<TView>(CreateRow, 0, 0);
	}

	private TView CreateRow()
	{
		return InstantiateExtensions.InstantiateAndPrepare(ScrollRect.content, RowPrefab, false, diContainer);
	}

	protected virtual void Clear()
	{
		foreach (TView item in Items)
		{
			item.gameObject.SetActive(false);
			ItemPool.Return(item);
		}

		Items.Clear();

		ScrollRect.verticalNormalizedPosition = 1;
	}

	public void AddItems(List<TModel> models, bool insertAtTop = false)
	{
		// Returns early once the component has been destroyed, because Unity's overloaded equality
		// then makes it compare equal to null.
		if (this == null)
		{
			return;
		}

		foreach (TModel model in models)
		{
			TView view = ItemPool.Get();
			if (view == null)
			{
				continue;
			}

			view.gameObject.SetActive(true);
			view.Initialize(model);

			if (insertAtTop)
			{
				// Each model in turn becomes the first sibling, so a batch inserted at the top
				// ends up in reverse order.
				view.transform.SetAsFirstSibling();
				Items.Insert(0, view);
			}
			else
			{
				view.transform.SetAsLastSibling();
				Items.Add(view);
			}

			if (OnRowInitialized != null)
			{
				OnRowInitialized.Invoke(view, model);
			}
		}

		ToggleNoResults(Items.Count == 0);
	}

	protected void ToggleNoResults(bool toggle)
	{
		if (toggle)
		{
			ShowNoResults();
		}
		else
		{
			HideNoResults();
		}
	}
}
