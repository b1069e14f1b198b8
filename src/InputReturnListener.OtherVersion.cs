using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Invokes an action when the return key is pressed while an input field has focus.
/// </summary>
[RequireComponent(typeof(InputField))]
public class InputReturnListener : MonoBehaviour {
   public ReturnAction OnReturnPressed;
   InputField inputField;

   static bool IsReturnPressed() {
      return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
   }

   // Use this for initialization
   void Start() {
      inputField = GetComponent<InputField>();
      inputField.onEndEdit.AddListener(CheckForReturn);
   }

   /// <summary>
   /// inputField is null if Start never ran, and then there is nothing to detach.
   /// </summary>
   void OnDestroy() {
      if (inputField != null) {
         inputField.onEndEdit.RemoveListener(CheckForReturn);
      }
   }

   /// <summary>
   /// onEndEdit also fires on focus loss, so the action runs only when Return or keypad Enter was
   /// pressed this frame.
   /// </summary>
   void CheckForReturn(string dummy) {
      if (OnReturnPressed != null && IsReturnPressed()) {
         OnReturnPressed.Invoke(inputField);
      }
   }

   /// <summary>
   /// A concrete non-generic subclass lets Unity serialize the event and show it in the Inspector.
   /// </summary>
   [Serializable]
   public class ReturnAction : UnityEvent<InputField> { }
}
