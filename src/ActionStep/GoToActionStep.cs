/*
 * Logs the configured name and passes it to the menu manager's navigator state machine as an
 * event, finishing in the same call without waiting.
 */
using System.Collections;
using System.Collections.Generic;

namespace ActionStep
{
    public class GoToActionStep : ActionStep
    {
		string MenuName;

        public GoToActionStep (Dictionary<string, object> actionStepDefinition) : base(actionStepDefinition)
        {
            MenuName = ConversionHelper.Get<string>(actionStepDefinition, "name", false, null);
        }
    
        public override IEnumerator Run (object context)
        {
            UnityEngine.Debug.Log( "GoTo event: " + MenuName);

            PrivarenMenuManager.SendMenuNavigatorFSMEvent(MenuName);
            yield break;
        }
    }
}
