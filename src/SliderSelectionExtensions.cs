using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public static class SliderSelectionExtensions {

	public struct State<T>
	{
		public readonly T SelectedItem;
		public readonly IList<T> Options;

		public State(T selectedItem, IList<T> options)
		{
			SelectedItem = selectedItem;
			Options = options;
		}

		public override string ToString()
		{ 
			return string.Format("selected: {0}, from: [{1}]", SelectedItem, string.Join(", ", Options.Select(x => x.ToString()).ToArray()));
		}
	}

	/// <summary>
	/// Each new state reconfigures the slider. Switch drops the previous state's stream, so only
	/// changes against the latest options are emitted.
	/// </summary>
	public static IObservable<T> SelectionFromStates<T>(this Slider slider, IObservable<State<T>> statesObservable) 
		where T : IEquatable<T>
	{
		return statesObservable
			.Select(state => RefreshSlider(slider, state))
			.Switch();
	}

	static IObservable<T> RefreshSlider<T>(Slider slider, State<T> state) where T : IEquatable<T>
	{
		//NOTE copy state 
		var options = state.Options; 
		var selectedItem = state.SelectedItem;

		//we predict the results from slider change. From the prediciton, any change 
		//will be passed along to the changed value, which may be restricted by attached data-model
		slider.wholeNumbers = true;
		slider.minValue = 0;
		// The slider range is the option indices. For example, 4 options give 0 to 3.
		slider.maxValue = options.Count - 1;
		slider.value = options.IndexOf(selectedItem);
		// StartWith, DistinctUntilChanged and Skip(1) emit only options that differ from the
		// state's selection, never the initial selection itself.
		return slider.ObserveEveryValueChanged(x => x.value, FrameCountType.Update, false)
			.Select(x => options[(int)slider.value])
			.StartWith(selectedItem)
			.DistinctUntilChanged()
			.Skip(1);
	}
}
