/*
 * Base for popups placed next to another transform with a pointer arrow. It fades in on Awake,
 * closes on a pointer click on its own GameObject, and reports chosen editor actions to a callback
 * together with that GameObject. It also keeps a set of active editor actions that subclasses can
 * react to through OnActionActiveToggled. Closing runs the close callback first, then fades out
 * and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class PositionedPopup : MonoBehaviour
{
  [SerializeField] protected Transform pointer;
  [SerializeField] protected Transform content;
  [SerializeField] protected GameObject background;
  protected CanvasGroup canvasGroup;

  protected float pointerXOffset;
  protected float pointerYOffset;

  protected ActionWithGameObjectCallback editorActionCallback;
  protected Action onCloseCallback;

  List<EditorAction> activeActions;

  protected virtual void Awake()
  {
    if (activeActions == null)
    {
      activeActions = new List<EditorAction>();
    }

    // The fade-in runs only when the CanvasGroup is first looked up here, and DoFadeIn does
    // nothing if the object has no CanvasGroup.
    if (canvasGroup == null)
    {
      canvasGroup = GetComponent<CanvasGroup>();
      DoFadeIn();
    }

    AddEventTriggers();
  }

  void OnEnable()
  {
    // This is a global Input setting, so it affects every touch in the app while a popup is
    // enabled, and disabling any one popup turns multi-touch back on even if another popup is
    // still open.
    Input.multiTouchEnabled = false;
  }

  void OnDisable()
  {
    Input.multiTouchEnabled = true;
  }

  public void SetActionCallback(ActionWithGameObjectCallback argCallback)
  {
    editorActionCallback = argCallback;
  }

  public void SetOnCloseCallback(Action argCallback)
  {
    onCloseCallback = argCallback;
  }

  /// <summary>
  /// The list works as a set: adding an action already present, or removing one that is absent,
  /// changes nothing, but OnActionActiveToggled is still called every time.
  /// </summary>
  public void SetActionActive(EditorAction action, bool active)
  {
    if (activeActions.Contains(action))
    {
      if(!active)
      {
        activeActions.Remove(action);
      }
    }
    else
    {
      if(active)
      {
       activeActions.Add(action); 
      }
    }

    OnActionActiveToggled(action, active);
  }

  public bool IsActionActive(EditorAction action)
  {
    return activeActions.Contains(action);
  }

  protected virtual void OnActionActiveToggled(EditorAction action, bool active)
  {

  }

  public void ReAnchor(Canvas argCanvas, Transform argTransform, Vector2 argPositionOffset)
  {
    ExtensionMethods.RectTransformExtensions.TranslateRectTransformIntoCanvasSpace(
      GetComponent<RectTransform>(),
      argTransform,
      argCanvas,
      argPositionOffset);
  }

  public virtual void SetPopupPointerDirection(ExtensionMethods.CanvasCoordinateExtensions.Direction dir)
  {
    RectTransform pointerRect = pointer.GetComponent<RectTransform>();
    switch(dir)
    {
      case ExtensionMethods.CanvasCoordinateExtensions.Direction.LEFT:
        pointerRect.anchorMax = new Vector2(0, .5f);
        pointerRect.anchorMin = new Vector2(0, .5f);
        // Each direction anchors the arrow to the midpoint of a different edge and nudges it 5
        // units outward; for example, LEFT with pointerXOffset 80 places it at (75,
        // pointerYOffset) from the left edge, unrotated.
        pointerRect.anchoredPosition = new Vector2(-5f + pointerXOffset, pointerYOffset);
        pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
      break;

      case ExtensionMethods.CanvasCoordinateExtensions.Direction.DOWN:
        pointerRect.anchorMax = new Vector2(0.5f, 0f);
        pointerRect.anchorMin = new Vector2(0.5f, 0f);
        pointerRect.anchoredPosition = new Vector2(pointerXOffset, -5f + pointerYOffset);
        pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
      break;

      case ExtensionMethods.CanvasCoordinateExtensions.Direction.UP:
        pointerRect.anchorMax = new Vector2(0.5f, 1f);
        pointerRect.anchorMin = new Vector2(0.5f, 1f);
        pointerRect.anchoredPosition = new Vector2(pointerXOffset, 5f + pointerYOffset);
        pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
      break;

      default:
        // Other directions keep whatever anchors the arrow already has and only reset its position
        // and rotation the same way as LEFT.
        pointerRect.anchoredPosition = new Vector2(-5f + pointerXOffset, pointerYOffset);
        pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
      break;
    }
  }

  public void Close()
  {
    // The close callback fires before the fade starts, so it runs even though destruction happens
    // later.
    if (onCloseCallback != null)
    {
      onCloseCallback.Invoke();
    }

    if(this.gameObject == null)
    {
      return;
    }

    DoFadeOut(() => { DestroyPopup(); });
  }
  
  protected virtual void DoFadeIn()
  {
    if(canvasGroup != null)
    {
      canvasGroup.alpha = 0;
      GetComponent<CanvasGroup>().FadeIn(5f, null);
    }
  }

  protected virtual void DoFadeOut(Action argCallback = null)
  {
    if(canvasGroup != null)
    {
      GetComponent<CanvasGroup>().FadeIn(5f, argCallback);
    }
    else if(argCallback != null)
    {
      argCallback();
    }
  }

  void DestroyPopup()
  {
    if(this.gameObject != null)
    {
      Destroy(this.gameObject);
    }
  }

  protected virtual void HandleBackgroundClick()
  {
    Close();
  }

  protected void TriggerEditorAction(EditorAction actionType)
  {
    if(editorActionCallback != null)
    {
      editorActionCallback(actionType, this.gameObject);
    }
  }

  void AddEventTriggers()
  {
    this.gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, HandleBackgroundClick);
  }
}
