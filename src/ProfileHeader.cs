using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The header of the profile pages: the current profile's name. RefreshView shows the current
/// profile again in every header on screen (the profile page calls it each time it opens).
/// </summary>
public class ProfileHeader : MonoBehaviour
{
    private static readonly List<ProfileHeader> headers = new List<ProfileHeader>();

    [SerializeField]
    private Text nameLabel;

    public static void RefreshView()
    {
        foreach (ProfileHeader header in headers.ToArray())
        {
            header.Refresh();
        }
    }

    private void OnEnable()
    {
        headers.Add(this);
        Refresh();
    }

    private void OnDisable()
    {
        headers.Remove(this);
    }

    private void Refresh()
    {
        Profile profile = SingletonBehaviour<ProfileManager>.Instance != null ? SingletonBehaviour<ProfileManager>.Instance.Current : null;
        if (nameLabel != null && profile != null)
        {
            nameLabel.text = profile.DisplayName;
        }
    }
}
