using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tab editor's popup for a single note's fret: one button a fret, from the open string (0) to
/// the last fret; choosing one sets the fret of the note and closes the popup (which finalizes the
/// note).
/// </summary>
public class FretSelectionPopup : PropertySelectionPopup
{
    private const int LastFret = 24;
    private const int ButtonsPerRow = 5;

    [SerializeField]
    private Button fretButtonPrefab;
    [SerializeField]
    private RectTransform fretButtonRoot;

    public void InitializeFretButtons(EditorTabEvent editorTabEvent)
    {
        var buttonSize = fretButtonPrefab.GetComponent<RectTransform>().sizeDelta;
        for (int fret = 0; fret <= LastFret; fret++)
        {
            var button = Instantiate(fretButtonPrefab);
            button.transform.SetParent(fretButtonRoot != null ? fretButtonRoot : transform);
            button.transform.localScale = Vector3.one;
            // Rows of five, top to bottom: 0-4, 5-9, ...
            button.transform.localPosition = new Vector3((fret % ButtonsPerRow) * buttonSize.x, -(fret / ButtonsPerRow) * buttonSize.y);
            var label = button.GetComponentInChildren<Text>();
            if (label != null)
            {
                label.text = fret.ToString();
            }
            int selectedFret = fret;
            button.onClick.AddListener(() => SelectFret(selectedFret));
        }
    }

    private void SelectFret(int fret)
    {
        parentTabEvent.SetSingleNoteFretNumber(fret, true);
        ClosePopup();
    }
}
