/// <summary>
/// Shows a text popup with the trimmed text after /showtext in the current annotation. It hides the
/// popup on /hidetext or when no annotation is current, such as after seeking back before the first
/// cue.
/// </summary>
public class PopupTextGroup : AnnotationGroup {
    private const string ShowTextPrefix = "/showtext ";
    private const string HideTextPrefix = "/hidetext";

    public PopupTextGroup() {
        annotationPrefixes = new string[] {ShowTextPrefix, HideTextPrefix};
    }

    protected override void CurrentIndexChanged() {
        string annotation = null;

        if (CurrentAnnotation.HasValue) {
            annotation = CurrentAnnotation.Value.Annotation;
        }

        if (annotation == null || annotation.StartsWith(HideTextPrefix)) {
            TextAnnotationPopup.Hide();
        }
        else if (annotation.StartsWith(ShowTextPrefix)) {
            TextAnnotationPopup.Show(annotation.Substring(ShowTextPrefix.Length).Trim());
        }
    }
}
