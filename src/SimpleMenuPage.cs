/*
 * Adds static Show and Hide to an animated page: Show creates or reuses the single instance and
 * then opens it.
 */
using UnityEngine;

public abstract class SimpleMenuPage<T> : AnimatedMenuPage<T>
    where T : SimpleMenuPage<T>
{
    protected SimpleMenuPage()
        : base()
    { }

    public static void Show()
    {
        CreateInstance();
        // Instance is set by now, because CreateInstance either created it or found an existing
        // one.
        Instance.Open();
    }

    public static void Hide()
    {
        if (Instance == null)
            return;

        Instance.Close();
    }
}
