/*
 * Builds the voice home page. On Awake it creates a view for each fixed smart link, pads with
 * empty spacers up to four slots, widens the link container when there are more links, and binds
 * the main action button. The link views and the button share one reactive flag that gates their
 * commands. Start loads the cover image and greets the user by display name unless the profile
 * manager reports a dummy profile.
 */
using System.Linq;
using System.Collections.Generic;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using DG.Tweening;

public class HomeVoiceMenuPage : TopMenuPage<HomeVoiceMenuPage>
{
    private const int LinksPerPage = 4;
    public Text Headline;
    public Text MainActionText;
    public ResponsiveCover CoverImage;
    public Button MainActionButton;
    public HomeSmartLinkView SmartLinkPrefab;
    public RectTransform EmptyButtonSpacePrefab;
    public RectTransform LinksWrapper;
    public Sprite[] SmartLinkIcons;
    private IUserProfileManager profileManager;
    public HomeVoiceMenuPage()
    {
    }

    /// <summary>
    /// Created in Awake and handed to each link view and the main button.
    /// </summary>
    public static UniRx.ReactiveProperty<bool> SharedCommandCanExecute
    {
        get;
        private set;
    }

    [Inject]
    public void InjectDependencies(IUserProfileManager manager)
    {
        this.profileManager = manager;
    }

    protected override void Awake()
    {
        base.Awake();
        HomeVoiceMenuPage.SharedCommandCanExecute = new UniRx.ReactiveProperty<bool>(true);
        foreach (HomeSmartLinkData link in smartLinks)
        {
            // The link's icon enum value indexes the sprite array, so SmartLinkIcons must be
            // ordered to match.
            InstantiateExtensions.InstantiateAndPrepare<HomeSmartLinkView>(this.LinksWrapper, this.SmartLinkPrefab, false, null).Initialize(link, this.SmartLinkIcons[(int)link.Icon], HomeVoiceMenuPage.SharedCommandCanExecute, null);
        }
        // With the three fixed links this adds one spacer, filling four slots.
        int count = 4 - smartLinks.Count;
        if (count > 0)
        {
            for (int num = 0; num < count; num++)
            {
                InstantiateExtensions.InstantiateAndPrepare<RectTransform>(this.LinksWrapper, this.EmptyButtonSpacePrefab, false, null);
            }
        }
        int num2 = Mathf.Max(4, smartLinks.Count);
        float num3 = num2 > 4 ? -0.4f : 0f;
        // With four or fewer links the anchor is 1; with 6 links it would be 6/4 - 0.4 = 1.1.
        this.LinksWrapper.anchorMax = new Vector2((float)num2 / 4f + num3, this.LinksWrapper.anchorMax.y);
        this.MainActionButton.BindToOnClick(HomeVoiceMenuPage.SharedCommandCanExecute, unit =>
        {
            Analytics.TrackEvent(this.MainActionText.text, new Dictionary<string, object> { { "Source", "Home Screen" } }, true, true);
            // While this one-second timer runs, the shared flag stays false, so nothing bound to
            // it can fire again until it completes.
            return Observable.Timer(TimeSpan.FromSeconds(1d)).AsUnitObservable();
        }).AddTo(this);
    }

    private string GetHeadline()
    {
        // An empty suffix for a dummy profile gives "Hi!".
        string arg = (!this.profileManager.IsDummyProfile) ? (" " + this.profileManager.Current.DisplayName) : string.Empty;
        return string.Format("Hi{0}!\nlet's keep practicing and improving.", arg);
    }

    private void Start()
    {
        this.CoverImage.Populate(ApiAddresses.CloudFrontBaseUrl + "/home/HomescreenBackgroundVoice.jpg", null);
        this.Headline.text = this.GetHeadline();
    }

    public void OnStartLessonPressed()
    {
        XbdLfaf.Open("mission/current", DeepLinkSource.None);
    }

    /// <summary>
    /// Static, so every instance shares these links; their count drives the spacer and width math
    /// in Awake.
    /// </summary>
    private static List<HomeSmartLinkData> smartLinks = new List<HomeSmartLinkData>
    {
        new HomeSmartLinkData("Discover songs\nin your range", string.Format("songs/{0}{1}", "voice", "Discover"), IconName.Play, false),
        new HomeSmartLinkData("Sing your\nfavorites", "collection/favorites", IconName.Favorite, true),
        new HomeSmartLinkData("Go to your\nsong history", "collection/history", IconName.History, false)
    };
}
