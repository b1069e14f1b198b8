using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A note bar the singer chases: it fills from the left as the note is held (Progress 0 to 1)
/// and can flash for a while when the note is played to the singer.
/// </summary>
public class ChaseVoiceNoteChasedElement : MonoBehaviour
{
    public Image Fill;
    public GameObject HighlightObject;

    private float progress;
    private float highlightRemaining;

    public float Progress
    {
        get { return progress; }
        set
        {
            progress = Mathf.Clamp01(value);
            if (Fill != null)
                Fill.fillAmount = progress;
        }
    }

    /// <summary>Shows the highlight for the given seconds.</summary>
    public void Highlight(float duration)
    {
        highlightRemaining = duration;
        if (HighlightObject != null)
            HighlightObject.SetActive(duration > 0f);
    }

    private void Update()
    {
        if (highlightRemaining <= 0f)
            return;
        highlightRemaining -= Time.deltaTime;
        if (highlightRemaining <= 0f && HighlightObject != null)
            HighlightObject.SetActive(false);
    }
}
