/*
 * Shows one word or one space of a phrase, with a text label and a fill image used as that word's
 * progress bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class LyricPhraseWordSlot : MonoBehaviour
{

    public Text Text;

    [SerializeField]
    private RectTransform rect;

    [SerializeField]
    private Image progressBar;

    public void Initialize(RectTransform parent)
    {
        transform.SetParent(parent);
    }

    public void FreeSlot()
    {
        Text.text = string.Empty;
        progressBar.fillAmount = 0;
        // Hiding the slot also removes it from phrase width sums, which skip inactive slots.
        gameObject.SetActive(false);
    }

    public void SetFont(Font font)
    {
        Text.font = font;
    }

    public void SetFontSize(int fontSize)
    {
        Text.fontSize = fontSize;
    }

    public void SetColor(Color color)
    {
        Text.color = color;
    }

    public void SetWord(string word)
    {
        Text.text = word;
        
        // Setting any word, including a space, makes the slot visible again and brings it back
        // into width sums.
        gameObject.SetActive(true);
    }

    public float GetWidth()
    {
        return rect.Width();
    }

    public void SetFillAmount(float fill)
    {
        progressBar.fillAmount = fill;
    }
}
