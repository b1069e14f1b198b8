/*
 * Hides a target object when its form shows a validation error, and shows it again once the
 * field's text differs from the text it held at that moment. The optional additional target is
 * hidden only through ValidationHideAdditional, but it is shown again on the same text change.
 */
using UnityEngine;

/// <summary> Component used to hide/show UI elements when form validation fails/succeeds</summary>
public class OnValidationErrorHider : MonoBehaviour {
    public FormValidationWithEvents FormValidation;

    [Header("Base GO Hide")]
    [SerializeField] private GameObject HideOnError;
    private bool isHidden = false;
    private string textWhenHidden;

    [Header("Additional GO Hide")]
    [SerializeField] private GameObject HideAdditionalOnError;

    private void Start() {
        FormValidation.ValidationErrorDisplayed += HideTarget;
        FormValidation.ValidationHideAdditional += HideAdditionalTarget;
    }

    void OnDestroy() {
        FormValidation.ValidationErrorDisplayed -= HideTarget;
        FormValidation.ValidationHideAdditional -= HideAdditionalTarget;
    }

    private void HideAdditionalTarget() {
        if (HideAdditionalOnError != null) {
            HideAdditionalOnError.SetActive(false);
        }
    }

    private void DisplayAdditionalTarget() {
        if (HideAdditionalOnError != null) {
            HideAdditionalOnError.SetActive(true);
        }
    }

    private void HideTarget() {
        HideOnError.SetActive(false);
        isHidden = true;
                // The text at hiding time is the baseline that Update compares against every
                // frame.
                textWhenHidden = FormValidation.field.text;
    }

    private void DisplayTarget() {
        HideOnError.SetActive(true);
        isHidden = false;
    }

    private void Update() {
        // Any edit restores both targets, and clearing isHidden makes this run once per hide.
        if (isHidden && textWhenHidden != FormValidation.field.text) {
            DisplayTarget();
            DisplayAdditionalTarget();
        }
    }
}
