/*
 * Pages through friend search results for the current phrase. An empty phrase skips the request
 * and completes with an empty result, so the intro panel shows. Search ignores repeated or
 * empty-to-empty phrases and otherwise reloads from offset zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendSearchListView : PagedListView<FriendListRow, FriendData>
{
    public Fader SearchIntro;
    public Fader NoResultsSearch;
    public Text NoResultsSearchTerm;
    
    string searchPhrase;
    int nextSkip;

    protected override void Awake()
    {
        base.Awake();
        SearchIntro.Show();
    }
    
    public override void ShowMore()
    {
        if (nextSkip < 0) return;

        base.ShowMore();

        if (string.IsNullOrEmpty(searchPhrase))
        {
            // A fresh result has null Profiles and NextSkip 0, so ShowItems gets no items and no
            // more pages.
            ShowMoreFinished(new FriendManager.GetFriendResult());
        }
        else
        {
            FriendManager.SearchFriendsAsync(searchPhrase, nextSkip, PageSize, ShowMoreFinished);
        }
    }
    
    void ShowMoreFinished(FriendManager.GetFriendResult result)
    {
        if (result != null)
        {
            nextSkip = result.NextSkip;
        }

        ShowItems(result == null ? null : result.Profiles, nextSkip > 0);
    }

    public void Search(string searchPhrase)
    {
        // Null and empty count as the same phrase, so clearing an already empty field does
        // nothing.
        if (string.IsNullOrEmpty(searchPhrase) && string.IsNullOrEmpty(this.searchPhrase))
            return;
        
        if (searchPhrase == this.searchPhrase)
            return;
            
        this.searchPhrase = searchPhrase;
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
            // The term is wrapped in typographic quotes for display.
            NoResultsSearchTerm.text = "’" + searchPhrase +"’";
        }
    }

    protected override void HideNoResults()
    {
        SearchIntro.Hide();
        NoResultsSearch.Hide();
    }
}
