/*
 * Shows one finger dot on a chord diagram and grows it from a small scale to full size as
 * feedback. Initialize supplies the color, the mode and the owning string. Pointer enter, exit and
 * down all call PlayNote. For a Playable note with a string, PlayNote reports the string's
 * MidiNoteIndex and this note's MidiNoteOffset through StringController.NotifyStringPlayed, then
 * starts ScaleRoutine. The animating flag stops pointer events from restarting a grow still in
 * progress. OnDisable clears the mode and the string, so a pooled note does nothing on pointer
 * events until Initialize runs again.
 */
using System.Collections;
using DrasarenUtilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NoteController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    public enum AnimationMode
    {
        Scalable,
        None
    }

    public enum NoteMode
    {
        Invalid,
        Playable,
        Unplayable,
    }

    /// <summary>
    /// Scalable notes are reset to scaleAmount and grow again on each enable. None notes are reset
    /// to full size, and on enable they animate only until one animation has finished.
    /// </summary>
    public AnimationMode AnimationType;
    [SerializeField] private Image dotImage;
    [SerializeField] private float scaleAmount = 0.1f;
    public int MidiNoteOffset { get; set; }

    private StringController stringController;
    private float dotSingleWidth;
    private float dotSingleHeight;
    private NoteMode mode;
    private IEnumerator playRoutine;
    private bool animating;
    private bool hasAnimatedOnce;

    private void Awake()
    {
        mode = NoteMode.Invalid;
        // Captures the dot's layout size once, so Initialize can restore it each time the note is
        // reused from the pool.
        dotSingleWidth = dotImage.rectTransform.rect.width;
        dotSingleHeight = dotImage.rectTransform.rect.height;
        transform.localScale = Vector3.one * scaleAmount;
    }

    private void OnDisable()
    {
        mode = NoteMode.Invalid;
        stringController = null;

        if (AnimationType == AnimationMode.Scalable)
        {
            animating = false;
            transform.localScale = Vector3.one * scaleAmount;
        }
        else
        {
            transform.localScale = Vector3.one;
        }
    }

    private void OnEnable()
    {
        if (AnimationType == AnimationMode.Scalable)
        {
            transform.localScale = Vector3.one * scaleAmount;
            // The pool activates a note before Initialize runs, so mode is still Invalid here;
            // passing playSound lets the grow start anyway.
            PlayNote(playSound: true);
        }
        else
        {
            transform.localScale = Vector3.one;

            if (!hasAnimatedOnce)
            {
                StartCoroutine(ScaleRoutine());
            }
        }
    }

    public void Initialize(Color noteColor, NoteMode mode, StringController stringController)
    {
        this.mode = mode;
        this.stringController = stringController;

        dotImage.rectTransform.SetSingleWidth(dotSingleWidth);
        dotImage.rectTransform.SetSingleHeight(dotSingleHeight);

        SetColor(noteColor);
        transform.localScale = AnimationType == AnimationMode.Scalable ? Vector3.one * scaleAmount : Vector3.one;
    }

    public void SetColor(Color newColor)
    {
        dotImage.color = newColor;
    }

    public void OnPointerEnter(PointerEventData eventData) => PlayNote();

    public void OnPointerExit(PointerEventData eventData) => PlayNote();

    public void OnPointerDown(PointerEventData eventData) => PlayNote();

    private void PlayNote(bool playSound = false)
    {
        // The bypass below works only while the object itself is active. Pointer events always
        // pass false, so they need a Playable mode and no animation in progress.
        playSound = playSound && gameObject.activeSelf;

        if (!playSound && (mode != NoteMode.Playable || animating))
        {
            return;
        }

        if (mode == NoteMode.Playable && stringController != null)
        {
            // An enable with playSound animates but reports nothing unless the note is already
            // Playable and has a string.
            StringController.NotifyStringPlayed(stringController.MidiNoteIndex, MidiNoteOffset);
        }

        playRoutine = ScaleRoutine();
        StartCoroutine(playRoutine);
    }

    private IEnumerator ScaleRoutine()
    {
        // Waits for the whole hierarchy to be active, then one extra frame, before animating.
        while (!gameObject.activeInHierarchy)
        {
            yield return null;
        }

        yield return null;

        animating = true;

        Vector3 initialScale = Vector3.one * scaleAmount;
        Vector3 finalScale = Vector3.one;
        float scalePercentage = 0.0f;

        while (scalePercentage < 1.0f)
        {
            // Advancing at 3 per second of smoothed frame time takes about a third of a second: at
            // 60 fps each frame adds about 0.05, so 20 frames reach 1.
            scalePercentage += Time.smoothDeltaTime * 3.0f;
            scalePercentage = Mathf.Clamp(scalePercentage, 0.0f, 1.0f);
            Vector3 targetScale = Vector3.Lerp(initialScale, finalScale, scalePercentage);
            transform.localScale = targetScale;

            yield return null;
        }

        animating = false;
        transform.localScale = Vector3.one;
        // Only the None mode reads this flag, in OnEnable, to skip further enable animations.
        hasAnimatedOnce = true;
    }
}
