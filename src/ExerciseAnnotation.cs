using System;
using System.Collections.Generic;
using MusicScore;

// Represents an annotation within a music exercise's audio file
public struct ExerciseAnnotation
{
    public const string AnnotationCharacter = "/";
    public const string OnsetAnnotationCharacter = AnnotationCharacter + "onset";

    // the annotation
    public readonly string Annotation;

    // the time marking
    public readonly TimeSpan Time;

    public ExerciseAnnotation(string annotation, TimeSpan time)
    {
        this.Annotation = annotation;
        this.Time = time;
    }

    /// <summary>
    /// Returns whether or not this is an auto pause annotation
    /// </summary>
    /// <returns>true if is an auto pause annotation, false otherwise</returns>
    public bool IsAutoPauseAnnotation()
    {
        // note that OnsetNotation is a special form of AutoPauseAnnotation
        if (Annotation.StartsWith(AnnotationCharacter))
        {
            // An auto-pause annotation is either a bare "/" followed by text ending in "/", or a
            // "/" followed by a space somewhere in the text.
            return Annotation.EndsWith(AnnotationCharacter) || Annotation.Contains(AnnotationCharacter + " ");
        }
        return false;
    }

    public bool HasOnsetAnnotation()
    {
        // Ordinal comparison stops StartsWith from depending on the culture.
        return Annotation.StartsWith(OnsetAnnotationCharacter, StringComparison.Ordinal);
    }

    public OnsetNotationType? GetOnsetAnnotation()
    {
        if (Annotation == null) { return null; }
        // Matches by the lowercase enum name, so the spelling of each enum member is part of the
        // annotation format.
        Func<OnsetNotationType, string> mapping = (t) => t.ToString().ToLower();

        if (Annotation.EndsWith(mapping(OnsetNotationType.Glottal), StringComparison.Ordinal))
        {
            return OnsetNotationType.Glottal;
        }
        if (Annotation.EndsWith(mapping(OnsetNotationType.Asperate), StringComparison.Ordinal))
        {
            return OnsetNotationType.Asperate;
        }
        if (Annotation.EndsWith(mapping(OnsetNotationType.Smooth), StringComparison.Ordinal))
        {
            return OnsetNotationType.Smooth;
        }
        return null;
    }

    public override string ToString()
    {
        return string.Format("[{0}] {1}", Time, Annotation);
    }

    /// <summary>The annotations of a text of lines (a Guitar Pro beat's text); none for no text.</summary>
    public static IEnumerable<ExerciseAnnotation> Parse(string text, TimeSpan timeOffset)
    {
        return string.IsNullOrEmpty(text)
            ? new ExerciseAnnotation[0]
            : Parse(text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), timeOffset);
    }

    public static IEnumerable<ExerciseAnnotation> Parse(IEnumerable<string> lines, TimeSpan timeOffset)
    {
        // Annotation Format: "TIME_MINUTE_IN_DECIMAL ANNOTATION"
        foreach (string line in lines)
        {
            // The time ends at the first space; the rest of the line, spaces and all, is the annotation.
            string[] parts = line.Split(new[] { ' ' }, 2);
            if (parts.Length != 2)
            {
                continue;
            }

            float timeInMinutes;
            bool isNumber = Utilities.TryParseFloat(parts[0], out timeInMinutes);

            if (!isNumber)
            {
                Utilities.LogWarning("Invalid annotation line found: '{0}'", line);
                continue;
            }

            // The time is given in decimal minutes, so 0.5 means 30 seconds after timeOffset.
            yield return new ExerciseAnnotation(parts[1], timeOffset + TimeSpan.FromMinutes(timeInMinutes));
        }
    }
}
