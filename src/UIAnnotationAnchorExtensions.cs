/*
 * Provides entry points for attaching annotations. Annotate places a box on an element without a
 * trigger, so the box is destroyed when dismissed, and a Button on that element dismisses it on
 * click. Hint gives an element a Selectable trigger, adding a Button and a full-size raycast child
 * when it has none, so the annotation can respond to taps or hover. GetOppposite maps each side to
 * its opposite and is used by UIAnnotation to choose which arrow to show.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIAnnotationAnchor = YUIFloatingBoxAnchor.Side;

public static class UIAnnotationAnchorExtensions
{
    public static UIAnnotation Annotate(this GameObject gameObject, string message, UIAnnotationAnchor anchor = UIAnnotationAnchor.Top, bool usePointingAnimation = false, float anchorOffset = 0F, Color32? color = null)
    {
        var rectTransform = gameObject.GetComponent<RectTransform>();

        // A GameObject without a RectTransform gets no annotation, and the method returns null.
        if (rectTransform == null)
        {
            return null;
        }

        return rectTransform.Annotate(message, anchor, usePointingAnimation, anchorOffset, color);
    }

    public static UIAnnotation Annotate(this RectTransform rectTransform, string message, UIAnnotationAnchor anchor = UIAnnotationAnchor.Top, bool usePointingAnimation = false, float anchorOffset = 0F, Color32? color = null)
    {
        var annotation = UIAnnotation.Create(rectTransform, message, anchor, usePointingAnimation, anchorOffset, color);
        var button = rectTransform.gameObject.GetComponent<Button>();
        
        if(button!=null) //Hack to enable configuring states(highlighted, pressed) triggering when using annotated buttons.       
        {
            // AddTo ties the click subscription to the annotation's lifetime, so it ends when the
            // annotation is destroyed.
            button.OnClickAsObservable().Subscribe(ign=>annotation.Dismiss()).AddTo(annotation);
        }
                
        return annotation;
    }
    
    public static UIAnnotation Hint(this RectTransform hotspot, string message, UIAnnotationAnchor anchor = UIAnnotationAnchor.Top, bool isShownOnStart = false, bool usePointingAnimation = false, float anchorOffset = 0F, Color32? color = null)
    {
        // An element without a Selectable gets a plain Button with no visual transition. It serves
        // only as the trigger for pointer events.
        var hotspotControl = hotspot.GetComponent<Selectable>();

        // Add a dummy Selectable and a trigger hotspot
        if (hotspotControl == null)
        {
            hotspotControl = hotspot.gameObject.AddComponent<Button>();
            hotspotControl.transition = Selectable.Transition.None;
            hotspotControl.interactable = true;

            AddRaycastingArea(hotspot);
        }

        return hotspotControl.Hint(message, anchor, isShownOnStart, usePointingAnimation, anchorOffset, color);
    }

    public static UIAnnotation Hint(this Selectable hotspotControl, string message, UIAnnotationAnchor anchor = UIAnnotationAnchor.Top, bool isShownOnStart = false, bool usePointingAnimation = false, float anchorOffset = 0F, Color32? color = null)
    {
        // With the default isShownOnStart of false, the hint appears only through its trigger.
        var annotation = UIAnnotation.Create(hotspotControl, message, anchor, isShownOnStart, usePointingAnimation, anchorOffset, color);

        return annotation;
    }

    public static UIAnnotationAnchor GetOppposite(this UIAnnotationAnchor anchor)
    {
        switch (anchor)
        {
          case UIAnnotationAnchor.Top:
            return UIAnnotationAnchor.Bottom;
          case UIAnnotationAnchor.Right:
            return UIAnnotationAnchor.Left;
          case UIAnnotationAnchor.Bottom:
            return UIAnnotationAnchor.Top;
          case UIAnnotationAnchor.Left:
            return UIAnnotationAnchor.Right;
            
          default:
              // Only the four sides have opposites. Any other value throws.
              throw new ArgumentException(string.Format("[UIAnnotationAnchorExtensions] anchor '{0}' has no opposite.", anchor));
        }
    }

    /// <summary>
    /// Adds a child stretched over the whole hotspot, with full anchors and zero offsets, that
    /// holds an EmptyGraphic. Setting ignoreLayout keeps any layout group on the hotspot from
    /// moving or resizing it.
    /// </summary>
    private static void AddRaycastingArea(RectTransform hotspot)
    {
        var childGameObject = new GameObject("[UIAnnotationRaycastArea]");

        var childRectTransform = childGameObject.AddComponent<RectTransform>();
        var layoutElement = childGameObject.AddComponent<LayoutElement>();
        layoutElement.ignoreLayout = true;
        
        childRectTransform.SetParent(hotspot, false);
        childRectTransform.anchorMin = Vector2.zero;
        childRectTransform.anchorMax = Vector2.one;
        childRectTransform.offsetMin = childRectTransform.offsetMax = Vector2.zero;

        childGameObject.AddComponent<EmptyGraphic>();
    }
}
