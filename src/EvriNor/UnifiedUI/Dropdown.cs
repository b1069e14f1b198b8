using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine.UI;

namespace EvriNor.UnifiedUI
{
    /// <summary>
    /// Contains logic for updating a Dropdown (using a UI.Slider instead)
    /// based the emitted values from a data stream.
    /// </summary>
    public static class Dropdown
    {
        /// <summary>
        /// Set up a data stream for updating a UI.Slider for selecting options
        /// based on the emitted <see cref="DropdownState{T}"/> values from the provided Observable.
        /// </summary>
        public static IObservable<T> SelectionFromStates<T>(
            this Slider slider,
            IObservable<DropdownState<T>> states) where T : IEquatable<T>
        {
            // Switch drops the listener on the previous slider setup whenever a new state arrives,
            // so only the latest state's options turn slider moves into items.
            return states
                .Select(state => RefreshSlider(slider, state))
                .Switch();
        }

        /// <summary>
        /// Update a UI.Slider based on a <see cref="DropdownState{T}"/> value,
        /// emitting a new value any time the selected value is changed by the user.
        /// </summary>
        private static IObservable<T> RefreshSlider<T>(
            Slider slider,
            DropdownState<T> state) where T : IEquatable<T>
        {
            slider.wholeNumbers = true;
            slider.minValue = 0;
            // Whole-number steps from 0 to Count - 1 make the slider value an index into Options.
            // For example, 4 options give the range 0 to 3.
            slider.maxValue = state.Options.Count - 1;
            // IndexOf gives -1 when SelectedItem is not in Options, and the slider clamps that to
            // 0.
            slider.value = state.Options.IndexOf(state.SelectedItem);

            // Seeding with SelectedItem and then skipping it means the value set above is not
            // echoed back, so only user changes emit. If SelectedItem was absent, the clamped
            // index maps to another item, which emits at once.
            return slider
                .ObserveEveryValueChanged(s => s.value)
                .Select(index => state.Options[(int)slider.value])
                .StartWith(state.SelectedItem)
                .DistinctUntilChanged()
                .Skip(1);
        }

        /// <summary>
        /// The state of a <see cref="Dropdown"/>.
        /// </summary>
        public struct DropdownState<T>
        {
            /// <summary>
            /// The currently selected dropdown item.
            /// </summary>
            public readonly T SelectedItem;

            /// <summary>
            /// All dropdown options presented to the user.
            /// </summary>
            public readonly IList<T> Options;

            /// <summary>
            /// Create value-type for holding the state of a <see cref="Dropdown"/>.
            /// </summary>
            public DropdownState(T selectedItem, IList<T> options)
            {
                SelectedItem = selectedItem;
                Options = options;
            }

            /// <summary>
            /// Pretty string representation. Useful for debugging.
            /// </summary>
            public override string ToString()
            {
                return $"selected: {SelectedItem}, from: [{string.Join(", ", Options.Select(po => po.ToString()).ToArray())}]";
            }
        }
    }
}
