/*
 * Shows a tempo dial for one AudioSyncLine and reports the chosen tempo when the user clicks
 * outside the popup. SetTempo sets the starting value and baseline. Each rotation updates the dial
 * graphic, the sync line and a caller-supplied callback. The outside click hands the final tempo
 * and a changed flag to the injected close callback before destroying the popup.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TempoPopup : MonoBehaviour
{
    // Private Fields
    private GameObject dialBg;
    private GameObject outsideClickDetector;
    private float originalTempo;

	private float _tempo;
    public float tempo
	{
		get { return _tempo; }
		set 
		{ 
			// Rounded, then clamped to 20–480, and the label is refreshed; e.g. 19.6 becomes 20
			// and 500 becomes 480.
			_tempo = Mathf.Clamp(Mathf.Round(value), 20F, 480F);
			ChangeTempoText((int)_tempo);
		}
	}

	private bool _isTempoChanged;

    private AudioSyncLine syncLine;

    // Cached references for dependancy injection
    private Action<float, bool, AudioSyncLine> closeTempoPopupCallback;

    // Public Properties
    public static TempoPopup Instance { get; private set; }

    // Public Methods
    public void InjectDependencies(AudioSyncLine syncLine, 
        Action<float, bool, AudioSyncLine> closeTempoPopupCallback)
    {
        this.syncLine = syncLine;
        this.closeTempoPopupCallback = closeTempoPopupCallback;
    }

    private void Awake()
    {
        // The static Instance always points at the most recently awakened popup.
        Instance = this;
        dialBg = transform.Find("DialBg").gameObject;
        outsideClickDetector = transform.Find("OutsideClickDetector").gameObject;
        AddEventTriggers();
    }

    public void SetPopupPointerDirection(UxGameUtils.PopupPointingDirection pointerDirection)
    {
        GameObject pointer = transform.Find("PopupPointer").gameObject;
        Vector2 ownSize = gameObject.GetComponent<RectTransform>().sizeDelta;

        switch (pointerDirection)
        {
            case UxGameUtils.PopupPointingDirection.LEFT:
                pointer.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(22f, 0);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                break;

            // DOWN centres the pointer on the bottom edge and turns it 90 degrees; for a 200 by
            // 100 popup it sits at (100, -28). Any other direction uses the LEFT placement.
            case UxGameUtils.PopupPointingDirection.DOWN:
                pointer.transform.GetComponent<RectTransform>().anchoredPosition =
                    new Vector2(ownSize.x/2, -ownSize.y/2 + 22f);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
                break;

            default:
                pointer.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(22f, 0);
                pointer.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                break;
        }
    }

    
    public void SetTempo(float tempo)
    {
        this.tempo = tempo;
        // Stores the given value as the baseline that RotateDial compares against to set the
        // changed flag.
        originalTempo = tempo;
    }
    
    private void ChangeTempoText(int tempo)
    {
        transform.Find("DialCenter/TempoText").GetComponent<Text>().text = tempo.ToString();
    }

    private void AddEventTriggers()
    {
        EventTriggerHelper.AddEventTrigger(outsideClickDetector, EventTriggerType.PointerClick, HandleOutsideOnClick);
    }

    // Event Handlers
    private void HandleOutsideOnClick()
    {
        // Hands back the current tempo and whether it differs from the SetTempo baseline, then
        // removes the popup.
        closeTempoPopupCallback(_tempo, _isTempoChanged, syncLine);
        Destroy(gameObject);
    }

    public void RotateDial(float diff, Action<float> setDialCallback)
    {
        // The getter returns the rounded value, so a diff smaller than 0.5 never moves the tempo;
        // 120 plus 0.4 rounds back to 120.
        tempo += diff;

        _isTempoChanged = originalTempo != tempo;

        // Any rotation updates the dial graphic, syncLine and setDialCallback, including a return
        // to the original tempo.
        if (diff != 0F)
        {
            dialBg.transform.Rotate(Vector3.back, diff);
            syncLine.Tempo = tempo;
            setDialCallback(tempo);
        }
    }
}
