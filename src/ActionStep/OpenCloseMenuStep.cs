/*
 * Opens or closes a named menu through the menu manager and keeps the step running until the
 * manager reports that this menu opened or closed. Run subscribes MenuEvent to the matching static
 * event before making the request, yields once per frame while finished is false, then removes the
 * same handler.
 */
using System.Collections;
using System.Collections.Generic;

namespace ActionStep
{
    public class OpenCloseMenuStep : ActionStep
    {
		string menuName;
		bool open = false; // close if false
		volatile bool finished = false;

        public OpenCloseMenuStep (Dictionary<string, object> actionStepDefinition) : base(actionStepDefinition)
        {
            menuName = ConversionHelper.Get<string>(actionStepDefinition, "name", false, null);
			// Only the exact string "true" selects opening; any other value means close.
			open = ( ConversionHelper.Get<string>(actionStepDefinition, "state", false, null) == "true" );
        }

		void MenuEvent(string menuName)
		{
			// Events for other menus are ignored, so the wait ends only for this step's menu.
			if ( menuName == this.menuName )
			{
				finished = true;
			}
		}		
        public override IEnumerator Run (object context)
        {
			UnityEngine.Debug.Log( "OpenMenu: " + menuName);

			// Reset so a reused instance waits again instead of ending at once.
			finished = false;
			
			if (open)
			{
				PrivarenMenuManager.OnMenuOpened += MenuEvent;
				PrivarenMenuManager.OpenMenu(menuName);
			}
			else
			{
				PrivarenMenuManager.OnMenuClosed += MenuEvent;
				PrivarenMenu menu = SingletonBehaviour<PrivarenMenuManager>.Instance.GetInstantiatedMenu(menuName);
				if (menu != null)
				{
	            	PrivarenMenuManager.CloseMenu(menuName);
				}
				else
				{
					// A menu that isn't instantiated would never raise the close event, so the
					// wait is skipped.
					finished = true;
				}
			}

			while ( ! finished )
				yield return null;

			
			if (open)
			{
				PrivarenMenuManager.OnMenuOpened -= MenuEvent;
			}
			else
			{
				PrivarenMenuManager.OnMenuClosed -= MenuEvent;
			}
			
			yield break;
        }
    }
}
