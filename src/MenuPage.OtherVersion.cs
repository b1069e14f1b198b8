using UnityEngine;

/// <summary>
/// Page for a menu instance, used to show special elements unique to the menu
/// </summary>
public abstract class MenuPage<T> : MenuPage
	where T : MenuPage
{
	/// <summary>
	/// Provides static access to the menu instance
	/// </summary>
	public static T Instance { get; private set; }

	/// <summary>
	/// Attempts to register the menu, sets the instance reference
	/// </summary>
	protected virtual void Awake()
	{
		// A second page of the same type destroys its own game object here, and the first instance
		// stays registered.
		RegisterSingleton();
	}

	/// <summary>
	/// Asserts that the instance reference is cleared
	/// </summary>
	protected virtual void OnDestroy()
	{
		UnregisterSingleton();
	}

	/// <summary>
	/// Sets the Instance property of the script if it has not been set yet
	/// </summary>
	private void RegisterSingleton()
	{
		// Only one instance per T is kept. A later duplicate destroys itself and never touches
		// Instance.
		if (Instance != null)
		{
			Debug.LogError("Trying to register another " + typeof(T) + ", destroying the new instance gameobject. The existing instance is " + Instance, Instance);
			Destroy(gameObject);
		}
		else
		{
			Instance = this as T;
		}
	}

	/// <summary>
	/// Only asserts that the instance reference is cleared
	/// </summary>
	private void UnregisterSingleton()
	{
		// Only the registered instance clears Instance, so destroying a rejected duplicate leaves
		// the original's reference intact.
		if (Instance == this)
		{
			Instance = null;
		}
		else if (Instance == null)
		{
			Debug.LogError("UnregisterSingleton called for " + typeof(T) + ", instance unregistered already");
		}
	}

	/// <summary>
	/// Assert instance creation is available and constructs it if possible. This assures that there will be a single instance of the prefab.
	/// If the instance already exists its canvas is enabled again.
	/// </summary>
	protected static void CreateInstance()
	{
		if (Instance == null)
		{
			MenuManager.Instance.Instantiate<T>();
		}
		else
		{
			// An existing instance is reused. Only its Canvas and CanvasScaler are re-enabled, and
			// nothing is instantiated.
			ToggleCanvas(true);
		}
	}

	/// <summary>
	/// Assert instance destruction is available and destroys it if possible
	/// </summary>
	protected static void DestroyInstance()
	{
		if (Instance == null)
		{
			return;
		}
		// A page is destroyed only when DestroyWhenClosed is set and it is no longer in the stack.
		// Otherwise it stays alive, hidden, for reuse.
		if (Instance.DestroyWhenClosed && !MenuManager.Instance.IsInStack(Instance))
		{
			Destroy(Instance.gameObject);
		}
		else
		{
			ToggleCanvas(false);
		}
	}

	/// <summary>
	/// Hiding disables the Canvas and CanvasScaler but leaves the game object active, so its
	/// scripts keep running. Missing components are skipped.
	/// </summary>
	private static void ToggleCanvas(bool canvasEnabled)
	{
		var canvas = Instance.GetComponent<Canvas>();
		if (canvas != null)
		{
			canvas.enabled = canvasEnabled;
		}

		var scaler = Instance.GetComponent<UnityEngine.UI.CanvasScaler>();
		if (scaler != null)
		{
			scaler.enabled = canvasEnabled;
		}
	}
}

/// <summary>
/// Parent class of all menu pages except the MenuPage<T>
/// </summary>
public abstract class MenuPage : MonoBehaviour
{
	[Tooltip("Other menus should not be disabled when navigated to")]
	public bool Overlay;

	[Tooltip("Destroy the Game Object when menu is closed (reduces memory usage)")]
	public bool DestroyWhenClosed = true;

	[Tooltip("Pushes the menu to the menu stack when opened (allows back button support and automatic canvas sorting order)")]
	public bool PushToStack = true;

	[Tooltip("Closes when back button is pressed (override OnBackPressed if needed)")]
	public bool SupportsBackButton = true;

	/// <summary>
	/// Open and Close change the stack only when PushToStack is set.
	/// </summary>
	protected virtual void Open()
	{
		if (PushToStack)
		{
			MenuManager.Instance.PushToStack(this);
		}
	}

	protected virtual void Close()
	{
		if (PushToStack)
		{
			MenuManager.Instance.PopFromStack(this);
		}
	}

	public virtual void OnBackPressed()
	{
		Close();
	}

	//Disables the lower menus when this menu is pushed to the stack.
	protected void OpenFinished()
	{
		if (PushToStack)
		{
			MenuManager.Instance.DisableLowerMenus(this);
		}
	}
}
