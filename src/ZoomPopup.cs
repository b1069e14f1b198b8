/*
 * Popup with a zoom slider that forwards to TabEditorCanvas.Instance. Each value change zooms and
 * redraws, and the end of a drag sends the finishing call. Awake publishes this popup as the
 * static Instance, which any popup that awakens later replaces.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ZoomPopup : PositionedPopup
{
	// ------------------------------------------------------------------------
	// PRIVATE MEMBERS
	// ------------------------------------------------------------------------
	#pragma warning disable 0649
	[SerializeField]
	private Slider zoomSlider;
	#pragma warning restore 0649

	// ------------------------------------------------------------------------
	// PUBLIC PROPERTIES
	// ------------------------------------------------------------------------
	public static ZoomPopup Instance { get; private set; }

	// ------------------------------------------------------------------------
	// PUBLIC METHODS
	// ------------------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		pointerXOffset = 80f;
		Instance = this;
		AddEventTriggers();
	}

	public void OnSliderValueChanged(float value)
	{
		TabEditorCanvas.Instance.ZoomWithSliderAndRedrawNotationObject(value);
	}

	public void OnSliderValueChangeEnded()
	{
		TabEditorCanvas.Instance.ZoomWithSliderAndRedrawNotationObjectEnded();
	}
	
	// ------------------------------------------------------------------------
	// PRIVATE METHODS
	// ------------------------------------------------------------------------
	private void AddEventTriggers()
	{
		// EndDrag fires only after a drag on the slider, so a click that never starts a drag does
		// not send the ended call.
		EventTriggerHelper.AddEventTrigger(zoomSlider.gameObject, EventTriggerType.EndDrag, OnSliderValueChangeEnded);
	}
}
