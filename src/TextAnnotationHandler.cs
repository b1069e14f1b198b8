/// <summary>
/// Shows or hides a text popup when the current annotation changes. A missing annotation or the
/// hide command hides the popup, and the show command displays the rest of the string, trimmed.
/// </summary>
public class TextAnnotationHandler : AnnotationProcessingBase
{
	const string SHOW_TEXT_PREFIX = "/showtext ";
	const string HIDE_TEXT_STRING = "/hidetext";

	public TextAnnotationHandler()
	{
		_prefixes = new[] { SHOW_TEXT_PREFIX, HIDE_TEXT_STRING };
	}

	protected override void CurrentIndexChanged()
	{
		string currentAnnotation = null;
		if (CurrentAnnotation != null)
			currentAnnotation = CurrentAnnotation.Value.Annotation;

		// An annotation that matches neither prefix leaves the popup as it is.
		if (currentAnnotation == null || currentAnnotation.StartsWith(HIDE_TEXT_STRING)) // empty annotation, hide the text
		{
			TextAnnotationPopup.Hide();
		}
		else if (currentAnnotation.StartsWith(SHOW_TEXT_PREFIX))
		{
			var text = currentAnnotation.Substring(SHOW_TEXT_PREFIX.Length).Trim();
			TextAnnotationPopup.Show(text);
		}
	}
}
