/*
 * Binds validation to one input field and raises events around its error hints so that other
 * components can react. ValidationErrorDisplayed fires before the hint is created, and
 * ValidationErrorHidden is attached to the hint's Removed event. ValidationHideAdditional fires
 * only from the single-line path that ValidateInput uses.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Form validation for a single input field that raises events when validation errors are shown or hidden
/// </summary>
public class FormValidationWithEvents : FormValidation {
    public InputField field;

   public event Action ValidationErrorDisplayed;
   public event Action ValidationErrorHidden;
   public event Action ValidationHideAdditional;


   public bool ValidateInput(FormValidation.Constraint constraint, bool showError = true, string errorText = "") {
      bool valid = FormValidation.IsValid(field, constraint);
      if (!valid && showError) {
         // A failure shows a single-line hint 70 units right of the default spot and also raises
         // ValidationHideAdditional.
         ShowError(new Vector3(70, 0, 0), errorText, false, true);
      }
      return valid;
   }

   public void ShowError() {
      ShowError(Vector3.zero, string.Empty);
   }

   public void ShowError(string hintText) {
      ShowError(Vector3.zero, hintText);
   }

   public void ShowError(Vector3 offset, string hintText, params InputField[] linkedInputFields) {
      if(ValidationErrorDisplayed != null) {
         ValidationErrorDisplayed();
      }
      GenericValidationErrorHint hint = FormValidation.ShowError(field, offset, hintText, linkedInputFields);
      if (hint != null) {
         // Adds the delegate held at this moment, so handlers that subscribe to
         // ValidationErrorHidden later are not called for this hint. A null hint means the field
         // was already in error.
         hint.Removed += ValidationErrorHidden;
      }
   }

   public void ShowError(Vector3 offset, string hintText = "", bool multiLine = true, bool hideAdditional = false) {
      if (ValidationErrorDisplayed != null) {
         ValidationErrorDisplayed();
      }
      GenericValidationErrorHint hint = FormValidation.ShowError(field, offset, hintText, multiLine);
      if (hint != null) {
         hint.Removed += ValidationErrorHidden;
      }
      if (hideAdditional && ValidationHideAdditional != null) {
         ValidationHideAdditional();
      }
   }

}
