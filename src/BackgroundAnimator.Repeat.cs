/*
 * Each time the object is enabled, its scale resets to the scale seen in Awake and then drifts a
 * little toward targetScale every frame.
 */
using UnityEngine;

public class BackgroundAnimator : MonoBehaviour
{
    public Vector3 targetScale = new Vector3(1.4f, 1.4f, 1f);
    public float transitionSpeed = 1f;

    private Vector3 initialScale;
    private float transitionStatus;

    private void Awake()
    {
        initialScale = transform.localScale;
    }

    private void OnEnable()
    {
        transitionStatus = 0.0f;

        if (transform.localScale != initialScale)
        {
            transform.localScale = initialScale;
        }
    }

    private void Update()
    {
        if (transitionStatus < 1.0f)
        {
            // The lerp starts from the current scale, so the step compounds as transitionStatus
            // grows; the 0.0001 factor keeps the drift very slow.
            transitionStatus += Time.smoothDeltaTime * transitionSpeed * 0.0001f;
            transform.localScale = Vector3.Lerp(transform.localScale, targetScale, transitionStatus);
        }
    }
}
