/*
 * Slides and fades a CanvasGroup according to the T value of the Interpolator on the same object.
 * Awake keeps the designed position as the resting pose and moves the content 30 units down. Each
 * Update sets alpha from T and places the content on a Hermite curve between the two positions.
 */
using UnityEngine;

[RequireComponent(typeof(Interpolator))]
public class ContentAnimator : MonoBehaviour
{
    public CanvasGroup Content;
    Vector2 outTangent = new Vector2(0, 30);

    Interpolator interpolator;
    RectTransform contentRectTransform;

    Vector2 inPosition;
    Vector2 outPosition;

    /// <summary>
    /// Fetches or adds the interpolator on first use, so Show, Hide and the durations work even
    /// before Awake.
    /// </summary>
    protected Interpolator Interpolator
    {
        get
        {
            if (interpolator == null)
            {
                interpolator = GetComponent<Interpolator>();

                if (interpolator == null)
                    interpolator = gameObject.AddComponent<Interpolator>();
            }

            return interpolator;
        }
    }

    public FadeState AnimationState { get { return Interpolator.AnimationState; } }

    public float FadeInDuration { get { return Interpolator.FadeInDuration; } set { Interpolator.FadeInDuration = value; } }

    public float FadeOutDuration { get { return Interpolator.FadeOutDuration; } set { Interpolator.FadeOutDuration = value; } }

    /// <summary>
    /// The designed position becomes the resting position, and the content starts 30 units below
    /// it. Content must be assigned before this runs.
    /// </summary>
    void Awake()
    {
        contentRectTransform = Content.transform as RectTransform;
        inPosition = contentRectTransform.anchoredPosition;
        outPosition = new Vector2(inPosition.x, inPosition.y - 30);
        contentRectTransform.anchoredPosition = outPosition;
    }

    public void Show()
    {
        Interpolator.Show();
    }

    public void Hide()
    {
        Interpolator.Hide();

        // An inactive object gets no Update calls, so the T = 0 pose is applied here.
        if (!gameObject.activeSelf)
            Update();
    }

    protected virtual void Update()
    {
        // Twice T is passed as alpha, so the value reaches 1 at T = 0.5, halfway through the fade.
        CanvasGroupHelper.SetAlpha(Content, Interpolator.T * 2f);

        // This is null until Awake runs, and then only alpha is updated.
        if (contentRectTransform != null)
            contentRectTransform.anchoredPosition = Drasaren.DSPUtilities.Interpolation.Hermite(outPosition, outTangent, inPosition, Vector2.zero, Interpolator.T);
    }
}
