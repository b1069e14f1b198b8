using System;

/// <summary>
/// Image preview inside the highway track.
/// Images placed to resources/GameplayFeedbackImages. Gameplay feedback image name should be provided as prefix for appropriate annotation.
/// Example: song annotation with "/showimage arm_positions" should have gameplay feedback image with "arm_positions" name.
/// </summary>
public class GuitarNeckAnnotationProcessor : AnnotationProcessingBase
{
    /// <summary>
    /// The trailing space means a bare "/showimage" without a name is not collected by the base
    /// filter.
    /// </summary>
    private const string ShowImagePrefix = "/showimage ";
    private const string HideImagePrefix = "/hideimage";

    private const string GuitarNeckName = "guitar_neck";
    private const string NearFarArrowName = "near_far_arrow";

    /// <summary>
    /// Constructor.
    /// </summary>
    public GuitarNeckAnnotationProcessor()
    {
        _prefixes = new[] { ShowImagePrefix, HideImagePrefix };
    }

    /// <summary>
    /// Event triggered when current annotation index changes.
    /// </summary>
    protected override void CurrentIndexChanged()
    {
        // No current annotation hides both popups, so rewinding before the first annotation or
        // resetting clears them.
        if (CurrentAnnotation == null)
        {
            HidePopupGameObjects();
            return;
        }

        var annotation = CurrentAnnotation.Value.Annotation;

        if (annotation.StartsWith(ShowImagePrefix))
        {
            var name = annotation.Substring(ShowImagePrefix.Length).Trim();

            // Only these two names are handled; any other name leaves the popups as they are.
            if (name == GuitarNeckName)
            {
                SimpleMenuPage<GuitarNeckPopup>.Show();
            }
            else if (name == NearFarArrowName)
            {
                SimpleMenuPage<StringNearFarArrowPopup>.Show();
            }
        } else if (annotation.StartsWith(HideImagePrefix))
        {
            HidePopupGameObjects();
        }
    }

    /// <summary>
    /// Hide popups that are added to Animators - Play, Pause events.
    /// </summary>
    private static void HidePopupGameObjects()
    {
        SimpleMenuPage<GuitarNeckPopup>.Hide();
        SimpleMenuPage<StringNearFarArrowPopup>.Hide();
    }
}
