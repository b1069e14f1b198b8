using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;


namespace EvriNor.UnifiedUI
{
    /// <summary>
    /// Contains logic for updating a ScrollList
    /// based the emitted values from a data stream.
    /// </summary>
    public static class SingleScrollList
    {
        /// <summary>
        /// Set up a data stream for updating a ScrollList
        /// based on the emitted <see cref="ScrollListState"/> values from the provided Observables.
        /// </summary>
        /// <remarks>
        /// Since <see cref="ScrollList"/> is not a UnityEngine.UI.Selectable
        /// we need force it to update from outside its class.
        /// </remarks>
        public static IObservable<string> SelectionFromStates(
            this ScrollList scrollList,
            IObservable<ScrollListState> states,
            IObservable<Unit> refreshSignal = null)
        {
            var selectionFromState = states;
            if (refreshSignal != null)
            {
                // Replay(1).RefCount shares one subscription to states between the merge and
                // WithLatestFrom. It also hands WithLatestFrom the latest state, so a refresh can
                // resample it. A refresh signal that comes before any state is dropped.
                var refCountedSelectionFromState = states.Replay(1).RefCount();
                var sampledByRefreshSignal = refreshSignal
                    .WithLatestFrom(refCountedSelectionFromState, (_, state) => state.Refresh());
                selectionFromState = Observable.Merge(refCountedSelectionFromState, sampledByRefreshSignal);
            }

            // Switch keeps only the click subject of the most recent population, so clicks in an
            // older list setup are not emitted.
            return selectionFromState
                .Select(state => scrollList.RefreshScrollList(state))
                .Switch();
        }

        /// <summary>
        /// Update a ScrollList based on a tuple holding all
        /// options, items and the selected item. Emitting the
        /// selected value any time the list is changed.
        /// </summary>
        private static IObservable<string> RefreshScrollList(this ScrollList scrollList, ScrollListState state)
        {
            // Seeded with the current selection, so DistinctUntilChanged also suppresses a click
            // on the item that is already selected.
            var selection = new BehaviorSubject<string>(state.SelectedItem);
            // First param of each item is the label. The second param is the function to invoke when the
            // item is clicked. For now, we just emit the label of the selected item to the output Observable.
            scrollList.PopulateList(state.Options.ToDictionary(Identity, _ => (Action) (() => selection.OnNext(_))), state.SelectedItem);

            if (state.DisabledOptions != null)
            {
                foreach (string disabledOption in state.DisabledOptions)
                {
                    // Disabled items are appended after the enabled options. A null result from
                    // AddItem is skipped.
                    ScrollListItem disabledListItem = scrollList.AddItem(disabledOption, null);
                    if (disabledListItem != null)
                    {
                        disabledListItem.button.interactable = false;
                        disabledListItem.image.enabled = false;
                        disabledListItem.text.color = Colors.Grey6;
                    }
                }
            }

            // Skip(1) because we want to ignore the initial value
            // of the subject (we just set it in PopulateList), instead we
            // want to emit the first input from the list (and repeat after every change).
            // The _whole point_ of this method is to emit events when the list is changed.
            return selection.DistinctUntilChanged().Skip(1);
        }

        /// <summary>
        /// Used as the ToDictionary key selector, so each label is its own key.
        /// </summary>
        private static string Identity(string label)
        {
            return label;
        }

        /// <summary>
        /// The state of a <see cref="ScrollList"/>.
        /// The selected item should be found in the collection of options.
        /// </summary>
        public class ScrollListState
        {
            /// <summary>
            /// The currently selected (or highlighted) dropdown item.
            /// </summary>
            public readonly string SelectedItem;

            /// <summary>
            /// All dropdown options presented to the user.
            /// </summary>
            public readonly IList<string> Options;

            /// <summary>
            /// All options that shouldn't be presented to the user.
            /// These will be rendered as not interactable.
            /// Is intended to be used to allow the next song/exercise,
            /// but keeping all the items in the same position.
            /// </summary>
            public readonly IList<string> DisabledOptions;

            /// <summary>
            /// Create an object holding the state of a <see cref="ScrollList"/>.
            /// </summary>
            public ScrollListState(string selectedItem, IList<string> options, IList<string> disabledOptions = null)
            {
                SelectedItem = selectedItem;
                Options = options;
                DisabledOptions = disabledOptions;
            }

            public ScrollListState Refresh()
            {
                // With a null selection, the refreshed state is not Equal to a state that had a
                // selection.
                return new ScrollListState(null, Options, DisabledOptions);
            }

            /// <summary>
            /// Pretty string representation. Useful for debugging.
            /// </summary>
            public override string ToString()
            {
                return $"selected: {SelectedItem}, from: [{string.Join(", ", Options.ToArray())}], [{(DisabledOptions != null ? string.Join(", ", DisabledOptions.ToArray()) : string.Empty)}]";
            }

            /// <summary>
            /// Override equals.
            /// </summary>
            public override bool Equals(object obj)
            {
                ScrollListState item = obj as ScrollListState;
                if (item == null)
                {
                    return false;
                }

                bool disabledOptionsAreEquals =
                    (DisabledOptions == null && item.DisabledOptions == null)
                    || (DisabledOptions != null && item.DisabledOptions != null && DisabledOptions.SequenceEqual(item.DisabledOptions));

                // String == compares by value. Options are compared element by element in order.
                return SelectedItem == item.SelectedItem
                    && Options.SequenceEqual(item.Options)
                    && disabledOptionsAreEquals;
            }

            public override int GetHashCode()
            {
                // The hash uses list counts rather than contents. States that are Equal still hash
                // equally, and lists of the same size share a hash.
                return (SelectedItem == null ? 0 : SelectedItem.GetHashCode())
                    + (Options == null ? 0 : Options.Count)
                    + (DisabledOptions == null ? 0 : DisabledOptions.Count);
            }
        }
    }
}
