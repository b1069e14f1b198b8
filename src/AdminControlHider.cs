/*
 * Shows its object only while the injected rights service grants the serialized right and
 * perfect-score cheat mode is off, and re-checks whenever that service reports changed rights.
 * Awake calls UpdateVisibility, which reads the service, so Initialize must run before Awake.
 */
using UnityEngine;
using Zenject;

/// <summary>
/// Enables or disables a game object based on whether the user has specific admin rights.
/// </summary>
public class AdminControlHider : MonoBehaviour
{
    [SerializeField] private UserAdminRights.AdminRight requiredRights;

    private UserAdminRights adminUserRights;

    private void Awake()
    {
        UpdateVisibility();
    }

    private void OnDestroy()
    {
        // Unsubscribes from the service so it does not keep calling a destroyed component.
        adminUserRights.UserRightsChanged -= new System.Action(this.OnUserRightsChanged);
    }

    public void Update()
    {
        // Awake and the rights event only decide visibility at those moments, so this per-frame
        // check keeps the object hidden while cheat mode is on.
        if(PrivarenSettings.CheatModeWithPerfectScores)
        {
            this.gameObject.SetActive(false);
        }
    }

    [Inject]
    public void Initialize(UserAdminRights _adminUserRights)
    {
        Debug.Log("AdminControlHider Initialize");

        adminUserRights = _adminUserRights;
        adminUserRights.UserRightsChanged += new System.Action(this.OnUserRightsChanged);
    }

    private void OnUserRightsChanged()
    {
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        // Until the server answers, HasAdminRight returns false, so the object starts hidden.
        gameObject.SetActive((adminUserRights.HasAdminRight(requiredRights)) && !PrivarenSettings.CheatModeWithPerfectScores);
    }
}
