/*
 * Shows one IVariable's name, default value and current value, and lets the user edit its
 * override. Bool variables flip on a toggle click, while string, int and float variables take the
 * text field's value when editing ends. After each edit the row is redrawn from the model.
 */
using UnityEngine.UI;

public class VariableRow : PooledListRow<IVariable>
{
	public Text Name;
	public Text DefaultValue;
	public InputField ActualValue;

	public IVariable Model { get; private set; }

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
		// Green marks a value that overrides its default.
		ActualValue.textComponent.color = Model.IsOverridingValue ? Theme.Green : Theme.White;
		// Bool variables hide the text field because they are changed through the toggle.
		ActualValue.gameObject.SetActive(!(Model is VariableOverride<bool>));
	}

	public void OnToggleClicked()
	{
		var boolVariable = Model as VariableOverride<bool>;
		if (boolVariable != null)
		{
			boolVariable.SetValueOverride(!boolVariable.Value);
			Populate();
		}
		else
		{
			GenericMessageBox.Show("Changing the value of this variable type is currently not supported", "(｡•́︿•̀｡)", null);
		}
	}

	public void OnEndEdit()
	{
		TypeHelpers.Match(Model,
			(VariableOverride<string> stringVariable) =>
			{
				var newValue = ActualValue.text;
				// SetValueOverride is skipped when the typed text equals the current value.
				if (stringVariable.Value != newValue)
				{
					stringVariable.SetValueOverride(newValue);
				}
			},
			(VariableOverride<int> intVariable) =>
			{
				int newValue;
				if (int.TryParse(ActualValue.text, out newValue))
				{
					if (intVariable.Value != newValue)
					{
						intVariable.SetValueOverride(newValue);
					}
				}
				else
				{
					GenericMessageBox.Show("The value you set could not be converted into an int", "(｡•́︿•̀｡)", null);
				}
			},
			(VariableOverride<float> floatVariable) =>
			{
				float newValue;
				if (float.TryParse(ActualValue.text, out newValue))
				{
					if (floatVariable.Value != newValue)
					{
						floatVariable.SetValueOverride(newValue);
					}
				}
				else
				{
					GenericMessageBox.Show("The value you set could not be converted into a float", "(｡•́︿•̀｡)", null);
				}
			},
			(IVariable other) =>
			{
				GenericMessageBox.Show("Changing the value of this variable type is currently not supported", "(｡•́︿•̀｡)", null);
			});

		// Redrawing also runs after a failed parse, which puts the model's value back into the
		// field.
		Populate();
	}

	/// <summary>
	/// These are the same four types that OnToggleClicked and OnEndEdit can change.
	/// </summary>
	public static bool CanEdit(IVariable variable)
	{
		return variable is VariableOverride<bool>
			|| variable is VariableOverride<string>
			|| variable is VariableOverride<int>
			|| variable is VariableOverride<float>;
	}
}
