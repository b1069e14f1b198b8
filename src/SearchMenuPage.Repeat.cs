/*
 * A simple page with a search field and a search button. Open also shows the button animation, and
 * once the fade-in time has passed it focuses the input field. Pressing search focuses the field
 * when it is empty; otherwise it submits, which removes focus and highlights the button when there
 * is text.
 */
using System.Collections;
using UnityEngine;

public class SearchMenuPage<T> : SimpleMenuPage<T> where T : SearchMenuPage<T>
{
    public NativeEditBox InputField;
    public SearchButtonAnimator SearchButtonAnimator;
    public ButtonHighlighter SearchButtonHighlight;

    protected override void Open()
    {
        base.Open();

        SearchButtonAnimator.Show();

        StartCoroutine(DelayedLoad());
    }

    protected virtual IEnumerator DelayedLoad()
    {
        // WaitForSeconds uses scaled time, so the focus waits the page fade-in duration, 0.3 s by
        // default.
        yield return new WaitForSeconds(FadeInDuration);
        InputField.SetFocus(true);
    }

    protected override void Close()
    {
        base.Close();

        SearchButtonAnimator.Hide();
    }

    public void OnSearchPressed()
    {
        if (string.IsNullOrEmpty(InputField.text))
        {
            InputField.SetFocus(true);
        }
        else
        {
            OnSearchEndEdit(); // submit
        }
    }

    public virtual void OnSearchEndEdit()
    {
        InputField.SetFocus(false);

        SearchButtonHighlight.Highlight(!string.IsNullOrEmpty(InputField.text));
    }
}
