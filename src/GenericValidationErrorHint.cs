/*
 * A floating error hint tied to one InputField, plus its text object, which can be reparented
 * elsewhere. Init parents and hides the hint, and Show places it, sets its text and listens for
 * the field's value changes. The first change removes the hint and every linked hint. Remove
 * resets the field's style, raises Removed and destroys both objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class GenericValidationErrorHint : MonoBehaviour
{
    public event Action Removed;

    public Text textError;

    /// <summary>
    /// Entries drop out through their Removed event, which LinkHint subscribes to.
    /// </summary>
    public List<GenericValidationErrorHint> linkedHints = new List<GenericValidationErrorHint>();

    private InputField field;

    public bool IsMultiLine
    {
        get { return isMultiLine; }
        set
        {
            // The field starts as true, so setting true on a new hint leaves the text's wrap mode
            // as authored.
            if (value != isMultiLine)
            {
                isMultiLine = value;
                SetTextMultiline(value);
            }
        }
    }

    public RectTransform RectTransform { get; private set; }

    private Transform textFieldParent;

    private bool isMultiLine = true;
    private UnityEngine.Events.UnityAction<string> inputChangedListener;

    //Did not use constructor since this calls Monbehaviour awake method

    public void Init(Transform parent, Transform errorParent)
    {
        this.RectTransform = GetComponent<RectTransform>();
        RectTransform.SetParent(parent);
        // Resets scale so a reparented hint does not inherit a distorted scale.
        RectTransform.localScale = Vector3.one;
        this.textFieldParent = errorParent;
        this.Hide();
    }

    public void Show(InputField field, string errorText, Vector3 position)
    {
        if (textFieldParent != null)
        {
            // With worldPositionStays false, the text keeps its local layout under the new parent.
            textError.transform.SetParent(textFieldParent, false);
        }
        textError.text = errorText;
        RectTransform.position = position;
        Show();

        this.field = field;
        inputChangedListener = (s) => {
            ValidatedInputChanged();
        };
        // Any edit to the field, even retyping the same text, triggers removal.
        field.onValueChanged.AddListener(inputChangedListener);
    }

    public void LinkHint(GenericValidationErrorHint hint)
    {
        this.linkedHints.Add(hint);

        //remove link when hint is removed
        hint.Removed += () => this.linkedHints.Remove(hint);
    }

    public void Remove()
    {
        // Clears the Error style so FormValidation can create a hint for this field again.
        field.GetComponent<InputDecorator>().SetStyle(InputDecorator.DecorationStyle.Default);

        if (Removed != null)
        {
            Removed();
        }

        // The text object is destroyed on its own because it may live under another parent.
        Destroy(this.textError.gameObject);
        Destroy(this.gameObject);
    }

    public void Hide()
    {
        // Both objects are toggled because the text may not be a child of the hint.
        this.gameObject.SetActive(false);
        this.textError.gameObject.SetActive(false);
    }

    public void Show()
    {
        this.gameObject.SetActive(true);
        this.textError.gameObject.SetActive(true);
    }

    private void SetTextMultiline(bool isMultiline)
    {
        textError.horizontalOverflow = isMultiline ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow;
    }

    private void ValidatedInputChanged()
    {
        // Removing a linked hint fires its Removed event, which deletes it from linkedHints.
        // Looping over a copy avoids changing the list mid-loop.
        var hintsCopy = new List<GenericValidationErrorHint>(linkedHints);
        foreach (var hint in hintsCopy)
        {
            hint.RemoveInputEventListener();
            hint.Remove();
        }

        this.RemoveInputEventListener();
        this.Remove();
    }

    private void RemoveInputEventListener()
    {
        field.onValueChanged.RemoveListener(inputChangedListener);
    }
}
