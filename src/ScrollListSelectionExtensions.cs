/*
 * Binds a ScrollList to a stream of option states and turns clicks into a stream of selected
 * strings. Each incoming State rebuilds the list, wiring enabled options to a fresh subject and
 * adding disabled options greyed out; Switch keeps only the newest state's selections. An optional
 * clock re-emits the latest state without a selection, so the list is rebuilt with nothing
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// ReSharper disable once CheckNamespace
public static class ScrollListSelectionExtensions {

	public class State
	{
		public readonly string SelectedItem;
		public readonly IList<string> Options;
		public readonly IList<string> DisabledOptions;

		public State(string selectedItem, IList<string> options, IList<string> disabledOptions = null)
		{
			SelectedItem = selectedItem;
			Options = options;
			DisabledOptions = disabledOptions;
		}

		/// <summary>
		/// Used by the invalidation clock to rebuild the same options with no item selected.
		/// </summary>
		public State SelectionlessState()
		{
			return new State(null, Options, DisabledOptions);
		}

		public override string ToString()
		{
			return string.Format("selected: {0}, from: [{1}], [{2}]", SelectedItem, string.Join(", ", Options.ToArray()), DisabledOptions != null ? string.Join(", ", DisabledOptions.ToArray()) : string.Empty);
		}

		/// <summary>
		/// Options and disabled options compare element by element in order; disabled lists match
		/// only if both are null or both equal.
		/// </summary>
		public override bool Equals(object other)
		{
			var that = other as State;
			if (that == null)
			{
				return false;
			}
			var disabledEquals = (DisabledOptions == null && that.DisabledOptions == null) ||
			                     (DisabledOptions != null && that.DisabledOptions != null &&
			                      DisabledOptions.SequenceEqual(that.DisabledOptions));
			return SelectedItem == that.SelectedItem && Options.SequenceEqual(that.Options) && disabledEquals;
		}

		public override int GetHashCode()
		{
			// Adds the selection hash to both list counts, so equal states always hash alike.
			return (SelectedItem != null ? SelectedItem.GetHashCode() : 0) + (Options != null ? Options.Count : 0) + (DisabledOptions != null ? DisabledOptions.Count : 0);
		}
	}

	public static IObservable<string> SelectionFromStates(this ScrollList scrollList, IObservable<State> statesObservable, IObservable<Unit> stateInvalidationClock = null) 
    {
	    var effectiveStates = statesObservable;
		if (stateInvalidationClock != null)
	    {
			// Replay(1) with RefCount shares one upstream subscription and keeps the last state
			// for WithLatestFrom to pair with clock ticks.
			var allStates = effectiveStates.Replay(1).RefCount();
		    var selectionlessStates = stateInvalidationClock.WithLatestFrom(allStates, (u, state) => state.SelectionlessState());
		    effectiveStates = allStates.Merge(selectionlessStates);
	    }
		return effectiveStates
	        .Select(scrollList.RefreshScrollList)
	        .Switch();
	}

	private static IObservable<string> RefreshScrollList(this ScrollList scrollList, State state)
	{
	    // Seeded with the current selection so DistinctUntilChanged ignores a click on the already
	    // selected option.
	    var selectionSubject = new BehaviorSubject<string>(state.SelectedItem);
		// ToDictionary throws on duplicate option strings.
		scrollList.PopulateList(state.Options.ToDictionary(x => x, x => (Action) (() => selectionSubject.OnNext((string) x))), state.SelectedItem);
	    if (state.DisabledOptions != null)
	    {
	        foreach (var disabledOption in state.DisabledOptions) 
            {
	            // A null item is skipped, leaving that disabled option without the greyed styling.
	            var item = scrollList.AddItem(disabledOption, null);
	            if (item != null)
	            {
	                item.emptyGraphic.enabled = false;
	                item.button.interactable = false;
	                item.image.enabled = false;
	                item.text.color = Colors.Grey6;
	            }
	        }
	    }
		// Skip(1) drops the seeded value, so only changes made by clicks are emitted.
		return selectionSubject
	        .DistinctUntilChanged()
	        .Skip(1);
	}
}
