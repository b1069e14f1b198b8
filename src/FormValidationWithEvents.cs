/*
 * Extends FormValidation for one assigned field and raises events around showing an error.
 * Listeners such as a component that hides other objects can react through them. ValidateInput
 * checks the field and shows the error with a fixed offset unless told not to. Each ShowError
 * raises ValidationErrorDisplayed first. It then attaches ValidationErrorHidden to the created
 * hint's Removed event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FormValidationWithEvents : FormValidation
{
    public new InputField field;

    public event Action ValidationErrorDisplayed;
    public event Action ValidationErrorHidden;
    public event Action ValidationHideAdditional;

    /// <summary>
    /// The sideways offset used by ValidateInput unless ignoreShowErrorLogin is set.
    /// </summary>
    private static readonly Vector3 ShowErrorLoginVector = new Vector3(70, 0, 0);

    public bool ValidateInput(Validation validation, bool display = true, string errorText = "", bool rightError = false, bool ignoreShowErrorLogin = false)
    {
        bool valid = FormValidation.IsValid(field, validation);
        if (!valid && display)
        {
            // The rightError argument goes into the multiline parameter. The last argument asks
            // listeners of ValidationHideAdditional to hide their extra objects.
            if (ignoreShowErrorLogin)
            {
                ShowError(Vector3.zero, errorText, rightError, true);
            }
            else
            {
                ShowError(ShowErrorLoginVector, errorText, rightError, true);
            }
        }
        return valid;
    }

    public void ShowError(string errorText)
    {
        ShowError(Vector3.zero, errorText);
    }

    public void ShowError(Vector3 offset, string errorText, params InputField[] links)
    {
        // Raised even when the field is already in error and no new hint is made.
        if (ValidationErrorDisplayed != null)
        {
            ValidationErrorDisplayed();
        }

        var hint = ShowError(field, offset, errorText, links);
        if (hint != null)
        {
            // Adding a delegate copies its current invocation list. Handlers added to
            // ValidationErrorHidden afterwards are not called when this hint is removed.
            hint.Removed += ValidationErrorHidden;
        }
    }

    public void ShowError(Vector3 offset, string errorText = "", bool multiline = true, bool hideAdditional = false)
    {
        if (ValidationErrorDisplayed != null)
        {
            ValidationErrorDisplayed();
        }

        // ErrorMessageParent is passed on so the hint moves its text object under that transform.
        var hint = ShowError(field, offset, errorText, multiline, ErrorMessageParent);
        if (hint != null)
        {
            hint.Removed += ValidationErrorHidden;
        }

        if (hideAdditional && ValidationHideAdditional != null)
        {
            ValidationHideAdditional();
        }
    }
}
