/*
 * Opens or closes a named menu through PrivarenMenuManager and waits until the manager reports
 * that menu's opened or closed event. Run subscribes OnMenuEvent before making the call, yields
 * each frame until the shared done flag is set, then unsubscribes the same handler it added.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ActionStep;

namespace ActionStep
{
	/// <summary>
	/// OpenMenu action step.
	/// </summary>
	public class OpenMenuAction: ActionStep
	{
		string menuName;
		bool open;
		
		public OpenMenuAction(Dictionary<string, object> parameters): base(parameters)
		{
			menuName = ConversionHelper.Get<string>(parameters, "name");
			open = (ConversionHelper.Get<string>(parameters, "state") == "true");
		}
		
		/// <summary>
		/// Run action step.
		/// </summary>
		public override IEnumerator Run(object context)
		{
			PrivarenMenu menu;
			
			Debug.Log("OpenMenu: " + menuName);
			
			done = false;
			if (open)
			{
				PrivarenMenuManager.OnMenuOpened += OnMenuEvent;
				PrivarenMenuManager.OpenMenu(menuName);
			}
			else
			{
				PrivarenMenuManager.OnMenuClosed += OnMenuEvent;
				menu = SingletonBehaviour<PrivarenMenuManager>.Instance.GetInstantiatedMenu(menuName);
				if (menu != null)
				{
					PrivarenMenuManager.CloseMenu(menuName);
				}
				else
				{
					// A menu that is not instantiated counts as already closed, so Run skips the
					// wait and goes straight to unsubscribing.
					done = true;
				}
			}
			
			while (!done)
			{
				yield return null;
			}
			
			if (open)
			{
				PrivarenMenuManager.OnMenuOpened -= OnMenuEvent;
			}
			else
			{
				PrivarenMenuManager.OnMenuClosed -= OnMenuEvent;
			}
		}
		
		bool done;
		void OnMenuEvent(string menu)
		{
			// Events for other menus are ignored, so only the named menu can end the wait.
			if (menu == menuName)
			{
				done = true;
			}
		}
	}
}
