/*
 * Turns a dot into a touchable note. A pointer entering, leaving or pressing calls PlayNote, which
 * reports the string's MIDI note plus MidiNoteOffset through StringController.NotifyStringPlayed
 * and grows the dot from scaleAmount to full size. Initialize supplies the mode, color and owning
 * string, and only a Playable dot with a string reports anything. Enabling forces the grow
 * animation past the mode and animating checks. Disabling clears the mode, string and scale, so a
 * reused dot waits for Initialize again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NoteController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    public enum Mode
    {
        Invalid,
        Playable,
        Unplayable,
    }

    [SerializeField]
    private float scaleAmount = 0.1f;
    [SerializeField]
    private Image dotImage;
    [SerializeField]
    private Image dotShadowImage;

    private StringController stringController;
    /// <summary>
    /// Read once in Awake from the laid-out dot so that Initialize can restore its original size.
    /// </summary>
    private float dotSingleWidth;
    private float dotSingleHeight;
    private Mode mode;
    private IEnumerator playRoutine;
    private bool animating;

    public int MidiNoteOffset { get; set; }

    private void Awake()
    {
        mode = Mode.Invalid;
        dotSingleWidth = this.dotImage.rectTransform.rect.width;
        dotSingleHeight = this.dotImage.rectTransform.rect.height;
        transform.localScale = Vector3.one * scaleAmount;
    }

    private void OnDisable()
    {
        mode = Mode.Invalid;
        animating = false;
        transform.localScale = Vector3.one * scaleAmount;
        stringController = null;
    }

    private void OnEnable()
    {
        transform.localScale = Vector3.one * scaleAmount;
        PlayNote(true);
    }

    public void Initialize(Color color, Mode mode, StringController stringController)
    {
        this.mode = mode;
        this.stringController = stringController;
        dotImage.rectTransform.SetWidth(dotSingleWidth);
        dotImage.rectTransform.SetHeight(dotSingleHeight);
        SetColor(color);
        transform.localScale = Vector3.one * scaleAmount;
    }

    public void SetColor(Color color)
    {
        dotImage.color = color;
    }

    public void OnPointerEnter(PointerEventData data)
    {
        PlayNote();
    }

    public void OnPointerExit(PointerEventData data)
    {
        PlayNote();
    }

    public void OnPointerDown(PointerEventData data)
    {
        PlayNote();
    }

    private void PlayNote(bool forcePlay = false)
    {
        // A forced play counts only while the object itself is active; otherwise pointer events
        // need Playable mode and no running animation.
        forcePlay = forcePlay && gameObject.activeSelf;

        if (!forcePlay)
        {
            if (mode != Mode.Playable || animating)
            {
                return;
            }
        }

        if (mode == Mode.Playable && stringController != null)
        {
            StringController.NotifyStringPlayed(stringController.MidiNoteIndex, MidiNoteOffset);
        }

        playRoutine = ScaleRoutine();
        StartCoroutine(playRoutine);
    }

    IEnumerator ScaleRoutine()
    {
        yield return null; // wait for a frame.

        animating = true;

        Vector3 startScale = Vector3.one * scaleAmount;
        Vector3 endScale = Vector3.one;

        float i = 0;
        while (i < 1.0f)
        {
            // At 60 fps smoothDeltaTime is about 0.0167, so i rises by about 0.05 a frame and the
            // growth takes about 20 frames, a third of a second.
            i += Time.smoothDeltaTime * 3f;
            i = Mathf.Clamp(i, 0, 1);
            var scale = Vector3.Lerp(startScale, endScale, i);
            this.transform.localScale = scale;
            yield return null;
        }

        animating = false;
        this.transform.localScale = Vector3.one;
    }
}
