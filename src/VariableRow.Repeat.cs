/*
 * Shows one variable's name, default and current value in a row and writes edits back as value
 * overrides. Bool variables are flipped by OnToggleClicked. String, int and float ones are
 * committed from the input field in OnEndEdit. Both paths end in Populate, so the row shows the
 * stored value.
 */
using UnityEngine.UI;
using UnityEngine;

public class VariableRow : PagedListRow<IVariable>
{
	public IVariable Model { get; private set; }

	public Text Name;
	public Text DefaultValue;
	public InputField ActualValue;

	public override void Initialize(IVariable model)
	{
        Model = model;
        Populate();
	}

	public void Populate()
	{
		Name.text = Model.Name;
		DefaultValue.text = Model.GetDefaultValueString();
		ActualValue.text = Model.GetValueString();
		// Green marks a value that currently overrides its default.
		ActualValue.textComponent.color = Model.IsOverridingValue ? Colors.Green : Colors.White;
		// Bool variables hide the input field and change only through OnToggleClicked.
		ActualValue.gameObject.SetActive(!(Model is VariableOverride<bool>));
	}

	public void OnToggleClicked()
	{
		if (Model is VariableOverride<bool>)
		{
			VariableOverride<bool> variableAsBool = (VariableOverride<bool>) Model;
			variableAsBool.SetValueOverride(!variableAsBool.Value);
			Populate();
		}
		else
		{
			GenericMessageBox.Show("Changing the value of this variable type is currently not supported", "(｡•́︿•̀｡)", null);
		}
	}

	public void OnEndEdit()
	{
		// Match runs the handler for the model's override type, or the last handler for any other
		// type.
		TypeHelpers.Match<IVariable, VariableOverride<string>, VariableOverride<int>, VariableOverride<float>>(
			Model,
			stringVariable => {
					string val = ActualValue.text;
					// An override is set only when the text differs from the current value, so
					// ending an edit unchanged adds none.
					if (stringVariable.Value != val)
					{
						stringVariable.SetValueOverride(val);
					}
				},
			intVariable => {
					int val;
					// Unparseable text shows a message, and the trailing Populate restores the
					// field to the stored value.
					if (int.TryParse(ActualValue.text, out val))
					{
						if (intVariable.Value != val)
						{
							intVariable.SetValueOverride(val);
						}
					}
					else
					{
						GenericMessageBox.Show("The value you set could not be converted into an int", "(｡•́︿•̀｡)", null);
					}
				},
			floatVariable => {
					float val;
					if (float.TryParse(ActualValue.text, out val))
					{
						if (floatVariable.Value != val)
						{
							floatVariable.SetValueOverride(val);
						}
					}
					else
					{
						GenericMessageBox.Show("The value you set could not be converted into a float", "(｡•́︿•̀｡)", null);
					}
				},
			_ => GenericMessageBox.Show("Changing the value of this variable type is currently not supported", "(｡•́︿•̀｡)", null)
		);
		Populate();
    }

    public static bool CanEdit(IVariable model)
    {
        return model is VariableOverride<bool>
            || model is VariableOverride<string>
            || model is VariableOverride<int>
            || model is VariableOverride<float>;
    }
}
