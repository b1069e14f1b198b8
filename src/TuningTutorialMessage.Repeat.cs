/*
 * One tutorial message line: text plus a checkmark that stays hidden until ShowCheckmark turns it
 * on.
 */
using UnityEngine;
using UnityEngine.UI;

public class TuningTutorialMessage : MonoBehaviour
{
    public GameObject checkmark;
    public Text text;

    private void Awake()
    {
        checkmark.SetActive(false);
    }

    public void ShowCheckmark(bool show)
    {
        checkmark.SetActive(show);
    }
}
