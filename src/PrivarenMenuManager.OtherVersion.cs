using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SevenZip;
using UnityEngine;
using Privaren;
using Privaren.Cultures;
using Zenject;
using Privaren.Fx.Observable;

/// <summary>
/// This class is used to handle the different menus on the scene and the transitions between them.
/// </summary>
public class PrivarenMenuManager : SingletonBehaviour<PrivarenMenuManager> {

	// ReSharper disable once ClassNeverInstantiated.Global
	public delegate void EventHandler<in T>(T e);
	/// <summary>
	/// Called whenever a menu has been opened.
	/// </summary>
	public static event EventHandler<string> OnMenuOpened;

	/// <summary>
	/// Called whenever a menu has been closed.
	/// </summary>
	public static event EventHandler<string> OnMenuClosed;

	//defines the relation between menus when going between states
	/// <summary>
	///  The mapping of the menu transitions between the different states.
	/// </summary>
	public Dictionary<string, string[]> MenuTransitions { get; private set; }

	/// <summary>
	/// instantiatedMenus and instantiatedMenuCRs always hold the same keys. RegisterMenu adds to
	/// both and UnregisterMenu removes from both, and StopCRForMenu indexes instantiatedMenuCRs
	/// directly.
	/// </summary>
	private Dictionary<string, PrivarenMenu> instantiatedMenus = new Dictionary<string, PrivarenMenu> ();
	/// <summary>
	/// Holds the latest Open or Close coroutine for each menu, or null if none has started yet, so
	/// that a new transition can stop the one still running.
	/// </summary>
	private Dictionary<string, Coroutine> instantiatedMenuCRs = new Dictionary<string, Coroutine> ();

	private DiContainer diContainer;

	/// <summary>
	/// The different PrivarenMenu prefabs as defined in Unity.
	/// </summary>
	public PrivarenMenu[] menuDefinitions;

	/// <summary>
	/// MenuObject storage for menu backgrounds.
	/// </summary>
	public GameObject menuBackgrounds;

    public const string TransitionToMainGamePlayMinigame = "GoToMainGamePlayMinigame";
    public const string TransitionToMiniGame = "GoToMiniGame";
    public const string TransitionToNothing = "GoToNothing";

    private UICamera nGUICameraReference;

	private void Awake () {
		nGUICameraReference = FindObjectOfType<UICamera>();
		RegisterSingleton ();
		// MenuTransitions stays null until this runs, and SendMenuNavigatorFSMEvent reads it
		// through Instance.
		SetUpMenuTransitions ();

        // Backgrounds start hidden. Only OpenMenusAndCloseAllOthers turns them on.
        menuBackgrounds.SetActive(false);
    }

	/// <summary>
	/// The injection method is needed for Zenject
	/// </summary>
	/// <param name="container"></param>
	[Inject]
	public void Initialize(DiContainer container) {
		diContainer = container;
	}

	private void OnDestroy () {
		UnregisterSingleton ();
	}

	// Code to Toggle dummy menu page.
	private void ToggleDummyMenuPage() {
		// A menu that is Opening counts as visible here, as well as one that is Opened.
		if ( GetInstantiatedMenus().Values.Any(m => m.gameObject.activeInHierarchy && m.State != PrivarenMenu.MenuState.Closed && m.State != PrivarenMenu.MenuState.Closing )) {
			DummyMenuPage.Show();
		} else {
			DummyMenuPage.Hide();
		}
	}

	/// <summary>
	/// Returns a list with all instantiated menus.
	/// </summary>
	public Dictionary<string, PrivarenMenu> GetInstantiatedMenus() {
		return instantiatedMenus;
	}

    /// <summary>
    /// This method is what the XFlow editor uses to communicate with the menu manager.
    /// </summary>
    /// <param name="menuTransitionTo">The menu to transition to.</param>
    public static void SendMenuNavigatorFSMEvent(string menuTransitionTo) {
        // Transition names that are not in MenuTransitions are ignored without a log.
        if(!SingletonBehaviour<PrivarenMenuManager>.Instance.MenuTransitions.ContainsKey( menuTransitionTo ) )
        {
            return;
        }

        string[] menusToOpen = SingletonBehaviour<PrivarenMenuManager>.Instance.MenuTransitions[menuTransitionTo];
        SingletonBehaviour<PrivarenMenuManager>.Instance.OpenMenusAndCloseAllOthers(menuTransitionTo, menusToOpen);
    }

