/*
 * Page for a past weekly challenge: Show sets the title from the given challenge and loads it by
 * id, and closing schedules an unload of unused assets and a garbage collection after a delay of
 * 1.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PreviousChallengeMenuPage : ChallengeMenuPage<PreviousChallengeMenuPage>
{
    public Text Title;

    public static void Show(WeeklyChallenge challenge)
    {
        MenuPage<PreviousChallengeMenuPage>.CreateInstance();
        MenuPage<PreviousChallengeMenuPage>.Instance.ShowInstance(challenge);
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
        TimedAction.Do(CoroutineRunner.Instance, 1, () =>
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        });
    }
}
