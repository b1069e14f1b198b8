/*
 * Tracks which mini-game menus are open in static flags, and spawns the pause, present and end
 * menu prefabs under one root at startup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class MiniGameMenus : MonoBehaviour {


		/// <summary>
		/// True while any of the three flags is set; each setter recomputes it.
		/// </summary>
		public static bool IsAnyMenuActive { get; private set; }

		private static bool isPauseMenu = false;
		public static bool IsPauseMenu
		{
				get {return isPauseMenu;}
				set
				{
						isPauseMenu = value;
						if(isPauseMenu || isPresentMenu || isEndMenu)
								IsAnyMenuActive = true;
						else
								IsAnyMenuActive = false;
				}
		}

		private static bool isPresentMenu;
		public static bool IsPresentMenu
		{
				get {return isPresentMenu;}
				set
				{
						isPresentMenu = value;
						if(isPauseMenu || isPresentMenu || isEndMenu)
								IsAnyMenuActive = true;
						else
								IsAnyMenuActive = false;
				}
		}

		private static bool isEndMenu;
		public static bool IsEndMenu
		{
				get {return isEndMenu;}
				set
				{
						isEndMenu = value;
						if(isPauseMenu || isPresentMenu || isEndMenu)
								IsAnyMenuActive = true;
						else
								IsAnyMenuActive = false;
				}
		}

    public Transform root;

		public GameObject pauseGO;
		public GameObject presentGO;
		public GameObject endGO;



		/// <summary>
		/// Resets the backing fields directly, so IsAnyMenuActive is not recomputed here; each
		/// prefab is then cloned, parented to root and placed at its origin at unit scale.
		/// </summary>
		void Awake () {
				isPauseMenu = false;
				isEndMenu = false;
				isPresentMenu = false;
				GameObject go = null;

				go = Instantiate (pauseGO) as GameObject;
				go.transform.parent = root;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;

				go = Instantiate (presentGO) as GameObject;
				go.transform.parent = root;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;

				go = Instantiate (endGO) as GameObject;
				go.transform.parent = root;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
		}

		/// <summary>
		/// Goes through the setters, so IsAnyMenuActive ends false as well.
		/// </summary>
		void OnDestroy()
		{
				IsPauseMenu = false;
				IsEndMenu = false;
				IsPresentMenu = false;
		}
}
