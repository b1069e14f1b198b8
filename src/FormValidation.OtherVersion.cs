/*
 * Checks form input fields against fixed constraints and marks failures with error hints placed
 * beside the field. Each enabled form instantiates a hint into a static template, and every later
 * error clones that template, so the form enabled most recently supplies it for all forms. A
 * failed field is switched to the Error style, which keeps further hints from stacking on it until
 * its hint removes itself on the next edit. Linked fields get empty hints tied to the main hint so
 * that they clear together.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Creates hints that display validation errors of forms
/// </summary>
public class FormValidation : MonoBehaviour {
   public const int EmailMinLength = 5;
   public const int EmailMaxLength = 150;
   public const int UsernameMinLength = 1;
   public const int UsernameMaxLength = 32;
   public const int PasswordMinLength = 4;
   public const int SongNameMaxLength = 40;
   public const int ArtistNameMaxLength = 40;
   public const int CollectionNameMaxLength = 40;
   public const int CollectionDescriptionMaxLength = 100;
   public GenericValidationErrorHint errorHintPrefab;
   public Button SubmitButton;

   private static GenericValidationErrorHint errorHint;
   bool wasInit = false;

   /// <summary>
   /// Constraint set for validation.
   /// </summary>
   public enum Constraint {
      NonEmpty,
      ValidEmail,
      ValidUsername,
      ValidEmailOrUsername,
      ValidPassword,
      ValidNewPassword
   }

   void OnEnable() {
      // Init parents the template under the second child and deactivates it, so the template stays
      // invisible and only serves as a source for clones.
      errorHint = Instantiate(errorHintPrefab);
      // add GenericErrorHint to the popUp
      errorHint.Init(transform.GetChild(1));

      // OnEnable runs on every activation, and wasInit keeps the return-key listeners from being
      // added more than once.
      if (SubmitButton != null && !wasInit) {
         // make the form submittable when return is pressed
         InputField[] inputFields = GetComponentsInChildren<InputField>();
         foreach(InputField inputFiel in inputFields) {
            inputFiel.onEndEdit.AddListener(delegate {
               // onEndEdit also fires when focus is lost, so the form is submitted only if Return
               // or keypad Enter went down this frame. Clearing the selection afterwards takes
               // focus off the field.
               if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
                  SubmitButton.onClick.Invoke();
                  UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
               }
            });
         }
         wasInit = true;
      }
   }

   public static bool ValidateInput(InputField inputField, Constraint constraint, bool showError = true, string errorText = "") {
      bool valid = IsValid(inputField, constraint);
      if (!valid && showError) {
         ShowError(inputField, errorText);
      }
      return valid;
   }

   protected static bool IsValid(InputField inputField, Constraint constraint) {
      bool valid = false;
      // Any constraint not handled below leaves valid false.
      switch (constraint) {
      case Constraint.NonEmpty:
         valid = !string.IsNullOrEmpty(inputField.text);
         break;
      case Constraint.ValidEmail:
         // The length must stay below EmailMaxLength, so at most 149 characters, and the whole
         // text must match the address pattern.
         valid = !string.IsNullOrEmpty(inputField.text) && inputField.text.Length < EmailMaxLength &&
                 Regex.IsMatch(
                    inputField.text,
                    "^(?:(?:[\\w`~!#$%^&*\\-=+;:{}'|,?\\/]+(?:(?:\\.(?:[\\w`~!#$%^&*\\-=+;:{}'|,?\\/]+))*\\.[\\w`~!#$%^&*\\-=+;:{}'|,?\\/]+)?))@(?:(?!\\-)[-A-Za-z0-9]+(?<!\\-)\\.)+[A-Za-z]{2,63}$");
         break;

      case Constraint.ValidUsername:
         // A username may not contain '@' and must be 1 to 32 characters long. For example, "anna"
         // passes and "a@b" fails; "a@b" also fails the email pattern, so ValidEmailOrUsername
         // rejects it.
         valid = !string.IsNullOrEmpty(inputField.text) && !inputField.text.Contains("@") &&
                 inputField.text.Length >= UsernameMinLength && inputField.text.Length <= UsernameMaxLength;
         break;

      case Constraint.ValidEmailOrUsername:
         valid = IsValid(inputField, Constraint.ValidEmail) || IsValid(inputField, Constraint.ValidUsername);
         break;

      case Constraint.ValidPassword:
         // Existing passwords are only checked for being non-empty. The minimum length applies
         // only to new ones, so "abc" passes here but fails ValidNewPassword.
         valid = !string.IsNullOrEmpty(inputField.text);
         break;

      case Constraint.ValidNewPassword:
         valid = !string.IsNullOrEmpty(inputField.text) && inputField.text.Length >= PasswordMinLength;
         break;
      }
      return valid;
   }

   public static GenericValidationErrorHint ShowError(InputField inputField) {
      return ShowError(inputField, Vector3.zero, string.Empty);
   }

   public static GenericValidationErrorHint ShowError(InputField inputField, string hintText) {
      return ShowError(inputField, Vector3.zero, hintText);
   }


   public static GenericValidationErrorHint ShowError(InputField inputField, params InputField[] linkedInputFields) {
      return ShowError(inputField, Vector3.zero, string.Empty, linkedInputFields);
   }

   public static GenericValidationErrorHint ShowError(InputField inputField, Vector3 offset, string hintText, params InputField[] linkedInputFields) {
      GenericValidationErrorHint hint = DisplayErrorInField(inputField, offset, hintText);
      // Each linked field gets an empty-text hint of its own. Linking it to the main hint lets an
      // edit to the main field clear them together.
      foreach(InputField linkedInputField in linkedInputFields) {
         GenericValidationErrorHint linkedHint = ShowError(linkedInputField);
         if (hint != null) {
            hint.LinkHint(linkedHint);
         }
      }
      return hint;
   }

   public static GenericValidationErrorHint ShowError(InputField inputField, Vector3 offset, string hintText = "", bool multiLine = true) {
      GenericValidationErrorHint hint = DisplayErrorInField(inputField, offset, hintText, multiLine);
      return hint;
   }

   private static GenericValidationErrorHint DisplayErrorInField(InputField inputField, Vector3 offset, string hintText, bool multiLine = true) {
      InputDecorator decorator = inputField.GetComponent<InputDecorator>();
      GenericValidationErrorHint newHint = null;
      // A field already styled as Error keeps its existing hint, so a repeated error returns null
      // instead of adding another hint.
      if (decorator.Style != InputDecorator.InputStyle.Error && errorHint != null) {
         newHint = CreateNewHint(inputField.transform);
         newHint.IsMultiLine = multiLine;
         // Places the hint half the field's width to the right of the field's position, plus the
         // caller's offset, converted through the hint's transform.
         newHint.Show(inputField, hintText,
                       inputField.transform.position + newHint.RectTransform.TransformVector(Vector3.right * inputField.GetComponent<RectTransform>().rect.width * 0.5f + offset));
         if (hintText == string.Empty) {
            // With no text the hint is deactivated but still listens for edits, so editing the
            // field still restores its default style.
            newHint.HideIconAndText();
         }
      }
      decorator.SetStyle(InputDecorator.InputStyle.Error);
      return newHint;
   }

   private static GenericValidationErrorHint CreateNewHint(Transform parentTransform) {
      GenericValidationErrorHint hint = Instantiate(errorHint);
      hint.Init(parentTransform);
      return hint;
   }
}
