/*
 * Creates, opens and closes named menus on demand and switches between whole sets of menus by
 * named transition. A transition name maps to menu ids in MenuTransitions;
 * SendMenuNavigatorFSMEvent opens each listed menu, closes every other open registered menu not
 * flagged to stay open, then raises OnMenuTransitionOver. Menus are instantiated from
 * menuDefinitions when first opened and kept alongside the coroutine opening or closing them, so a
 * new open or close stops the previous one. A static id list saves and restores open menus, and
 * helpers toggle the NGUI camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class PrivarenMenuManager : SingletonBehaviour
<PrivarenMenuManager>
{
    public PrivarenMenu [] menuDefinitions;
    public GameObject menuBackgrounds;

    /// <summary>
    /// Both dictionaries are keyed by menuId and kept in step: RegisterMenu adds to both,
    /// UnregisterMenu removes from both. A null coroutine entry means no open or close is running
    /// for that menu.
    /// </summary>
    Dictionary<string, PrivarenMenu> instantiatedMenus = new Dictionary<string, PrivarenMenu>();
    Dictionary<string, Coroutine> instantiatedMenuCRs = new Dictionary<string, Coroutine>();

    UICamera nGUICameraReference;

    public const string TransitionToTuner = "GoToTuner";
    public const string TransitionToMainGamePlay = "GoToMainGamePlay";
    public const string TransitionToMainGamePlayMinigame = "GoToMainGamePlayMinigame";
    public const string TransitionFromMiniGameToMenus = "GoFromMiniGameToMenus";
    public const string TransitionToPayment = "GoToPayment";
    public const string TransitionToAndroidPayment = "GoToAndroidPayment";
    public const string TransitionToMiniGame = "GoToMiniGame";
    public const string TransitionToNothing = "GoToNothing";

    public Dictionary<string, PrivarenMenu> GetInstantiatedMenus()
    {
        return instantiatedMenus;
    }

    /// <summary>
    /// Transition names missing from MenuTransitions are ignored silently; no menus change and
    /// OnMenuTransitionOver is not raised.
    /// </summary>
    public static void SendMenuNavigatorFSMEvent(string fsmState)
    {
        if (Instance.MenuTransitions.ContainsKey(fsmState))
        {
            string[] openedMenus = Instance.MenuTransitions[fsmState];
            Instance.OpenMenusAndCloseAllOthers(fsmState, openedMenus);
        }
    }

    public Dictionary<string, string[]> MenuTransitions { get; private set; }

    /// <summary>
    /// Waits half a second, then checks every frame until the welcome-back page is hidden before
    /// showing the menu bar on the syllabus entry.
    /// </summary>
    static IEnumerator ShowMenuBarDelayed()
    {
        yield return new WaitForSeconds(0.5f);
        while(InterpolatedMenuPage<WelcomeBackScreen>.Visible.Value)
        {
            yield return null;
        }
        MenuBar.Show(eMenuBarEntry.Syllabus);
    }

    void Awake()
    {
        // Takes the first UICamera found in the scene; the camera helpers below all use this
        // reference.
        nGUICameraReference = UnityEngine.Object.FindObjectOfType<UICamera>();

        RegisterSingleton();

        SetUpMenuTransitions();

        // Both events run the same handler, so the placeholder page is rechecked whenever a menu
        // starts opening or closing.
        OnMenuOpened += PrivarenMenuManager_OnMenuOpened;
        OnMenuClosed += PrivarenMenuManager_OnMenuOpened;
    }

    void OnDestroy()
    {
        UnregisterSingleton();

        OnMenuOpened -= PrivarenMenuManager_OnMenuOpened;
        OnMenuClosed -= PrivarenMenuManager_OnMenuOpened;
    }

    void PrivarenMenuManager_OnMenuOpened(string obj)
    {
        // This is for disabling the BackButton if ANY other menu is activated.

        Dictionary<string, PrivarenMenu>.ValueCollection allMenus = GetInstantiatedMenus().Values;

        // A menu counts as open only if its GameObject is active in the hierarchy and it is
        // neither closed nor closing, so a menu mid-close does not keep the placeholder page
        // shown.
        bool isAnyMenuOpen = allMenus.Any(
            menu => menu.gameObject.activeInHierarchy && 
            menu.State != PrivarenMenu.eState.Closed && menu.State != PrivarenMenu.eState.Closing);

        if (isAnyMenuOpen)
        {
            DummyMenuPage.Show();
        }
        else
        {
            DummyMenuPage.Hide();
        }
    }

    public delegate void MenuEventHandler<T>(T menuId);

    /// <summary>
    /// Occurs when the manager has started opening a menu.
    /// </summary>
    public static event MenuEventHandler<string> OnMenuOpened;
    /// <summary>
    /// Occurs when the manager has started closing a menu.
    /// </summary>
    public static event MenuEventHandler<string> OnMenuClosed;
    /// <summary>
    /// Occurs when all menus that should be closed are finished closing.
    /// </summary>
    public static event MenuEventHandler<string> OnMenuTransitionOver;

    /// <summary>
    /// Each transition lists the menus to have open afterwards; the empty array for
    /// TransitionToNothing closes every open menu that is not flagged mustStayOpened.
    /// </summary>
    void SetUpMenuTransitions()
    {
        MenuTransitions = new Dictionary<string, string[]>();

        MenuTransitions.Add(TransitionToTuner, new string[] { "TunerMenu" });

        MenuTransitions.Add(TransitionToMainGamePlay, new string[]
        {
            "PauseMenuTrigger",
            "SongTimeLineUI",
            "ChordNotifierUI",
            "Karaoke2DLyrics"
        });

        MenuTransitions.Add(
            TransitionToMainGamePlayMinigame, 
            new string[] 
            { 
                "ChordNotifierUI", 
                "MiniGame" 
            });

        MenuTransitions.Add(TransitionToPayment, new string[] { "PaymentMenu" } );
        MenuTransitions.Add(TransitionToAndroidPayment, new string[] { "AndroidPaymentMenu" });
        MenuTransitions.Add(TransitionToMiniGame, new string[] { "MiniGame" });
        MenuTransitions.Add(TransitionToNothing, new string[] { });
    }

    /// <summary>
    /// Linear search by menuId; the first matching definition wins if ids repeat.
    /// </summary>
    void InstantiateMenu(string menuId)
    {
        PrivarenMenu menuToInstantiate = null;

        // Find the menu by ID.
        for (int i = 0; i < menuDefinitions.Length; ++i)
        {
            if (menuDefinitions[i].menuId == menuId)
            {
                menuToInstantiate = menuDefinitions [i];
                break;
            }
        }

        // No menu by whatever ID was passed, notifying the user.
        if (menuToInstantiate == null)
        {           
            UnityEngine.Debug.LogError("May not instantiate menu with id = " + menuId);
        }

        // The new instance is registered under its own menuId, which must equal the requested id
        // for OpenMenuCR's lookup right after to find it.
        PrivarenMenu newObject = InstantiateExtensions.InstantiateAndPrepare<PrivarenMenu>(this, menuToInstantiate, true);
        RegisterMenu(newObject);
    }

    void RegisterMenu(PrivarenMenu menu)
    {
        // A duplicate id is logged and the second menu is left unregistered, keeping the first.
        if (instantiatedMenus.ContainsKey(menu.menuId))
        {
            UnityEngine.Debug.LogError(menu.menuId + " already instantiated");
            return;
        }

        instantiatedMenus[menu.menuId] = menu;
        instantiatedMenuCRs[menu.menuId] = null;
    }

    public string[] GetRegisteredMenuIds()
    {
        return new List<string>(instantiatedMenus.Keys).ToArray();
    }

    public void UnregisterMenu(PrivarenMenu menu)
    {
        if (!instantiatedMenus.ContainsKey(menu.menuId))
        {
            UnityEngine.Debug.LogError(menu.menuId + " not instantiated");
            return;
        }

        instantiatedMenus.Remove(menu.menuId);
        instantiatedMenuCRs.Remove(menu.menuId);
    }

    void OpenMenuCR(string menuId)
    {
        if (!instantiatedMenus.ContainsKey(menuId))
        {
            InstantiateMenu(menuId);
        }

        PrivarenMenu menu = instantiatedMenus[menuId];
        // Opening an already opened menu does nothing and raises no event.
        if (menu.State == PrivarenMenu.eState.Opened)
        {
            return;
        }

        // If the menu is already opening, do not initiate the opening coroutine.
        if (menu.State != PrivarenMenu.eState.Opening)
        {
            // Stops any close coroutine still running so only one coroutine drives the menu; an
            // open can thus interrupt a close.
            StopCRForMenu(menuId);
            instantiatedMenuCRs[menuId] = StartCoroutine(menu.Open());

            if (OnMenuOpened != null)
            {
                OnMenuOpened(menu.menuId);
            }
        }
    }

    void CloseMenuCR(string menuId)
    {
        // Closing a menu that was never instantiated does nothing, unlike opening, which
        // instantiates on demand.
        if (!instantiatedMenus.ContainsKey(menuId))
        {
            return;
        }

        PrivarenMenu menu = instantiatedMenus[menuId];

        if (menu.State == PrivarenMenu.eState.Closed)
        {
            return;
        }
            
        // If the menu is already closing, do not initiate the closing coroutine.
        if (menu.State != PrivarenMenu.eState.Closing)
        {
            // Mirrors OpenMenuCR: an opening menu has its coroutine stopped and is turned around
            // into closing.
            StopCRForMenu(menuId);
            instantiatedMenuCRs[menuId] = StartCoroutine(menu.Close());

            if ( OnMenuClosed != null)
            {
                OnMenuClosed(menu.menuId);
            }
        } 
    }


    /// <summary>
    /// Static, so it outlives any one manager instance. Entries are appended without a duplicate
    /// check and stay until ClearMenuStack runs; they are replayed from first to last and not
    /// removed.
    /// </summary>
    static List<string> menuStack = new List<string>();

    public static void OpenMenu(string menuId)
    {
        Instance.OpenMenuCR(menuId);
    }

    public static bool IsMenuOpen(string menuId)
    {
        if (!Instance.instantiatedMenus.ContainsKey(menuId))
        {
            return false;
        }

        // Only the GameObject's active flag is checked; the menu's State is not consulted.
        return Instance.instantiatedMenus[menuId].gameObject.activeInHierarchy;
    }

    public static bool IsMenuInState(string menuId, PrivarenMenu.eState state)
    {
        if (!Instance.instantiatedMenus.ContainsKey(menuId))
        {
            return false;
        }
        return Instance.instantiatedMenus[menuId].State == state;
    }

    public static void CloseMenu(string menuId)
    {
        Instance.CloseMenuCR(menuId);
    }

    public static void ToggleMenu(string menuId)
    {
        if (IsMenuOpen(menuId))
        {
            CloseMenu(menuId);
        }
        else
        {
            OpenMenu(menuId);
        }
    }

    public PrivarenMenu GetInstantiatedMenu(string menuId)
    {
        PrivarenMenu menu = null;
        // Yields null for an id that is not registered instead of throwing.
        instantiatedMenus.TryGetValue(menuId, out menu);
        return menu;
    }

    public static void StackAllOpenedMenus()
    {
        foreach(KeyValuePair<string, PrivarenMenu> pair in Instance.instantiatedMenus)
        {
            // Adds every registered menu whose GameObject is active, in dictionary order.
            if (pair.Value.gameObject.activeInHierarchy)
            {
                menuStack.Add(pair.Value.menuId);
            }
        }
    }

    public static void PushMenuToStackIfOpen(string menuId)
    {
        if (IsMenuOpen(menuId))
        {
            menuStack.Add(menuId);
        }
    }

    public static void OpenAllMenusInStack()
    {
        for (int i = 0; i < menuStack.Count; ++i)
        {
            OpenMenu(menuStack[i]);
        }
    }

    public static void CloseAllMenusInStack()
    {
        for (int i = 0; i < menuStack.Count; ++i)
        {
            CloseMenu(menuStack[i]);
        }
    }

    public static void ClearMenuStack()
    {
        menuStack.Clear();
    }

    public static bool MenuMustStayOpened(string menuId)
    {
        // Throws KeyNotFoundException for an unregistered id; CloseOpenMenusExcept only calls it
        // with registered ids.
        return Instance.instantiatedMenus[menuId].mustStayOpened;
    }

    void CloseOpenMenusExcept(string[] keepOpenMenus)
    {
        string[] registeredMenuIds = GetRegisteredMenuIds();
        foreach (string registeredMenuId in registeredMenuIds)
        {
            if (!keepOpenMenus.Contains(registeredMenuId) &&
                IsMenuOpen(registeredMenuId) &&
                !MenuMustStayOpened(registeredMenuId))
            {
                CloseMenuCR(registeredMenuId);
            }
        }
    }

    void OpenMenus(string[] menus)
    {
        // For all given menus.
        for (int i = 0; i < menus.Length; i++)
        {
            string menu = menus[i];

            // If the menu is not open already, or is still closing.
            if (!IsMenuOpen(menu) || IsMenuInState(menu, PrivarenMenu.eState.Closing))
            {
                OpenMenuCR(menu);
            }
        }
    }

    /// <summary>
    /// Open all the declared menus and close the others if they are open but not declared in the menus parameter.
    /// </summary>
    void OpenMenusAndCloseAllOthers(string fsmState, string[] menus)
    {
        // Menu backgrounds are shown only when the target set lacks ChordNotifierUI, so both main
        // gameplay transitions hide them.
        this.menuBackgrounds.SetActive(menus.All(menu => menu != "ChordNotifierUI"));
        OpenMenus(menus);
        CloseOpenMenusExcept(menus);

        // Raised as soon as the open and close coroutines have been started, while they may still
        // be running.
        if (OnMenuTransitionOver != null)
        {
            OnMenuTransitionOver(fsmState);
        }
    }

    /// <summary>
    /// Enables or disables the NGUI camera.
    /// </summary>
    public static void EnableNGUICamera(bool enable)
    {
        if (Instance != null)
        {
            // Toggles the UICamera component, while EnableNGUICameraComponent toggles the Unity
            // Camera on the same GameObject.
            Instance.nGUICameraReference.enabled = enable;
        }
    }

	public static void EnableNGUICameraComponent(bool enable)
	{
		if (Instance != null)
		{
			Instance.nGUICameraReference.gameObject.GetComponent<Camera>().enabled = enable;
		}
	}

    public static bool IsNGUICameraEnabled()
    {
        if (Instance != null)
        {
            // Reports the UICamera component's flag, not the Camera's; false when no manager
            // instance exists.
            return Instance.nGUICameraReference.enabled;
        }
        return false;
    }

    /// <summary>
    /// Stops the opening or closing coroutine of a menu
    /// </summary>
    void StopCRForMenu(string menuId)
    {
        // Indexing throws for ids never registered; the callers reach this only after the menu is
        // in the dictionary.
        if (instantiatedMenuCRs[menuId] != null)
        {
            StopCoroutine(instantiatedMenuCRs[menuId]);
        }
    }

    /// <summary>
    /// Dispatch back pressed to visible animated pages.
    /// </summary>
    public bool DispatchBackPressed()
    {
        // Only the first visible menu found with a handler receives the press. Dictionary order
        // decides which one that is.
        foreach (PrivarenMenu menu in Instance.instantiatedMenus.Values)
        {
            if (menu.OnBackButtonPressed != null &&
                menu.gameObject.activeInHierarchy &&
                menu.State != PrivarenMenu.eState.Closed && menu.State != PrivarenMenu.eState.Closing)
            {
                menu.OnBackButtonPressed();
                return true;
            }
        }

        // False tells the caller that no open menu handled the press.
        return false;
    }
}
