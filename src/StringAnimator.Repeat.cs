/*
 * Animates one string image of a diagram when the pointer enters, leaves or presses it, based on
 * the state of the StringController passed to Initialize. Pressed and Played strings vibrate and
 * report a played string with the controller's note index and offset. Unplayed strings flash
 * cantPlayColor and fade back. Unplayable, Invalid or uninitialized strings do nothing. The
 * animating flag set by each routine blocks new animations until the current one ends.
 */
using System.Collections;
using EvaluationUtilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StringAnimator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    [SerializeField] private Image stringImage;
    [SerializeField] private float animationAmplitude = 5.0f;
    [SerializeField] private float animationDuration = 1.0f;
    [SerializeField] private Color cantPlayColor;
    [SerializeField] private float colorTransitionSpeed = 10.0f;

    private IEnumerator playRoutine;
    private float initialYPos;
    private Color initialColor;
    private bool animating;

    private StringController stringController;

    private void Awake()
    {
        // The rest position and color are captured once, so every animation and OnDisable return
        // to them.
        initialYPos = stringImage.rectTransform.localPosition.y;
        initialColor = stringImage.color;
        animating = false;
    }

    private void OnDisable()
    {
        animating = false;
        // Restores color and position so an animation cut short by deactivation leaves no offset
        // or tint. Clearing animating lets pointer input work again after reuse.
        stringImage.color = initialColor;
        stringImage.rectTransform.SetLocalPositionY(initialYPos);
    }

    public void Initialize(StringController stringController)
    {
        this.stringController = stringController;
    }

    public void OnPointerEnter(PointerEventData eventData) => PlayString();

    public void OnPointerExit(PointerEventData eventData) => PlayString();

    public void OnPointerDown(PointerEventData eventData) => PlayString();

    /// <summary>
    /// Stops the current routine and returns the string to its rest height. Clearing animating lets
    /// the next pointer event start a new animation.
    /// </summary>
    public void StopAnimations()
    {
        animating = false;
        stringImage.rectTransform.SetLocalPositionY(0.0f);

        if (playRoutine != null)
        {
            StopCoroutine(playRoutine);
        }

        stringImage.rectTransform.SetLocalPositionY(initialYPos);
    }

    private void PlayString()
    {
        if (animating || stringController == null || stringController.State == StringController.StringState.Unplayable
            || stringController.State == StringController.StringState.Invalid)
        {
            return;
        }
        
        switch (stringController.State)
        {
            case StringController.StringState.Unplayed:
            {
                playRoutine = StringCantPlayRoutine();
                break;
            }
            case StringController.StringState.Played:
            case StringController.StringState.Pressed:
            {
                playRoutine = StringPlayRoutine(animationAmplitude);
                StringController.NotifyStringPlayed(stringController.MidiNoteIndex, stringController.MidiNoteOffset);
                break;
            }
        }

        StartCoroutine(playRoutine);
    }

    private IEnumerator StringPlayRoutine(float amplitude)
    {
        animating = true;

        float timer = 0.0f;
        float initialPos = initialYPos;
        // PingPong over 0.1 rises from 0 to 0.1 and falls back every 0.2 s. Subtracting half
        // centers it, and amplitude / 0.1 scales it, so an amplitude of 5 starts at ±2.5 units.
        float frequency = 0.1f;
        float halfFrequency = frequency * 0.5f;
        float frequencyCoefficient = amplitude / frequency;

        while (timer < animationDuration)
        {
            float y = Mathf.PingPong(timer, frequency);
            float yPos = (y - halfFrequency) * frequencyCoefficient;

            // The coefficient shrinks by 5% per frame, not per second, so the decay depends on
            // frame rate: after 60 frames it is about 5% of its start.
            frequencyCoefficient = frequencyCoefficient * 0.95f;

            stringImage.rectTransform.SetLocalPositionY(initialPos + yPos);

            timer = timer + Time.deltaTime;
            yield return null;
        }

        stringImage.rectTransform.SetLocalPositionY(initialPos);
        animating = false;
    }

    private IEnumerator StringCantPlayRoutine()
    {
        animating = true;
        float timer = 0.0f;

        while (timer < 1.0f)
        {
            // Starts fully at cantPlayColor and fades to the rest color; a speed of 10 finishes in
            // about a tenth of a second.
            timer += Time.smoothDeltaTime * colorTransitionSpeed;
            timer = Mathf.Clamp(timer, 0.0f, 1.0f);

            Color newColor = Color.Lerp(cantPlayColor, initialColor, timer);
            stringImage.color = newColor;
            yield return null;
        }

        animating = false;
    }
}
