/*
 * One search result row showing a username; its invite handler opens the invite form for that same
 * username.
 */
using UnityEngine;
using UnityEngine.UI;

public class StudentSearchListItem : MonoBehaviour
{
	public Text Name;
	public AccumulatingLevelDisplayController Level;
	public RawImage Image;
	public GameObject InviteButton;
	public GameObject InviteSentButton;

	public void Initialize(string username)
	{
		Name.text = username;
	}

	public void OnInviteClicked()
	{
		StudentInviteForm.Show(Name.text);
	}
}
