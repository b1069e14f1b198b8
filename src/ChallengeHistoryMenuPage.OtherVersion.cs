/// <summary>
/// Top-level menu page that hosts the challenge history list. Show opens the page and, a quarter
/// second later, opens one challenge's detail page. Close schedules a check one second later that
/// force-unloads list banners if the page is still hidden.
/// </summary>
public class ChallengeHistoryMenuPage : TopMenuPage<ChallengeHistoryMenuPage>
{
    public ChallengeHistoryListView HistoryListView;

    public static void Show(WeeklyChallenge challenge)
    {
        TopMenuPage<ChallengeHistoryMenuPage>.Show();
        MenuPage<ChallengeHistoryMenuPage>.Instance.DelayedCoroutine(0.25f, delegate
        {
            PreviousChallengeMenuPage.Show(challenge);
        });
    }

    protected override void Close()
    {
        base.Close();
        SingletonBehaviour<CoroutineRunner>.Instance.DelayedCoroutine(1f, delegate
        {
            if (!InterpolatedMenuPage<ChallengeHistoryMenuPage>.Visible)
            {
                HistoryListView.UnloadUnusedAssets(forceUnload: true);
            }
        });
    }
}
