/*
 * Base for popups that fade in, point at an anchor with an arrow and close when their own root is
 * clicked. Awake fetches the CanvasGroup, fades in and registers the click. That click runs
 * HandleBackgroundClick and then Close: the close callback fires first, then the popup fades out
 * and destroys itself. While enabled, the popup turns off multi-touch input. It keeps lists of
 * active and enabled actions with overridable change hooks, and TriggerEditorAction forwards
 * actions to the callback set by SetActionCallback.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class PositionedPopup : MonoBehaviour
{
    [SerializeField] protected Transform pointer;
    [SerializeField] protected Transform content;
    [SerializeField] protected GameObject background;
    protected CanvasGroup canvasGroup;

    protected float pointerXOffset;
    protected float pointerYOffset;

    protected EditorTabEvent.NoteActionCallback editorActionCallback;

    protected Action onCloseCallback;

    private bool isMultiTouchEnabledByDefault;

    private List<EditorTabEvent.EditorActions> activeActions = new List<EditorTabEvent.EditorActions>();
    private List<EditorTabEvent.EditorActions> enabledActions = new List<EditorTabEvent.EditorActions>();

    protected virtual void Awake()
    {
        // Only a still-unset canvasGroup is fetched and faded in; a subclass that assigns it
        // before calling base.Awake gets no fade-in.
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            DoFadeIn();
        }

        AddEventTriggers();
    }

    private void OnEnable()
    {
        // The saved value is whatever held when this popup was enabled, so overlapping popups
        // restore the original setting only if they are disabled in the reverse order of enabling.
        isMultiTouchEnabledByDefault = Input.multiTouchEnabled;
        Input.multiTouchEnabled = false;
    }

    private void OnDisable()
    {
        Input.multiTouchEnabled = isMultiTouchEnabledByDefault;
    }

    public void SetActionCallback(EditorTabEvent.NoteActionCallback callback)
    {
        editorActionCallback = callback;
    }

    public void SetOnCloseCallback(Action callback)
    {
        onCloseCallback = callback;
    }

    public void SetActionActive(EditorTabEvent.EditorActions action, bool active)
    {
        // The list acts as a set: Contains guards Add so an action is stored once, yet the hook
        // below runs on every call, even when nothing changed.
        if (activeActions.Contains(action))
        {
            if (!active)
            {
                activeActions.Remove(action);
            }
        }
        else
        {
            if (active)
            {
                activeActions.Add(action);
            }
        }
        OnActionActiveToggled(action, active);
    }

    public void SetActionEnabled(EditorTabEvent.EditorActions action, bool enabled)
    {
        if (enabledActions.Contains(action))
        {
            if (!enabled)
            {
                enabledActions.Remove(action);
            }
        }
        else
        {
            if (enabled)
            {
                enabledActions.Add(action);
            }
        }
        OnActionEnabledToggled(action, enabled);
    }

    public bool IsActionActive(EditorTabEvent.EditorActions action)
    {
        return activeActions.Contains(action);
    }

    protected virtual void OnActionActiveToggled(EditorTabEvent.EditorActions action, bool active)
    {
        
    }

    protected virtual void OnActionEnabledToggled(EditorTabEvent.EditorActions action, bool enabled)
    {
        
    }

    public void ReAnchor(Canvas canvas, Transform anchorTransform, Vector2 sizeDelta)
    {
        RectTransformUtilities.SetRawSize(transform.GetComponent<RectTransform>(), anchorTransform, canvas, sizeDelta);
    }

    /// <summary>
    /// Without a pointer nothing moves. Each case pins the pointer to the middle of the left,
    /// bottom or top edge, or to the right edge by default, then adds the offsets; for DOWN with
    /// offsets (80, 0) it sits at (80, -5).
    /// </summary>
    public virtual void SetPopupPointerDirection(PointerDirection direction)
    {
        if (pointer == null)
        {
            return;
        }
        RectTransform pointerRect = pointer.GetComponent<RectTransform>();
        switch (direction)
        {
            case PointerDirection.LEFT :
                pointerRect.anchorMax = new Vector2(0, 0.5f);
                pointerRect.anchorMin = new Vector2(0, 0.5f);
                pointerRect.anchoredPosition = new Vector2(-5 + pointerXOffset, pointerYOffset);
                pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                break;
            case PointerDirection.DOWN :
                pointerRect.anchorMax = new Vector2(0.5f, 0);
                pointerRect.anchorMin = new Vector2(0.5f, 0);
                pointerRect.anchoredPosition = new Vector2(pointerXOffset, -5 + pointerYOffset);
                pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
                break;
            case PointerDirection.UP :
                pointerRect.anchorMax = new Vector2(0.5f, 1);
                pointerRect.anchorMin = new Vector2(0.5f, 1);
                pointerRect.anchoredPosition = new Vector2(pointerXOffset, -5 + pointerYOffset);
                pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                break;
            default:
                pointerRect.anchorMax = new Vector2(1, 0.5f);
                pointerRect.anchorMin = new Vector2(1, 0.5f);
                pointerRect.anchoredPosition = new Vector2(-5 + pointerXOffset, pointerYOffset);
                pointer.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                break;
        }
    }

    public void Close()
    {
        // The callback runs before the fade; if it destroyed this popup, Unity's overloaded ==
        // makes this compare equal to null and no fade starts.
        if (onCloseCallback != null)
        {
            onCloseCallback.Invoke();
        }
        if (this == null)
        {
            return;
        }
        DoFadeOut(DestroyPopup);
    }

    protected virtual void DoFadeIn()
    {
        if (canvasGroup != null)
        {
            // Alpha is zeroed before DoAlpha so the fade starts fully transparent; no completion
            // callback is passed.
            canvasGroup.alpha = 0;
            GetComponent<CanvasGroup>().DoAlpha(5.0f, null);
        }
    }

    protected virtual void DoFadeOut(Action fadeCompleteCallback = null)
    {
        if (canvasGroup != null)
        {
            GetComponent<CanvasGroup>().DoAlpha(5.0f, fadeCompleteCallback);
        }
        else if (fadeCompleteCallback != null)
        {
            fadeCompleteCallback.Invoke();
        }
    }

    protected virtual void HandleBackgroundClick()
    {
        Close();
    }

    private void DestroyPopup()
    {
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    protected void TriggerEditorAction(EditorTabEvent.EditorActions action)
    {
        // With no callback set the action is dropped; the popup's gameObject goes along as the
        // sender.
        if (editorActionCallback != null)
        {
            editorActionCallback.Invoke(action, gameObject);
        }
    }

    protected void AddEventTriggers()
    {
        // Subclasses override HandleBackgroundClick to report their state before calling the base
        // version, which closes the popup.
        gameObject.AddEventTrigger(EventTriggerType.PointerClick, HandleBackgroundClick);
    }
}
