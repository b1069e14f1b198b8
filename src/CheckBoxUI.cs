using UnityEngine;

/*
 * Provides method to toggle the tick and return the state of the checkbox
 */
public class CheckBoxUI : MonoBehaviour
{
    public UISprite checkBoxTick;
    public bool defaultState;

    private bool toggled;

    public void Awake ()
    {
        // The tick sprite and the state both start from defaultState. Tick keeps them in step.
        checkBoxTick.gameObject.SetActive(defaultState);
        toggled = defaultState;
    }

    public bool IsChecked
    {
        get { return toggled; }
    }

    public void Toggle()
    {
        Tick(!toggled);
    }

    public void Tick(bool ticked)
    {
        toggled = ticked;
        checkBoxTick.gameObject.SetActive(toggled);
    }
}
