/// <summary>
/// Drives two image popups from /showimage and /hideimage annotations. For a show cue, the name
/// after the prefix is trimmed and matched to one popup, which is shown. Other names change
/// nothing, and the other popup is not hidden. A hide cue, or no current annotation, hides both
/// popups.
/// </summary>
public class PopupGroup : AnnotationGroup {
    private const string ShowImagePrefix = "/showimage ";
    private const string HideImagePrefix = "/hideimage";

    private const string GuitarNeckImage = "guitar_neck";
    private const string NearFarArrowImage = "near_far_arrow";

    public PopupGroup() {
        annotationPrefixes = new string[] {ShowImagePrefix, HideImagePrefix};
    }

    protected override void CurrentIndexChanged() {
        if (!CurrentAnnotation.HasValue) {
            HideAllPopups();
            return;
        }

        string annotation = CurrentAnnotation.Value.Annotation;

        if (annotation.StartsWith(ShowImagePrefix)) {
            string imageName = annotation.Substring(ShowImagePrefix.Length).Trim();

            if (imageName == GuitarNeckImage) {
                SimpleMenuPage<GuitarNeckPopup>.Show();
            }
            else if (imageName == NearFarArrowImage) {
                SimpleMenuPage<StringNearFarArrowPopup>.Show();
            }
        }
        else if (annotation.StartsWith(HideImagePrefix)) {
            HideAllPopups();
        }
    }

    private static void HideAllPopups() {
        SimpleMenuPage<GuitarNeckPopup>.Hide();
        SimpleMenuPage<StringNearFarArrowPopup>.Hide();
    }
}
