using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Widgets of the game's screens, run on the engine stand-in's frame loop: the class shares the "Engine" collection.
[Collection("Engine")]
public class ScreenTests
{
    // An expandable section with one summary and one details group, started on a fresh frame loop.
    static ExpandableMenu ExpandableSection(out CanvasGroup summary, out CanvasGroup details)
    {
        EngineLoop.Reset();
        // PrivarenInitializer makes the shared coroutine runner at start; the fades run on it.
        new GameObject("coroutines").AddComponent<CoroutineRunner>();
        summary = new GameObject("summary").AddComponent<CanvasGroup>();
        details = new GameObject("details").AddComponent<CanvasGroup>();
        var menu = new GameObject("section").AddComponent<ExpandableMenu>();
        menu.contentBeforeExpanding = new[] { summary };
        menu.contentAfterExpanding = new[] { details };
        EngineLoop.Step();
        return menu;
    }

    // Job: a settings section (audio set-up, teachers list) expands: its summary fades out and its details fade in.
    [Fact]
    public void ExpandableMenuSwapsSummaryForDetails()
    {
        CanvasGroup summary, details;
        var menu = ExpandableSection(out summary, out details);
        Assert.True(summary.gameObject.activeSelf);
        Assert.False(details.gameObject.activeSelf);

        menu.ToggleExpandedState();
        EngineLoop.Run(120);

        Assert.False(summary.gameObject.activeSelf);
        Assert.True(details.gameObject.activeSelf);
        Assert.Equal(1f, details.alpha, 3);
    }

    // A toggle while the section is still moving is ignored, so one click never both opens and closes it.
    [Fact]
    public void ExpandableMenuIgnoresAToggleDuringItsTransition()
    {
        CanvasGroup summary, details;
        var menu = ExpandableSection(out summary, out details);

        menu.ToggleExpandedState();
        EngineLoop.Step();
        menu.ToggleExpandedState();
        EngineLoop.Run(120);

        Assert.True(details.gameObject.activeSelf);
        Assert.False(summary.gameObject.activeSelf);
    }

    // Job: the piano keys screen hides its key overlays by fading their colour; the fade ends on the exact target.
    [Fact]
    public void ColorUpdaterFadesGraphicsAndGroupsToTheTargetColour()
    {
        EngineLoop.Reset();
        var hider = new GameObject("hider").AddComponent<Image>();
        var group = new GameObject("group").AddComponent<CanvasGroup>();
        var updater = new GameObject("fader").AddComponent<ColorUpdater>();
        updater.colorSettables.Add(new LegacyGraphicColorSettable(hider));
        updater.colorSettables.Add(new CanvasGroupColorSettable(group));
        int ended = 0;
        updater.OnFadeEnded += (s, e) => ended++;

        var target = new Color(0.2f, 0.4f, 0.6f, 0.5f);
        updater.UpdateColors(target, Color.white);
        EngineLoop.Run(60);

        Assert.Equal(target, hider.color);
        Assert.Equal(0.5f, group.alpha, 3);
        Assert.Equal(1, ended);
        Assert.False(updater.enabled);
    }

    // A tab's content reports its fade state before it has been shown or hidden: out.
    [Fact]
    public void ContentAnimatorReportsItsStateBeforeItsFirstShow()
    {
        EngineLoop.Reset();
        var content = new GameObject("tab content", typeof(RectTransform));
        content.SetActive(false);
        var animator = content.AddComponent<ContentAnimator>();
        animator.Content = content.AddComponent<CanvasGroup>();
        content.SetActive(true);

        Assert.Equal(FadeState.Out, animator.AnimationState);
    }
}
