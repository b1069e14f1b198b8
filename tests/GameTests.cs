using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Screens and widgets of the game on the engine stand-in's frame loop.
[Collection("Engine")]
public class GameTests
{
    // Job: an ear puzzle's description shows its [+], [-], [=] tokens as connection icons between the words.
    [Fact]
    public void EarPuzzleDescriptionTurnsTokensIntoIcons()
    {
        EngineLoop.Reset();
        var textModel = new GameObject("text").AddComponent<Text>();
        var iconModel = new GameObject("icon").AddComponent<EarPuzzleConnectionIcon>();
        iconModel.GreaterThanIndicator = Child(iconModel.gameObject, "greater");
        iconModel.LessThanIndicator = Child(iconModel.gameObject, "less");
        iconModel.EqualIndicator = Child(iconModel.gameObject, "equal");
        var description = new GameObject("description").AddComponent<EarPuzzleDescription>();
        description.TextModel = textModel;
        description.IconModel = iconModel;

        description.Initialize("Play higher[+]then lower");

        Assert.Equal(3, description.transform.childCount);
        Assert.Equal("Play higher", description.transform.GetChild(0).GetComponent<Text>().text);
        var icon = description.transform.GetChild(1).GetComponent<EarPuzzleConnectionIcon>();
        Assert.True(icon.LessThanIndicator.activeSelf);
        Assert.False(icon.GreaterThanIndicator.activeSelf);
        Assert.False(icon.EqualIndicator.activeSelf);
        Assert.Equal("then lower", description.transform.GetChild(2).GetComponent<Text>().text);
    }

    // Job: an animated slider (progress bars, settings) eases toward a new value over frames and lands on it.
    [Fact]
    public void AnimatedSliderEasesToItsTarget()
    {
        EngineLoop.Reset();
        var slider = new GameObject("slider").AddComponent<AnimatedSlider>();
        slider.SetValue(0f);

        slider.SetValue(1f, animate: true);
        EngineLoop.Run(3);
        Assert.InRange(slider.value, 0.01f, 0.99f);

        EngineLoop.Run(300);
        Assert.Equal(1f, slider.value);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
