/*
 * Publishes a fretboard hint on the given subject when the current annotation changes. The
 * lit-string prefix followed by an integer emits that integer, and anything else, including no
 * annotation, emits null.
 */
using UniRx;

public class TooltipAnnotationHandler : AnnotationProcessingBase
{
	private const string line1Prefix = "/litstring ";
	private const string line2Prefix = "/unlitstring";

	private readonly Subject<int?> fretboardHintSubject;

	public TooltipAnnotationHandler(Subject<int?> fretboardHintSubject)
	{
		_prefixes = new[] { line1Prefix, line2Prefix };

		this.fretboardHintSubject = fretboardHintSubject;
	}

	protected override void CurrentIndexChanged()
	{
		if (CurrentAnnotation != null)
		{
			if (CurrentAnnotation.Value.Annotation.StartsWith(line1Prefix))
			{
				var noteString = CurrentAnnotation.Value.Annotation.Substring(line1Prefix.Length);

				var noteVal = 0;
				// If the text after the prefix is not a number, nothing is emitted and the
				// previous hint stays.
				if (int.TryParse(noteString, out noteVal))
				{
					fretboardHintSubject.OnNext(noteVal);
				}

				return;
			}
		}

		fretboardHintSubject.OnNext(null);
	}
}
