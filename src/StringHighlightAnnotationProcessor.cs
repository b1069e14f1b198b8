using System;
using System.Globalization;
using UniRx;

/// <summary>
/// Active string highlight of the song's annotations: "/highlightstring 6" highlights string 6
/// from its time on. Null (no highlight) before the first such annotation, after a reset, and for
/// an annotation whose string number does not parse.
/// </summary>
public class StringHighlightAnnotationProcessor : AnnotationProcessingBase
{
    private const string HighlightStringPrefix = "/highlightstring";

    private readonly IObserver<int?> _stringHighlightObserver;

    /// <param name="stringHighlightObserver"> Observer told the string to highlight on each change. </param>
    public StringHighlightAnnotationProcessor(IObserver<int?> stringHighlightObserver)
    {
        _stringHighlightObserver = stringHighlightObserver;
        _prefixes = new[] { HighlightStringPrefix };
    }

    protected override void CurrentIndexChanged()
    {
        int? stringNumber = null;
        if (CurrentAnnotation != null)
        {
            string text = CurrentAnnotation.Value.Annotation.Substring(HighlightStringPrefix.Length).Trim();
            int parsed;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
            {
                stringNumber = parsed;
            }
        }
        _stringHighlightObserver.OnNext(stringNumber);
    }
}
