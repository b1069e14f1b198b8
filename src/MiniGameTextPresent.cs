/*
 * Fills a title label and a body label, and resets the title to a fixed heading when disabled.
 */
using UnityEngine;

public class MiniGameTextPresent : MonoBehaviour
{
    public UILabel titleLabel;
    public UILabel textLabel;
    
    public void Set(string title, string text)
    {
        titleLabel.text = title;
        textLabel.text = text;
    }
    private void OnDisable()
    {
        titleLabel.text = "New chord!";
    }
}
