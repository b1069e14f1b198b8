/*
 * Pulses an element's scale back and forth between its starting scale and a fixed enlarged scale,
 * each leg taking about one second of smoothed frame time. Pointer enter freezes the pulse at its
 * current size, pointer exit resumes it, and disabling restores the starting scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MissionHighlightAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    Vector3 initialScale;
    Vector3 currentScale;
    Vector3 targetScale;

    float transitionStatus;

    bool paused = false;

    static readonly Vector3 MaxScale = new Vector3(1.04f, 1.04f, 1f);

    void Awake()
    {
        initialScale = transform.localScale;
        currentScale = transform.localScale;
        targetScale = MaxScale;
    }

    void OnDisable()
    {
        transform.localScale = initialScale;
        enabled = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        paused = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        paused = false;
    }

    void Update()
    {
        if (paused) return;

        transitionStatus += Time.smoothDeltaTime;
        // The clamp makes the value land exactly on 1, so the equality check below can fire.
        transitionStatus = Mathf.Clamp(transitionStatus, 0f, 1f);
        var correctedScale = Vector3.Lerp(currentScale, targetScale, transitionStatus);

        transform.localScale = correctedScale;

        if (transitionStatus == 1)
        {
            transitionStatus = 0f;
            currentScale = transform.localScale;
            // Swaps direction so the next leg lerps from the size just reached toward the other
            // end.
            targetScale = targetScale == MaxScale ? initialScale : MaxScale;
        }
    }
}
