/*
 * Row label that shows how many rows remain, unless a custom label has been set, which then fixes
 * the text.
 */
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class ShowMoreRow : MonoBehaviour {
    [SerializeField] private Text moreRowText;
    private int noOfRemainingRowsBackingField;
    private string customLabelBackingField;

    public string CustomLabel {
        set {
            customLabelBackingField = value;
            moreRowText.text = customLabelBackingField;
        }
    }

    public int NoOfRemainingRows {
        get { return noOfRemainingRowsBackingField; }
        set {
            // With a custom label set, the count is not stored, so the getter keeps returning the
            // earlier value; otherwise e.g. 12 gives "+12 more".
            if (moreRowText != null && customLabelBackingField == null && noOfRemainingRowsBackingField != value) {
                noOfRemainingRowsBackingField = value;
                moreRowText.text = "+" + noOfRemainingRowsBackingField + " more";
            }
        }
    }
}
