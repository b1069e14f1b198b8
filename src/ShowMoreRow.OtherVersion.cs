/*
 * Shows the remaining-row count of a paged list as a "+N more" label.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowMoreRow : MonoBehaviour
{
    [SerializeField]
    private Text moreRowText;

    private int noOfRemainingRows;
    public int NoOfRemainingRows
    {
        get
        {
            return noOfRemainingRows;
        }
        set
        {
            // Stored and shown only when a label exists and the count changes; 5 shows "+5 more".
            if(moreRowText != null && noOfRemainingRows != value)
            {
                noOfRemainingRows = value;
                moreRowText.text = "+" + noOfRemainingRows + " more";    
            }
        }
    }
}
