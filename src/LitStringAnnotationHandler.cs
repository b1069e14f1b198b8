/*
 * Publishes which string is lit as the current annotation changes. "/litstring N" sends N, and
 * anything else, including /unlitstring or no annotation, sends null.
 */
using UniRx;
using System;
public class LitStringAnnotationHandler : AnnotationProcessingBase
{
    private const string LitStringPrefix = "/litstring ";
    private const string UnlitStringPrefix = "/unlitstring";
    private readonly Subject<int?> litStringSubject;

    public LitStringAnnotationHandler(Subject<int?> litStringSubject)
    {
        _prefixes = new[] { LitStringPrefix, UnlitStringPrefix };
        this.litStringSubject = litStringSubject;
    }

    protected override void CurrentIndexChanged()
    {
        bool isLitString = (CurrentAnnotation.HasValue && CurrentAnnotation.Value.Annotation.StartsWith(LitStringPrefix));
        if (isLitString)
        {
            ExerciseAnnotation value = CurrentAnnotation.Value;
            string s = value.Annotation.Substring(LitStringPrefix.Length);
            int result;
            // If the text after the prefix is not an integer, as in "/litstring x", nothing is
            // sent and the last value stays in place.
            if (int.TryParse(s, out result))
            {
                litStringSubject.OnNext(result);
            }
        }
        else
        {
            litStringSubject.OnNext(null);
        }
    }
}
