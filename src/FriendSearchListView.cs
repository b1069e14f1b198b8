/*
 * Pages friend search results for the current phrase using the server's next offset. It shows an
 * intro while no phrase is set, or a no-results message naming the phrase.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendSearchListView : PagedListView<FriendListRow, FriendProfile>
{
    public Fader SearchIntro;
    public Fader NoResultsSearch;
    public Text NoResultsSearchTerm;
    
    private string searchPhrase;
    private int nextSkip;

    protected override void Awake()
    {
        base.Awake();
        SearchIntro.Show();
    }

    public override void ShowMore()
    {
        if (nextSkip < 0)
        {
            return;
        }

        base.ShowMore();

        if (string.IsNullOrEmpty(searchPhrase))
        {
            // An empty phrase skips the network: the empty list has null Profiles and NextSkip 0,
            // so nothing is shown and no more pages are offered.
            ShowMoreFinished(new FriendManager.FriendsList());
        }
        else
        {
            FriendManager.Search(searchPhrase, nextSkip, PageSize, ShowMoreFinished);
        }
    }

    void ShowMoreFinished(FriendManager.FriendsList users)
    {
        if (users != null)
        {
            nextSkip = users.NextSkip;
        }

        ShowItems(users == null ? null : users.Profiles, nextSkip > 0);
    }

    public void Search(string newSearch)
    {
        // Null and empty count as the same phrase, so clearing an already empty search does not
        // reload.
        if ((string.IsNullOrEmpty(newSearch) && string.IsNullOrEmpty(searchPhrase)) || newSearch == searchPhrase)
        {
            return;
        }

        searchPhrase = newSearch;
        Reload();
    }

    public override void Reload()
    {
        nextSkip = 0;
        base.Reload();
    }

    protected override void ShowNoResults()
    {
        if (string.IsNullOrEmpty(searchPhrase))
        {
            SearchIntro.Show();
        }
        else
        {
            NoResultsSearch.Show();
            // The phrase is framed by the same closing-quote character on both sides.
            NoResultsSearchTerm.text = "’" + searchPhrase + "’";
        }
    }

    protected override void HideNoResults()
    {
        SearchIntro.Hide();
        NoResultsSearch.Hide();
    }
}
