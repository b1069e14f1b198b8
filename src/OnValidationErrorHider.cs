/*
 * Hides a target object when its FormValidationWithEvents shows an error, and an extra object when
 * asked to. Both come back once the validated field's text differs from the text saved at hide
 * time. Restoring is polled in Update rather than driven by the hint's removal event.
 */
using UnityEngine;

public class OnValidationErrorHider : MonoBehaviour
{
    public FormValidationWithEvents FormValidation;

    [Header("Base GO Hide")]
    [SerializeField]
    GameObject HideOnError;

    private bool isHidden = false;
    private string textWhenHidden;

    [Header("Additional GO Hide")]
    [SerializeField]
    GameObject HideAdditionalOnError;

    private void Start()
    {
        // The subscriptions are removed in OnDestroy, so the validator does not keep calling a
        // destroyed component.
        FormValidation.ValidationErrorDisplayed += HideTarget;
        FormValidation.ValidationHideAdditional += HideAdditionalTarget;
    }

    private void OnDestroy()
    {
        FormValidation.ValidationErrorDisplayed -= HideTarget;
        FormValidation.ValidationHideAdditional -= HideAdditionalTarget;
    }

    private void HideAdditionalTarget()
    {
        // The additional object is optional and skipped when unassigned. HideOnError is used
        // without a check.
        if (HideAdditionalOnError != null)
        {
            HideAdditionalOnError.SetActive(false);
        }
    }

    private void DisplayAdditionalTarget()
    {
        if (HideAdditionalOnError != null)
        {
            HideAdditionalOnError.SetActive(true);
        }
    }

    private void HideTarget()
    {
        HideOnError.SetActive(false);
        isHidden = true;
        // Saves the text at the moment of the error, so Update can spot the next edit.
        textWhenHidden = FormValidation.field.text;
    }

    private void DisplayTarget()
    {
        HideOnError.SetActive(true);
        isHidden = false;
    }

    private void Update()
    {
        // The additional object is restored here even if it was never hidden.
        if (isHidden && textWhenHidden != FormValidation.field.text)
        {
            DisplayTarget();
            DisplayAdditionalTarget();
        }
    }
}
