/*
 * An error hint bound to one input field. Showing the hint registers a listener, so the first edit
 * to the field removes the hint: this resets the field's style to Default, raises Removed and
 * destroys the object. Hints linked to it are removed in the same step, and each one drops out of
 * the list when it is removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Shows a validation error hint next to an input field; deletes the hint if the input field content changes
/// </summary>
public class GenericValidationErrorHint : MonoBehaviour {
   public Text textError;
   public List<GenericValidationErrorHint> linkedHints = new List<GenericValidationErrorHint>();

   public event Action Removed;


   InputField field;
   UnityAction<string> inputChangedListener;
   bool isMultiLine = true;
   public bool IsMultiLine { 
      get {
         return isMultiLine;
      }
      set {
         // The wrap mode changes only when the value differs from the stored flag, which starts as
         // true.
         if (value != isMultiLine) {
            SetTextMultiline(value);
         }

         isMultiLine = value;
      }
   }

   public RectTransform RectTransform { get; private set; }


   public void Init(Transform parentTransform) {
      RectTransform = GetComponent<RectTransform>();
      RectTransform.SetParent(parentTransform);
      // Reparenting can change the local scale, so it is reset, and the hint starts inactive until
      // Show.
      RectTransform.localScale = Vector3.one;
      gameObject.SetActive(false);
   }

   public void Show(InputField showForField, string viewText, Vector3 position) {
      textError.text = viewText;
      RectTransform.position = position;
      gameObject.SetActive(true);

    field = showForField;
      // remove this hint when input field value changes
      inputChangedListener = (_) => {
         ValidatedInputChanged();
      };
    field.onValueChanged.AddListener(inputChangedListener);
   }

   public void LinkHint(GenericValidationErrorHint linkedHint) {
      linkedHints.Add(linkedHint);
      linkedHint.Removed += () => linkedHints.Remove(linkedHint);
   }

   public void Remove() {
      field.GetComponent<InputDecorator>().SetStyle(InputDecorator.InputStyle.Default);
      if (Removed != null) {
         Removed();
      }
      Destroy(gameObject);
   }

   public void HideIconAndText() {
      gameObject.SetActive(false);
   }

   private void SetTextMultiline(bool value) {
      textError.horizontalOverflow = value ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow;
   }

   private void ValidatedInputChanged() {
      // Works on a copy because each linked Remove raises Removed, which deletes that hint from
      // linkedHints during the loop.
      List<GenericValidationErrorHint> linkedHintsCopy = new List<GenericValidationErrorHint>(linkedHints);
      foreach(GenericValidationErrorHint linkedHint in linkedHintsCopy) {
         // Listeners are detached first so that later edits do not reach destroyed hints.
         linkedHint.RemoveInputEventListener();
         linkedHint.Remove();
      }
      RemoveInputEventListener();
      Remove();
   }

   private void RemoveInputEventListener() {
    field.onValueChanged.RemoveListener(inputChangedListener);
   }
}
