using System.Collections;
using UnityEngine;

/// <summary>
/// Navigates to the target of an assignment once the profile has been updated
/// and the menu bar is shown. After processing, destroys itself.
/// </summary>
public class AssignmentInstrumentSwitch : MonoBehaviour 
{   // component kept alive across scene loads
    public Assignment Assignment;

    public 
    void 
    Awake()
    {
        // Kept across scene loads so the pending navigation can still run after the profile change
        // that triggers it.
        DontDestroyOnLoad(gameObject);

        ProfileManager.OnProfileUpdated += OnProfileChange;
    }

    public
    void
    OnDestroy()
    {
        // OnProfileUpdated is static, so without this it would keep calling into a destroyed
        // component.
        ProfileManager.OnProfileUpdated -= OnProfileChange;
    }


    public
    void
    OnProfileChange(Profile _)
    {
        // Every profile update starts another Link. The first to finish destroys the object, which
        // stops any still waiting, so navigation happens at most once.
        StartCoroutine(Link());
    }


    public 
    IEnumerator 
    Link()
    {
        // we want to wait until we know enough about the new profile to know
        // whether we should navigate 
        // (first time, expect to wait. Subsequently, only if navigating between profiles)
        yield return new WaitUntil(() => 
            MenuPage<MenuBar>.Instance != null 
            && MenuPage<MenuBar>.Instance.gameObject.activeInHierarchy
        );

        // wait a little longer before navigating
        yield return new WaitForSeconds(1f);

        SingletonBehaviour<AssignmentsManager>
            .Instance
            .NavigateToAssignmentTarget(Assignment);

        Destroy(gameObject);
    }
}
