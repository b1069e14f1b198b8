/// <summary>
/// Menu page hosting the challenge history list. Show opens it with the given challenge's detail
/// page on top. One second after closing, if the page is still hidden, it releases every row's
/// banner.
/// </summary>
public class ChallengeHistoryMenuPage : TopMenuPage<ChallengeHistoryMenuPage>
{
    public static void Show(WeeklyChallenge challenge)
    {
        TopMenuPage<ChallengeHistoryMenuPage>.Show();
        PreviousChallengeMenuPage.Show(challenge);
    }

    public ChallengeHistoryListView HistoryListView;

    protected override void Close()
    {
        base.Close();

        CoroutineRunner.Instance.SafelyStartDelayedCoroutine(1f, () =>
        {
            if (Visible.Value == false)
            {
                HistoryListView.UnloadUnusedAssets(all: true);
            }
        });
    }
}
