/*
 * GetParameters turns a minigame definition into a parameter dictionary through MiniGameParser,
 * and returns null when there are no steps. Launch shows the hard paywall instead when it is
 * required. Otherwise it waits for MiniGamePreparation and then starts the minigame.
 */
using System;
using System.Collections.Generic;
using UniRx;

public static class MiniGameLauncher
{
    public static Dictionary<string, object> GetParameters(MiniGameDefinition definition)
    {
        List<MiniGameStep> steps = MiniGameParser.GetSteps(definition);
        bool hasSteps = steps != null && steps.Count > 0;
        return hasSteps ? MiniGameParser.ToParameters(steps) : null;
    }

    public static void Launch(Dictionary<string, object> parameters, Action onFinished, MissionInfo.Source source)
    {
        if (HardPaywallMenuPage.ShouldBeShown())
        {
            HardPaywallMenuPage.Show();
            return;
        }

        MiniGamePreparation.Prepare(false).Subscribe(_ => StartMiniGame(parameters, onFinished, source));
    }

    private static void StartMiniGame(Dictionary<string, object> parameters, Action onFinished, MissionInfo.Source source)
    {
        GenericLoadingScreen.Show(string.Empty, string.Empty, false, null);

        // After 0.3 seconds of showing the loading screen, it builds the MiniGameAction, navigates
        // the menu, starts the action's Execute coroutine and hides the loading screen.
        DelayedCall.Run(SingletonBehaviour<CoroutineRunner>.Instance, 0.3f, () =>
        {
            var miniGame = new ActionStep.Mission.MiniGameAction(parameters);
            PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToMiniGame");
            SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(miniGame.Execute(null, onFinished, source));
            GenericLoadingScreen.Hide();
        });
    }
}
