using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Small, transparent popup that notifies the user and informs what is happening
/// </summary>
public class TextAnnotationPopup : AnimatedMenuPage<TextAnnotationPopup>
{
    /// <summary>
    /// HighPositionY (-65) sits above LowPositionY (-150). Positon picks one of them, so only these
    /// two heights are ever used.
    /// </summary>
    private const int LowPositionY = -150;
    private const int HighPositionY = -65;

    public Text Text;
    public RectTransform Popup;

    private INotationState notationState;

    [Inject]
    public void Initialize(INotationState notationState)
    {
        this.notationState = notationState;
    }

    /// <summary>
    /// Creates the popup if needed, hooks it to notation changes so it moves when the layout
    /// changes, then shows the text.
    /// </summary>
    public static void Show(string textToShow)
    {
        CreateInstance();

        // make sure it is not already connected as a listener, so we do not subscribe multiple times and never unsubscribe.
        NotationManager.OnNotationChanged -= Instance.Positon;
        NotationManager.OnNotationChanged += Instance.Positon;
        Instance.ShowInstance(textToShow);
    }

    /// <summary>
    /// The popup is placed before Open so that it appears at the right height from its first frame.
    /// </summary>
    private void ShowInstance(string textToShow)
    {
        Text.text = textToShow;
        Positon();
        Open();
    }

    public static void Hide()
    {
        if (Instance == null)
            return;
        NotationManager.OnNotationChanged -= Instance.Positon;
        Instance.Close();
    }

    /// <summary>
    /// If the top half is busy with a guitar-like instrument, the popup moves up to -65. Otherwise
    /// it stays at -150.
    /// </summary>
    private void Positon()
    {
        Popup.SetAnchoredY(notationState.IsTopHalfBusyWithGuitarLikeInstrument ? HighPositionY : LowPositionY);
    }
}
