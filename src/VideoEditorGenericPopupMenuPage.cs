/*
 * Popup that edits one action name in a text field and returns the result through the callback
 * given to Show. Apply sends the field's text and Remove sends an empty string, which the caller
 * can treat as deletion; both close the popup, but with no callback set an error is shown and the
 * popup stays open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VideoEditorGenericPopupMenuPage : AnimatedMenuPage<VideoEditorGenericPopupMenuPage>
{
    [SerializeField]
    private InputField actionName;

    private Action<string> onActionCallback;

    public static void Show(string currentActionName, Action<string> onActionCallback)
    {
        var page = CreateInstance();
        page.ShowInstance(currentActionName, onActionCallback);
    }

    private void ShowInstance(string currentActionName, Action<string> onActionCallback)
    {
        this.onActionCallback = onActionCallback;
        this.actionName.text = currentActionName;
        this.Open();
    }

    public void OnApplyButtonPressed()
    {
        if (this.onActionCallback != null)
        {
            this.onActionCallback(this.actionName.text);
            this.Close();
        }
        else
        {
            ErrorHandling.ShowEditGenericButtonsError();
        }
    }

    public void OnRemoveButtonPressed()
    {
        if (this.onActionCallback != null)
        {
            this.onActionCallback(string.Empty);
            this.Close();
        }
        else
        {
            ErrorHandling.ShowEditGenericButtonsError();
        }
    }
}
