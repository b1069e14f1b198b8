using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A list item representing a searched student.
/// </summary>
public class StudentSearchListItem : MonoBehaviour
{
    public Text Name;
    public AccumulatingLevelDisplayController Level;
    public RawImage Image;
    public GameObject InviteButton;
    public GameObject InviteSentButton;

    /// <summary>
    /// Initialize the list item.
    /// </summary>
    /// <param name="username">The username of the student!</param>
    public void Initialize(string username)
    {
        // The shown name is also the username that OnInviteClicked passes to the invite form.
        this.Name.text = username;
    }

    /// <summary>
    /// The callback when the invite button is clicked on this list item.
    /// </summary>
    public void OnInviteClicked()
    {
        StudentInviteForm.Show(this.Name.text);
    }
}
