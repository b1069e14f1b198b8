using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BarGraphView<T, U> : MonoBehaviour
	where T : BarGraphBar
	where U : BarGraphLabel
{
	public Text GraphHeader;
	public U GraphLabelProto;
	public T GraphBarProto;

	protected Pool<U> labelPool;
	protected Pool<T> barPool;

	protected List<U> labelList;
	protected List<T> barList;

	protected float barMaxheight;

    public int BarCount { get { return barList.Count; } }

	/// <summary>
	/// The prototypes stay in the scene as templates: their parent becomes the parent of every copy
	/// and their height fixes the full-scale bar.
	/// </summary>
	protected virtual void Awake () {
		//Init lists
		labelPool = new Pool<U>(CreateLabel, 0, 0);
		barPool = new Pool<T>(CreateBar, 0, 0);
		labelList = new List<U>();
		barList = new List<T>();

		//Find max bar height
		barMaxheight = GraphBarProto.GetBarHeight();

		//Deactivate first instance of label and bar
		GraphLabelProto.gameObject.SetActive(false);
		GraphBarProto.gameObject.SetActive(false);
	}

	protected U CreateLabel() {
		return InstantiateExtensions.InstantiateAndPrepare(GraphLabelProto.transform.parent, GraphLabelProto, true);
	}

	protected T CreateBar() {
		return InstantiateExtensions.InstantiateAndPrepare(GraphBarProto.transform.parent, GraphBarProto, true);
	}

	/// <summary>
	/// Clears any previous graph before building, so calling it repeatedly reuses pooled objects
	/// instead of stacking bars.
	/// </summary>
	public virtual void SetupGraph(string graphHeader, string [] labelTexts, float[] barValues, Color[] barColors = null) {
		//Need to delete all labels and bars first
		if (barList != null) {
			DestroyGraph();
		}

		//Create new labels and bars
		for (int i=0; i<labelTexts.Length; i++) {
			labelList.Add(labelPool.Get());
			labelList[i].gameObject.SetActive(true);
			labelList[i].transform.SetAsLastSibling();
		}
		
		for (int i=0; i<barValues.Length; i++) {
			barList.Add(barPool.Get());
			barList[i].gameObject.SetActive(true);
			barList[i].transform.SetAsLastSibling();
		}
		
		//Set Header
		if (GraphHeader != null) {
			GraphHeader.text = graphHeader;
		}
		
		//Set labels
		UpdateLabelTexts(labelTexts);
		
		//Set Bars
		UpdateBarValues(barValues, false);
		
		//Set Bar Colors
		if(barColors != null) {
			UpdateBarColors(barColors);
		}
	}
	
	// Updates the labels associated with the bars
	public void UpdateLabelTexts(string [] labelTexts) {
		// A length mismatch leaves every label unchanged rather than updating only some.
		if (labelTexts.Length != labelList.Count) {
			return;
		}
		for ( int i=0 ; i<labelList.Count ; i++ ) {
			labelList[i].SetLabelText(labelTexts[i]);
		}
	}
	
	// Updates the bars according to the new values passed in
	public void UpdateBarValues(float [] barValues, bool animate = true) {
		for ( int i=0 ; i<barList.Count ; i++ ) {
			if (i < barValues.Length) {
				float normHeight = Mathf.Clamp(barValues[i], 0, 1);
				barList[i].SetBarValue(normHeight * barMaxheight, animate);
			} else {
				barList[i].SetBarValue(0, animate);
			}
		}
	}
	
	public void UpdateBarColors(UnityEngine.Color [] colors) {
		// As with labels, a colour array of the wrong length is ignored as a whole.
		if (colors.Length != barList.Count) {
			return;
		}
		for (int i=0; i<barList.Count; i++) {
			barList[i].SetBarColor(colors[i]);
		}
	}
	
	// Destroys the graph
	public void DestroyGraph () {
		//Delete all bars
		foreach (T bar in barList) {
			bar.gameObject.SetActive(false);
			barPool.Return(bar);
		}
		barList.Clear();

		//Delate all labels
		foreach (U label in labelList) {
			label.gameObject.SetActive(false);
			labelPool.Return(label);
		}
		labelList.Clear();
	}
}

public class BarGraphView : BarGraphView<BarGraphBar, BarGraphLabel>
{
}
