using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Part of LyricPhraseSlot.cs
/// One of these is needed for one syllabic (or space.)
/// This handles controlling text-specific things.
/// </summary>
public class LyricPhraseWordSlot : MonoBehaviour
{
    [SerializeField]
    RectTransform rect;
    public Text Text;

    /// <summary>
    /// Prepares this word slot for being added.
    /// </summary>
    /// <param name="parent">Parent.</param>
    public void Initialize(RectTransform parent)
    {
        // One slot holds one word or one separating space of a LyricPhraseSlot.
        transform.SetParent(parent);
    }

    /// <summary>
    /// Resets all values, empty strings, and disables slot.
    /// Use this only when this slot is not needed, and you don't plan on changing strings after this.
    /// </summary>
    public void FreeSlot()
    {
        Text.text = string.Empty;
        // Inactive slots are skipped by LyricPhraseSlot.GetPhraseWidth, so a freed slot adds no
        // width to the progress.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets a font for this slot's text.
    /// </summary>
    /// <param name="font">Font.</param>
    public void SetFont(Font font)
    {
        Text.font = font;
    }

    public void SetFontSize(int fontSize)
    {
        Text.fontSize = fontSize;
    }

    public void SetColor(Color colorValue)
    {
        Text.color = colorValue;
    }

    /// <summary>
    /// Sets a new word. Don't use this after slot was freed - this will place calls to reactivate widget. 
    /// Use only when you're using this slot with strings.
    /// </summary>
    /// <param name="word">Word.</param>
    public void SetWord(string word)
    {
        Text.text = word;
        // Reactivating makes the slot count toward the phrase width again.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Gets the width of the slot. You must use this after setting a new word.
    /// </summary>
    /// <returns>The width.</returns>
    public float GetWidth()
    {
        // Reads the rect size, which reflects a new word only after the layout has resized it.
        return rect.GetSizeDeltaX();
    }
}
