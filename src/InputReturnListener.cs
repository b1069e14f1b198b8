/*
 * Raises OnReturnPressed when editing of the InputField on the same object ends by Return or
 * keypad Enter. It ignores other causes such as the field losing focus. It checks the key state in
 * the frame onEndEdit fires.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class InputReturnListener : MonoBehaviour
{
    [Serializable]
    public class OnReturnPressedEvent : UnityEngine.Events.UnityEvent<InputField> {}

    public OnReturnPressedEvent OnReturnPressed;

    private InputField inputField;

    private static bool IsReturnPressed()
    {
        return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
    }

    private void Start()
    {
        inputField = GetComponent<InputField>();
        inputField.onEndEdit.AddListener(CheckForReturn);
    }

    private void OnDestroy()
    {
        // inputField is null if Start never ran, so there is nothing to unhook.
        if (inputField != null)
        {
            inputField.onEndEdit.RemoveListener(CheckForReturn);
        }
    }

    private void CheckForReturn(string text)
    {
        // onEndEdit also fires on focus loss. A key-down in the same frame shows Return caused it.
        if (OnReturnPressed != null && IsReturnPressed())
        {
            OnReturnPressed.Invoke(inputField);
        }
    }
}
