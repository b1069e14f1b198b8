/*
 * Singleton popup that lists two or more labelled, optionally iconed choices and reports the
 * result through one callback. Show creates the instance, fills the buttons and opens the page. A
 * button click passes its index to the callback. Closing any other way passes null. The callback
 * is cleared after a click, so a choice is never also reported as null.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GenericContextPopup : AnimatedMenuPage<GenericContextPopup>
{
    public Text Heading;
    public GenericContextButton[] ContextButtons;

    private Action<int?> callback;

    public static void Show(string title, string[] buttonTexts, Sprite[] buttonIcons, Action<int?> callback = null)
    {
        CreateInstance();
        Instance.ShowInstance(title, buttonTexts, buttonIcons, callback);
    }

    private void ShowInstance(string title, string[] buttonTexts, Sprite[] buttonIcons, Action<int?> callback)
    {
        // Fewer than two texts throws before any button is touched.
        if (buttonTexts.Length < 2 || ContextButtons.Length > 4)
        {
            throw new ArgumentOutOfRangeException("buttonTexts");
        }

        if (buttonTexts.Length != buttonIcons.Length)
        {
            throw new ArgumentOutOfRangeException("buttonIcons");
        }

        Heading.text = title.ToUpper();

        // Only the first buttonTexts.Length buttons are shown, and the rest are hidden. With 3
        // texts and 4 buttons, buttons 0 and 1 keep their bottom line, button 2 (the last shown)
        // loses it, and button 3 is hidden.
        for (int i = 0; i < ContextButtons.Length; i++)
        {
            if (i < buttonTexts.Length)
            {
                ContextButtons[i].Text.text = buttonTexts[i];
                ContextButtons[i].Image.sprite = buttonIcons[i];
                // A null sprite hides that button's icon rather than showing an empty image.
                ContextButtons[i].Image.gameObject.SetActive(ContextButtons[i].Image.sprite != null);
                ContextButtons[i].BottomLine.gameObject.SetActive(i < buttonTexts.Length - 1);
                ContextButtons[i].gameObject.SetActive(true);
            }
            else
            {
                ContextButtons[i].gameObject.SetActive(false);
                ContextButtons[i].BottomLine.gameObject.SetActive(false);
            }
        }

        this.callback = callback;

        Open();
    }

    public void OnButtonClicked(int selectedIndex)
    {
        // Clicks that arrive while the page is hidden are ignored, so a choice is reported at most
        // once per showing.
        if (!Visible.Value)
            return;

        if (callback != null)
        {
            callback(selectedIndex);
            callback = null;
        }

        Close();
    }

    protected override void Close()
    {
        // The guard stops a second Close on a hidden page from reporting null again.
        if (!Visible.Value)
            return;

        base.Close();

        if (callback != null)
        {
            callback(null);
        }
    }
}
