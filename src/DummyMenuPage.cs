/*
 * Placeholder menu page that finishes opening at once. While it is enabled during main gameplay it
 * shows the gameplay video, and it hides the video again when disabled.
 */
using UnityEngine;

public class DummyMenuPage : MenuPage<DummyMenuPage>
{
    public static void Show()
    {
        DummyMenuPage.CreateInstance();
        DummyMenuPage.Instance.Open();
    }

    public static void Hide()
    {
        // Hide does nothing if no instance has been created.
        if (DummyMenuPage.Instance == null) {
            return;
        }
        DummyMenuPage.Instance.Close();
    }

    protected override void Open()
    {
        base.Open();
        // The open is signalled as finished immediately after the base open, with no step in
        // between.
        this.OpenFinished();
    }

    private void OnEnable()
    {
        // Both the controller's existence and the main-gameplay flag are checked, so outside
        // gameplay enabling the page leaves the video untouched.
        if (MainGameplayController.Instance != null && MainGameplayController.Instance.InMainGamePlay)
        {
            MainGameplayController.Instance.ShowVideoIfPresent(true);
        }
    }

    private void OnDisable()
    {
        if (MainGameplayController.Instance != null && MainGameplayController.Instance.InMainGamePlay)
        {
            MainGameplayController.Instance.ShowVideoIfPresent(false);
        }
    }
}