    /// <summary>
    /// Sets up the menu transitions between menus
    /// </summary>
    private void SetUpMenuTransitions()
    {
        MenuTransitions = new Dictionary<string, string[]>();

        //This should be set up as a menu transition to: ["menuName", [“Menu to open”, “Another menu to open”]]
        MenuTransitions.Add(TransitionToMainGamePlayMinigame, new string[] { "MiniGame" });
        MenuTransitions.Add(TransitionToMiniGame, new string[] { "MiniGame" });
        // An empty list opens nothing, so this transition closes every open menu except those
        // marked mustStayOpened.
        MenuTransitions.Add(TransitionToNothing, new string[] { });

    }

    private void InstantiateMenu( string menuId ) {
        PrivarenMenu prefab = null;
        // The first prefab with a matching menuId wins, so a duplicate id later in menuDefinitions
        // is never used.
        for ( int i = 0; i < menuDefinitions.Length; i++ ) {
            if ( menuDefinitions[i].menuId == menuId ) {
                prefab = menuDefinitions[i];
                break;
            }
        }
        if ( prefab == null ) {
            Debug.LogError( "May not instantiate menu with id = " + menuId );
        }

        // Use DiContainer so that all dependencies (mainly other menus) are injected properly
        PrivarenMenu newMenu = diContainer.InstantiatePrefabForComponent<PrivarenMenu>(prefab, gameObject.transform);
        // The registry key is the instance's menuId, and OpenMenuCR then looks up the requested
        // id. The prefab's menuId must therefore equal the id it was found by.
        RegisterMenu( newMenu );
        
    }

    /// <summary>
    /// Registers a menu that has been instantiated to this object.
    /// </summary>
    ///<param name="instantiatedMenu">instantiated Menu instance</param>
    private void RegisterMenu( PrivarenMenu instantiatedMenu ) {
        // A second registration under the same id is logged and dropped, and the first instance is
        // kept.
        if ( instantiatedMenus.ContainsKey( instantiatedMenu.menuId ) ) {
            Debug.LogError( instantiatedMenu.menuId + " already instantiated" );
        } else {
            instantiatedMenus[instantiatedMenu.menuId] = instantiatedMenu;
            // Null means no coroutine has started yet; StopCRForMenu skips it.
            instantiatedMenuCRs[instantiatedMenu.menuId] = null;
        }
    }

    /// <summary>
    /// Returns registered menu ids as a string array
    /// </summary>
    /// <returns>Registered menu ids</returns>
    public string[] GetRegisteredMenuIds( ) {
        // A copy of the keys, so the registry can change while a caller loops over the result.
        List<string> keys = new List<string>(instantiatedMenus.Keys);
        string[] stringArray = keys.ToArray();
        return stringArray;
    }

    /// <summary>
    /// Unregisters a menu that has been instantiated from this object.
    /// </summary>
    /// <param name="instantiatedMenu">instantiated Menu instance</param>
    public void UnregisterMenu(PrivarenMenu instantiatedMenu)
    {
        if (!instantiatedMenus.ContainsKey(instantiatedMenu.menuId))
        {
            Debug.LogError(instantiatedMenu.menuId + " not instantiated");
        }
        else
        {
            instantiatedMenus.Remove(instantiatedMenu.menuId);
            instantiatedMenuCRs.Remove(instantiatedMenu.menuId);
        }
    }

