// Stand-in for TouchKit, the third-party touch gesture library: the registry of active gesture recognizers.
// Written from the callers (addGestureRecognizer/removeGestureRecognizer). With no touches on a desktop,
// no registered recognizer ever fires.
using System.Collections.Generic;

public static class TouchKit
{
    static readonly List<TouchKitGestureRecognizer> recognizers = new List<TouchKitGestureRecognizer>();

    public static void addGestureRecognizer(TouchKitGestureRecognizer recognizer)
    {
        if (recognizer == null || recognizers.Contains(recognizer))
            return;
        recognizers.Add(recognizer);
        recognizer.IsRegistered = true;
    }

    public static void removeGestureRecognizer(TouchKitGestureRecognizer recognizer)
    {
        if (recognizer == null)
            return;
        recognizers.Remove(recognizer);
        recognizer.IsRegistered = false;
    }
}
