/*
 * Menu page that asks the server communicator to abort the app when opened, and quits the
 * application on back.
 */
using UnityEngine;
using Drasaren.WelClient;
using Drasaren.P31RestKit;

public class AbortAppLoadingScreen : SimpleMenuPage<AbortAppLoadingScreen>
{
    protected override void Open()
    {
        base.Open();
        DspToServerCommunicator.AbortApp("No launcher");
    }

    public override void OnBackPressed()
    {
        Application.Quit();
    }
}
