/*
 * Extension methods that create annotations on UI objects. Annotate forces ShowOnStart so the box
 * appears by itself, and AnnotateOnHover forces Sticky so it answers pointer events. The
 * GameObject overloads return null when the object has no RectTransform, and otherwise pass to the
 * RectTransform overloads. A hover target without a Selectable gets a Button and a stretched child
 * area added. Invert and HasOption are small helpers for sides and option flags.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public static class YUIAnnotationExtensions
{

    public static YUIAnnotation Annotate(this GameObject cObject, string text, YUIFloatingBoxAnchor.Side anchor = YUIFloatingBoxAnchor.Side.Top, float offset = 0f, TooltipOptions options = TooltipOptions.None, string groupTag = null, RectTransform targetParent = null)
    {
        RectTransform component = cObject.GetComponent<RectTransform>();
        YUIAnnotation result;
        if (component == null)
        {
            result = null;
        }
        else
        {
            result = component.Annotate(text, anchor, offset, options, groupTag, targetParent);
        }
        return result;
    }

    public static YUIAnnotation Annotate(this RectTransform cObject, string text, YUIFloatingBoxAnchor.Side anchor = YUIFloatingBoxAnchor.Side.Top, float offset = 0f, TooltipOptions options = TooltipOptions.None, string groupTag = null, RectTransform targetParent = null)
    {
        // targetParent defaults to the target itself, and OR-ing ShowOnStart means callers cannot
        // switch it off.
        YUIAnnotation result = new YUIAnnotation(text, new YUIFloatingBoxAnchor(cObject, targetParent ?? cObject, anchor, offset), options | TooltipOptions.ShowOnStart, groupTag);
        return result;
    }




    public static YUIAnnotation AnnotateOnHover(this GameObject cObject, string text, YUIFloatingBoxAnchor.Side anchor = YUIFloatingBoxAnchor.Side.Top, float offset = 0f, TooltipOptions options = TooltipOptions.None, string groupTag = null)
    {
        RectTransform component = cObject.GetComponent<RectTransform>();
        YUIAnnotation result;
        if (component == null)
        {
            result = null;
        }
        else
        {
            result = component.AnnotateOnHover(text, anchor, offset, options, groupTag);
        }
        return result;
    }

    public static YUIAnnotation AnnotateOnHover(this RectTransform cObject, string text, YUIFloatingBoxAnchor.Side anchor = YUIFloatingBoxAnchor.Side.Top, float offset = 0f, TooltipOptions options = TooltipOptions.None, string groupTag = null)
    {
        Selectable selectable = cObject.GetComponent<Selectable>();
        if (selectable == null)
        {
            // The added Button gets no transition, so its look stays unchanged, and its navigation
            // mode is set to None.
            selectable = cObject.gameObject.AddComponent<Button>();
            selectable.transition = Selectable.Transition.None;
            selectable.SetNavigationMode(Navigation.Mode.None);
            YUIAnnotationExtensions.CreateRaycastArea(cObject);
        }
        return selectable.AnnotateOnHover(text, anchor, offset, options, groupTag);
    }




    public static YUIAnnotation AnnotateOnHover(this Selectable cObject, string text, YUIFloatingBoxAnchor.Side anchor = YUIFloatingBoxAnchor.Side.Top, float offset = 0f, TooltipOptions options = TooltipOptions.None, string groupTag = null)
    {
        // Sticky is the option YUIAnnotation.OnConfigureTrigger checks before wiring hover or
        // click; ShowOnStart is not added here.
        return new YUIAnnotation(text, new YUIFloatingBoxAnchor(cObject, anchor, offset), options | TooltipOptions.Sticky, groupTag);
    }




    public static YUIFloatingBoxAnchor.Side Invert(this YUIFloatingBoxAnchor.Side anchor)
    {
        YUIFloatingBoxAnchor.Side result;
        switch (anchor)
        {
            case YUIFloatingBoxAnchor.Side.Top:
                result = YUIFloatingBoxAnchor.Side.Bottom;
                break;
            case YUIFloatingBoxAnchor.Side.Right:
                result = YUIFloatingBoxAnchor.Side.Left;
                break;
            case YUIFloatingBoxAnchor.Side.Bottom:
                result = YUIFloatingBoxAnchor.Side.Top;
                break;
            case YUIFloatingBoxAnchor.Side.Left:
                result = YUIFloatingBoxAnchor.Side.Right;
                break;
            default:
                // Center has no opposite, so it throws ArgumentException.
                throw new ArgumentException(string.Format("[YUIAnnotationExtensions] anchor '{0}' has no opposite.", anchor));
        }
        return result;
    }




    public static bool HasOption(this TooltipOptions options, TooltipOptions checkOption)
    {
        // True when any bit of checkOption is set, so a combined checkOption passes if even one of
        // its flags is present.
        return (options & checkOption) != TooltipOptions.None;
    }




    private static void CreateRaycastArea(RectTransform cObject)
    {
        GameObject gameObject = new GameObject("[YUIAnnotationRaycastArea]");
        RectTransform rectTransform = gameObject.AddComponent<RectTransform>();
        LayoutElement layoutElement = gameObject.AddComponent<LayoutElement>();
        // ignoreLayout keeps parent layout groups from positioning this child.
        layoutElement.ignoreLayout = true;
        rectTransform.SetParent(cObject, false);
        // Anchors from 0 to 1 with zero offsets stretch the child over the whole target.
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = (rectTransform.offsetMax = Vector2.zero);
        gameObject.AddComponent<EmptyGraphic>();
    }
}
