/*
 * Checks the text of a UI InputField against one of several rules and marks failed fields with an
 * error style and, when possible, a floating hint. OnEnable clones the hint prefab into a static
 * template, and CreateNewHint copies that template for each error, so the template is shared by
 * every FormValidation in the scene and the one enabled last wins. ValidateInput runs IsValid and,
 * on failure, calls ShowError. ShowError goes through DisplayErrorInField, which creates at most
 * one hint per field until that field leaves the Error style.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

public class FormValidation : MonoBehaviour
{
    public enum Validation
    {
        NonEmpty,
        ValidEmail,
        ValidUsername,
        ValidEmailOrUsername,
        ValidPassword,
        ValidNewPassword
    }

    public const int EmailMaxLength = 150;
    public const int UsernameMinLength = 1;
    public const int UsernameMaxLength = 32;
    public const int PasswordMinLength = 4;

    public const int SongNameMaxLength = 40;
    public const int ArtistNameMaxLength = 40;
    public const int CollectionNameMaxLength = 40;
    public const int CollectionDescriptionMaxLength = 100;

    public GenericValidationErrorHint errorHintPrefab;

    public Transform ErrorMessageParent;

    /// <summary>
    /// The shared template that every new hint is cloned from. While it is null, fields are still
    /// styled as errors but get no hint.
    /// </summary>
    private static GenericValidationErrorHint errorHint;

    private void OnEnable()
    {
        // The template is kept hidden, because its own Init calls Hide. Its parent is this
        // object's second child.
        errorHint = Instantiate(errorHintPrefab);
        errorHint.Init(transform.GetChild(1), ErrorMessageParent);
    }

    public static bool ValidateInput(InputField field, Validation validation, bool display = true, string errorText = "")
    {
        // When display is false, this only checks the rule. This lets a caller test a field
        // silently.
        bool valid = IsValid(field, validation);

        if (!valid && display)
        {
            ShowError(field, errorText);
        }

        return valid;
    }

    protected static bool IsValid(InputField field, Validation validation)
    {
        // An enum value not handled below leaves this false, so it fails validation.
        var isValid = false;

        switch (validation)
        {
            case Validation.NonEmpty:
                isValid = !string.IsNullOrEmpty(field.text);
                break;

            case Validation.ValidEmail:
                // The length check is strict, so 149 characters pass and 150 fail. The pattern
                // needs a local part, an @, and one or more domain labels that neither start nor
                // end with a hyphen. These are followed by a final label of 2 to 63 letters.
                isValid = !string.IsNullOrEmpty(field.text) &&
                          field.text.Length < EmailMaxLength &&
                          Regex.IsMatch(field.text, @"^(?:(?:[\w`~!#$%^&*\-=+;:{}'|,?\/]+(?:(?:\.(?:[\w`~!#$%^&*\-=+;:{}'|,?\/]+))*\.[\w`~!#$%^&*\-=+;:{}'|,?\/]+)?))@(?:(?!\-)[-A-Za-z0-9]+(?<!\-)\.)+[A-Za-z]{2,63}$");
                break;

            case Validation.ValidUsername:
                // The non-empty check already ensures a length of at least 1. The upper bound
                // means a 32-character name passes and a 33-character name fails. Any text
                // containing @ is rejected here.
                isValid = !string.IsNullOrEmpty(field.text) &&
                          !field.text.Contains("@") &&
                          field.text.Length >= UsernameMinLength &&
                          field.text.Length <= UsernameMaxLength;
                break;

            case Validation.ValidEmailOrUsername:
                // Text with an @ can only pass through the email branch. Text without one passes
                // if it is 1 to 32 characters long.
                isValid = IsValid(field, Validation.ValidEmail) || IsValid(field, Validation.ValidUsername);
                break;

            case Validation.ValidPassword:
                isValid = !string.IsNullOrEmpty(field.text);
                break;

            case Validation.ValidNewPassword:
                // A new password needs at least 4 characters, so "abc" fails. The plain
                // ValidPassword rule accepts any non-empty text.
                isValid = !string.IsNullOrEmpty(field.text) && (field.text.Length >= PasswordMinLength);
                break;
        }

        return isValid;
    }

    public static GenericValidationErrorHint ShowError(InputField field)
    {
        return ShowError(field, Vector3.zero, string.Empty);
    }

    public static GenericValidationErrorHint ShowError(InputField field, string errorText)
    {
        return ShowError(field, Vector3.zero, errorText);
    }

    /// <summary>
    /// Each linked field is marked with an empty message, so it gets the error style and a hidden
    /// hint. Typing in the main field then clears those linked hints too.
    /// </summary>
    public static GenericValidationErrorHint ShowError(InputField field, params InputField[] links)
    {
        return ShowError(field, Vector3.zero, string.Empty, links);
    }

    public static GenericValidationErrorHint ShowError(InputField field, Vector3 offset, string errorText, params InputField[] links)
    {
        var mainHint = DisplayErrorInField(field, offset, errorText);

        // Linked fields are styled even when the main field was already in error and mainHint is
        // null. In that case they are just not linked to it.
        foreach (var link in links)
        {
            var linkHint = ShowError(link);
            if (mainHint != null)
            {
                mainHint.LinkHint(linkHint);
            }
        }

        return mainHint;
    }

    public static GenericValidationErrorHint ShowError(InputField field, Vector3 offset, string errorText = "", bool multiline = true, Transform textParent = null)
    {
        var mainHint = DisplayErrorInField(field, offset, errorText, multiline, textParent);

        return mainHint;
    }

    private static GenericValidationErrorHint DisplayErrorInField(InputField field, Vector3 offset, string errorText, bool multiline = true, Transform textParent = null)
    {
        var decorator = field.GetComponent<InputDecorator>();
        GenericValidationErrorHint hint = null;

        // A field already in Error style gets no new hint and this returns null. This stops hints
        // from stacking when validation fails twice.
        if (decorator.Style != InputDecorator.DecorationStyle.Error && errorHint != null)
        {
            hint = CreateNewHint(field.transform, textParent);
            hint.IsMultiLine = multiline;
            // The hint is placed half the field's width to the right of the field's position, plus
            // offset. The vector is turned into world space by the hint's own RectTransform.
            hint.Show(field, errorText, field.transform.position + hint.RectTransform.TransformVector(Vector3.right * field.GetComponent<RectTransform>().rect.width * 0.5f + offset));

            // With no text, the hint is hidden but stays alive with its input listener. Typing
            // still calls Remove, which resets the field's style.
            if (errorText == string.Empty)
            {
                hint.Hide();
            }
        }

        // This runs whether or not a hint was made, so a later call on the same field skips hint
        // creation.
        decorator.SetStyle(InputDecorator.DecorationStyle.Error);

        return hint;
    }

    private static GenericValidationErrorHint CreateNewHint(Transform parent, Transform textParent)
    {
        var hint = Instantiate(errorHint);
        hint.Init(parent, textParent);
        return hint;
    }
}
