/*
 * Opens a past weekly challenge: the title is set from the challenge before the page opens, and
 * the challenge id goes to the shared show logic. Closing schedules asset unloading and a garbage
 * collection one second later on the CoroutineRunner singleton.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Zenject;

public class PreviousChallengeMenuPage : ChallengeMenuPage<PreviousChallengeMenuPage>
{
    public Text Title;

    public static void Show(WeeklyChallenge challenge)
    {
        CreateInstance();
        Instance.ShowInstance(challenge);
    }

    private void ShowInstance(WeeklyChallenge challenge)
    {
        Title.text = challenge.Name;
        Open();
        ShowInstance(challenge.Id);
    }

    protected override void Close()
    {
        base.Close();
        SingletonBehaviour<CoroutineRunner>.Instance.SafelyStartDelayedCoroutine(1f, () =>
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        });
    }
}
