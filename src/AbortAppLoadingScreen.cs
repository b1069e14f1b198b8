/*
 * Reports a manual exception tagged "No launcher" when opened, and quits the application on back.
 */
using UnityEngine;

public class AbortAppLoadingScreen : SimpleMenuPage<AbortAppLoadingScreen>
{
        protected override void Open()
        {
                base.Open();
                CrashReportsHandler.ReportManualException("No launcher");
        }

        public override void OnBackPressed()
        {
                Application.Quit();
        }
}
