/*
 * Fades a menu page's background, content and button canvas groups in and out alongside the page's
 * own interpolation. Awake starts all three groups transparent and inactive, and it finds or adds
 * a ContentAnimator on the content group. The inherited AnimationStateChanged event then switches
 * the groups on or off. Open and Close start and stop the content animation. Each frame, Update
 * sets the background and button alpha from the shared interpolation value T.
 */
using UnityEngine;

public class AnimatedMenuPage<T> : InterpolatedMenuPage<T>
    where T : AnimatedMenuPage<T>
{
    /// <summary>Closes the open page; does nothing when there is no instance.</summary>
    public static void Hide()
    {
        if (Instance == null)
            return;
        Instance.Close();
    }

    public CanvasGroup Background;
    public CanvasGroup Content;
    public CanvasGroup Buttons;

    protected ContentAnimator ContentAnimator { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        if (Background != null)
        {
            Background.alpha = 0;
            Background.gameObject.SetActive(false);
        }

        if (Content != null)
        {
            Content.alpha = 0;
            Content.gameObject.SetActive(false);

            // An existing ContentAnimator on the content object is reused; otherwise one is added
            // and pointed at the content group.
            ContentAnimator = Content.GetComponent<ContentAnimator>();
            if (ContentAnimator == null)
            {
                ContentAnimator = Content.gameObject.AddComponent<ContentAnimator>();
                ContentAnimator.Content = Content;
                // The object was deactivated just above; activating it lets Unity run the added
                // component's Awake, which does not run on an inactive object.
                Content.gameObject.SetActive(true);
            }

            // Copying the page durations makes the content fade take as long as the page fade.
            ContentAnimator.FadeInDuration = FadeInDuration;
            ContentAnimator.FadeOutDuration = FadeOutDuration;
        }

        if (Buttons != null)
        {
            Buttons.alpha = 0;
            Buttons.gameObject.SetActive(false);
        }
        AnimationStateChanged += InterpolatedMenuPage_AnimationStateChanged;
    }

    private void InterpolatedMenuPage_AnimationStateChanged(object sender, System.EventArgs e)
    {
        // Groups stay active in every state except Out, so they remain visible while fading in
        // either direction.
        bool active = AnimationState != FadeState.Out;

        if (Background != null)
            Background.gameObject.SetActive(active);
        if (Content != null)
            Content.gameObject.SetActive(active);

        if (Buttons != null)
            Buttons.gameObject.SetActive(active);

        // Reaching Out also tells the content animator to hide, which covers the case where the
        // page reached Out without going through Close.
        if (AnimationState == FadeState.Out && ContentAnimator != null)
            ContentAnimator.Hide();
    }

    protected override void Open()
    {
        base.Open();

        if (ContentAnimator != null)
            ContentAnimator.Show();
    }

    protected override void Close()
    {
        base.Close();

        if (ContentAnimator != null)
            ContentAnimator.Hide();
    }

    protected virtual void Update()
    {
        if (Background != null)
            CanvasGroupHelper.SetAlpha(Background, this.T * 5f);

        if (Buttons != null)
            CanvasGroupHelper.SetAlpha(Buttons, this.T * 2f);
    }
}