    /// <summary>
    /// Starts the Open transition coroutine for a given menu, instantiating the menu first if needed.
    /// </summary>
    /// <param name="menuId">menu id string</param>
    private void OpenMenuCR(string menuId)
    {
        if ( !instantiatedMenus.ContainsKey( menuId ) ) {
            InstantiateMenu( menuId );
        }

        PrivarenMenu menuToOpen = instantiatedMenus[menuId];
        // Opened returns early. Opening matches neither branch, so an open already in progress is
        // left running and OnMenuOpened is not raised again.
        if ( menuToOpen.State == PrivarenMenu.MenuState.Opened )
            return;
        if ( menuToOpen.State == PrivarenMenu.MenuState.Closed || menuToOpen.State == PrivarenMenu.MenuState.Closing ) {
            // Stops a close that may still be running before the open starts, so the two
            // coroutines never drive one menu at the same time.
            StopCRForMenu(menuId);
            instantiatedMenuCRs[menuId] = StartCoroutine(menuToOpen.Open());

            // Raised when the open starts, not when it completes.
            if ( OnMenuOpened != null) {
                OnMenuOpened(menuToOpen.menuId);
            }
        }
    }

    /// <summary>
    /// Starts the Close transition coroutine for a given menu.
    /// </summary>
    /// <param name="menuId">menu id string</param>
    private void CloseMenuCR(string menuId) {
        if ( !instantiatedMenus.ContainsKey( menuId ) ) {
            return;
        }

        PrivarenMenu menuToClose = instantiatedMenus[menuId];
        if ( menuToClose.State == PrivarenMenu.MenuState.Closed )
            return;
        // Closing matches neither branch, so a close already in progress is left alone and
        // OnMenuClosed fires once.
        if ( menuToClose.State == PrivarenMenu.MenuState.Opened || menuToClose.State == PrivarenMenu.MenuState.Opening ) {
            StopCRForMenu( menuId );
            instantiatedMenuCRs[menuId] = StartCoroutine( menuToClose.Close() );

            if ( OnMenuClosed != null ) {
                OnMenuClosed( menuToClose.menuId );
            }
        }
    }

    /// <summary>
    /// Opens a menu
    /// </summary>
    /// <param name="menuId">menu id string</param>
    public static void OpenMenu(string menuId)
    {
        SingletonBehaviour<PrivarenMenuManager>.Instance.OpenMenuCR(menuId);

		// Unity runs a started coroutine up to its first yield at once, so this sees any state
		// that Open() set before yielding.
		SingletonBehaviour<PrivarenMenuManager>.Instance.ToggleDummyMenuPage();
    }

    /// <summary>
    /// Returns whether the given menu is open.
    /// </summary>
    /// <param name="menuId">menu id string</param>
    static bool IsMenuOpen(string menuId)
    {
        // Ids never instantiated are not open. Otherwise "open" means active in the hierarchy, not
        // MenuState.
        if (!SingletonBehaviour<PrivarenMenuManager>.Instance.instantiatedMenus.ContainsKey(menuId))
        {
            return false;
        }

        return SingletonBehaviour<PrivarenMenuManager>.Instance.instantiatedMenus[menuId].gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Closes a given menu
    /// </summary>
    /// <param name="menuId">menu id string</param>
    public static void CloseMenu(string menuId)
    {
        SingletonBehaviour<PrivarenMenuManager>.Instance.CloseMenuCR(menuId);


		SingletonBehaviour<PrivarenMenuManager>.Instance.ToggleDummyMenuPage();
    }

	/// <summary>
	/// Gets the instantiated menu reference of the given menu.
	/// </summary>
	/// <param name="menuId">menu id string</param>
	public PrivarenMenu GetInstantiatedMenu(string menuId) {
		PrivarenMenu result;
		instantiatedMenus.TryGetValue ( menuId, out result );
		return result;
	}

    /// <summary>
    /// Checks if a menu should not respond to transitions.
    /// </summary>
    /// <param name="menuId">menu id string</param>
    private static bool MenuMustStayOpened(string menuId) {
        // Throws for an unregistered id. The only caller passes ids taken from the registry.
        return SingletonBehaviour<PrivarenMenuManager>.Instance.instantiatedMenus[menuId].mustStayOpened;
    }

    /// <summary>
    /// Closes all Menus that are open that are not part of transition "menusThatStayOpen"
    /// </summary>
    /// <param name="menusThatStayOpen">string array of menu ids</param>
    private void CloseOpenMenusExcept(string[] menusThatStayOpen) {
        foreach( string menuId in GetRegisteredMenuIds() )
        {
            // Menus marked mustStayOpened ignore transitions but can still be closed through
            // CloseMenu.
            if( !menusThatStayOpen.Contains( menuId ) && IsMenuOpen( menuId ) && !MenuMustStayOpened( menuId ) )
            {
                CloseMenuCR( menuId );
            }
        }

		ToggleDummyMenuPage();
    }

    /// <summary>
    /// Opens all menus from a given menu id array
    /// </summary>
    /// <param name="menusToOpen">string array of menu ids</param>
    void OpenMenus(string[] menusToOpen) {
        foreach (string menuToOpen in menusToOpen) {
            if ( !IsMenuOpen( menuToOpen ) || instantiatedMenus[menuToOpen].State == PrivarenMenu.MenuState.Closing ) {
                // Menus that are not yet instantiated are created on demand by OpenMenuCR.
                OpenMenuCR( menuToOpen );
            }
        }
    }

    /// <summary>
    /// Targeted for main play song high way. Does open the correct menus and closes others while at the same time toggling menu bakcgrounds.
    /// </summary>
    /// <param name="menuTransitionTo">The menu to transition to.</param>
    /// <param name="menusToOpen">menu id string array</param>
    void OpenMenusAndCloseAllOthers(string menuTransitionTo, string[] menusToOpen)
    {
        // Backgrounds show for every transition except TransitionToNothing and
        // TransitionToMainGamePlayMinigame. For example, TransitionToMiniGame opens the same
        // MiniGame menu with backgrounds visible.
        menuBackgrounds.SetActive(menuTransitionTo != TransitionToNothing && menuTransitionTo != TransitionToMainGamePlayMinigame);
        // Opening runs first, so menus created here are already registered when the close pass
        // takes its snapshot. The except list keeps them from being closed.
        OpenMenus(menusToOpen);
        CloseOpenMenusExcept(menusToOpen);
		ToggleDummyMenuPage();

	}

	/// <summary>
	/// Finds the NGUI cameraobject and enables its camera compoent for ngui rendering
	/// </summary>
	public static void EnableNGUICamera(bool enable ) {
		if ( SingletonBehaviour<PrivarenMenuManager>.Instance != null ) {
			// This toggles only the UICamera component. EnableNGUICameraComponent toggles
			// rendering. Both do nothing when no manager instance exists.
			SingletonBehaviour<PrivarenMenuManager>.Instance.nGUICameraReference.enabled = enable;
		}
	}

	/// <summary>
	/// Finds the camera of the NGUI camera parent object and disables it for rendering. The main UI camera gets still rendered if not disabled with ngui camera object script.
	/// </summary>
	public static void EnableNGUICameraComponent( bool enable ) {
		if ( SingletonBehaviour<PrivarenMenuManager>.Instance != null ) {
			// Expects a Camera on the same GameObject as the UICamera.
			SingletonBehaviour<PrivarenMenuManager>.Instance.nGUICameraReference.gameObject.GetComponent<Camera>().enabled = enable;
		}
	}

	public static bool IsNGUICameraEnabled() {
		// Returns false when no manager instance exists.
		return (SingletonBehaviour<PrivarenMenuManager>.Instance != null && SingletonBehaviour<PrivarenMenuManager>.Instance.nGUICameraReference.enabled);
	}

    /// <summary>
    /// Makes sure the most recent coroutine for that menu is stopped
    /// </summary>
    /// <param name="menuId">menu id string</param>
    void StopCRForMenu(string menuId) {
        // Indexing throws for unregistered ids, so callers must register the menu first.
        if (instantiatedMenuCRs[menuId] != null) 
        {
            StopCoroutine(instantiatedMenuCRs[menuId]);
        }
    }

    /// <summary>
    /// Dispatches a back pressed event to the first registered PrivarenMenu object that handles it.
    /// </summary>
    public void DispatchBackPressed()
    {
        // Only visible menus are considered. Dictionary order is not specified, so when several of
        // them have a handler this code does not define which one gets the press. Only one ever does.
        foreach (PrivarenMenu menu in instantiatedMenus.Values)
        {
            if(menu.OnBackButtonPressed != null && menu.gameObject.activeInHierarchy && menu.State != PrivarenMenu.MenuState.Closed && menu.State != PrivarenMenu.MenuState.Closing)
            {
                menu .OnBackButtonPressed();
                return;
            }
        }
    }
}
