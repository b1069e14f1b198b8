/*
 * Home screen with a headline, a main action button and a row of shortcut links. Awake builds one
 * link view per static model and binds every button to one shared ReactiveProperty, which gates
 * all of them while a click's one-second timer runs. Start loads the cover and feeds distinct
 * DailyLesson status changes to Refresh. Refresh sets the headline, accent color, button text and
 * the delegate the main button calls. When the lesson is completed and no other is allowed, a
 * coroutine counts down to the next one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591
public class HomeMenuPage : TopMenuPage<HomeMenuPage>
{
    private const int LinksPerPage = 4;

    public Text HeadlineText;

    public Text MainActionText;

    public ResponsiveCover CoverImage;

    public Image MainButtonBaseImage;

    public Button MainActionButton;

    public HomeSmartLinkView SmartLinkPrefab;

    public RectTransform LinksWrapper;

    public Text UpcomingLessonAnnotation;

    public Sprite[] SmartLinkIcons;

    private Action mainAction;

    private IDisposable countdown;

    private static List<HomeSmartLinkModel> smartLinks = new List<HomeSmartLinkModel>()
    {
        new HomeSmartLinkModel("Discover songs\nfor your level", "collection/discover", IconName.Discover),
        new HomeSmartLinkModel("Continue your\ncurrent mission", "mission/current", IconName.Play),
        new HomeSmartLinkModel("Play your\nfavorite songs", "collection/favorites", IconName.Favorite),
        new HomeSmartLinkModel("Go to your\nsong history", "collection/history", IconName.History)
    };

    /// <summary>
    /// Recreated in each Awake; it is passed to every link view and the main button so a tap on one
    /// blocks them all.
    /// </summary>
    public static UniRx.ReactiveProperty<bool> SharedCommandCanExecute { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        SharedCommandCanExecute = new ReactiveProperty<bool>(true);

        foreach(var model in smartLinks)
        {
            // The icon's enum value indexes SmartLinkIcons, so the array needs an entry for every
            // IconName used in smartLinks.
            InstantiateExtensions.InstantiateAndPrepare<HomeSmartLinkView>(LinksWrapper, SmartLinkPrefab).Initialize(new HomeSmartLinkData(model.Label, model.DeepLink, model.Icon, true), SmartLinkIcons[(int) model.Icon], SharedCommandCanExecute);
        }

        // register button on click event
        MainActionButton.BindToOnClick(SharedCommandCanExecute, _ =>
        {
            // mainAction stays null until the first Refresh, so an early tap only logs the event.
            if(mainAction != null)
            {
                mainAction();
            }

            // The event name is the button's current caption, so it differs by lesson status.
            Analytics.TrackEvent(MainActionText.text, new Dictionary<string, string>{ { "Source", "Home Screen" } }, true, true);
            // The one-second timer keeps the shared gate closed, blocking repeat taps on this and
            // the link buttons.
            return Observable.Timer(TimeSpan.FromSeconds(1)).AsUnitObservable();
        });

        // adjust the width of the wrapper of smart links to fit the total number of links
        int totalNumberOfLinks = Mathf.Max(LinksPerPage, smartLinks.Count);
        float fixedPadding = totalNumberOfLinks > LinksPerPage ? -0.4f : 0f;
        // With 4 links: 4/4 + 0 gives anchorMax.x 1; with 6: 6/4 - 0.4 gives 1.1.
        LinksWrapper.anchorMax = new Vector2(totalNumberOfLinks / (float) LinksPerPage + fixedPadding, LinksWrapper.anchorMax.y);
    }

    private static string GetHeadlineForStatus(DailyLessonStatusCode status)
    {
        switch (status)
        {
            case DailyLessonStatusCode.Completed:
                return "Well done!\nYou’ve completed your daily lesson.";

            case DailyLessonStatusCode.Available:
            case DailyLessonStatusCode.Ongoing:
            // Available, Ongoing and any other status share the greeting with the profile's
            // display name.
            default:
                return string.Format("Hi {0}!\nHere’s your personalized lesson for today.", SingletonBehaviour<ProfileManager>.Instance.Current.DisplayName);
        }
    }

    private static Color GetAccentForStatus(DailyLessonStatusCode status)
    {
        var model = status;
        // Only Completed gets the gold accent; every other status falls through to green.
        switch(model)
        {
        case DailyLessonStatusCode.Completed:
            return Colors.Badges.Gold;
        }
        return Colors.Green;
    }

    private void Start()
    {
        CoverImage.Populate(PrivarenSettings.CloudFrontBaseUrl + "/home/cover_test.jpg");

        DailyLesson.StatusCode
            .DistinctUntilChanged()
            .Subscribe(Refresh)
            .AddTo(this);
    }

    private void Refresh(DailyLessonStatusCode status)
    {
        // Hidden on every refresh; CountDownForNextLesson turns it on again when needed.
        UpcomingLessonAnnotation.gameObject.SetActive(false);
        HeadlineText.text = GetHeadlineForStatus(status);
        MainButtonBaseImage.color = GetAccentForStatus(status);

        switch (status)
        {
            case DailyLessonStatusCode.Available:
                MainActionText.text = "Start your daily lesson";
                mainAction = DailyLessonMenuPage.Show;
                break;
            case DailyLessonStatusCode.Completed:
                MainActionText.text = "Take another lesson now";

                mainAction = () =>
                {
                    if(DailyLesson.CanUserPlayAnotherLesson)
                    {
                        DailyLesson.SetState(null);
                        DailyLessonMenuPage.Show();
                    }
                    else
                    {
                        ShopMenuPage.Show();
                    }
                };

                // The countdown starts only when another lesson is not yet allowed.
                if(!DailyLesson.CanUserPlayAnotherLesson)
                {
                    countdown = Observable.FromCoroutine(CountDownForNextLesson).Subscribe().AddTo(this);
                }
                break;
            case DailyLessonStatusCode.Ongoing:
                MainActionText.text = "Continue your daily lesson";
                mainAction = DailyLessonMenuPage.Show;
                break;
        }
    }

    private IEnumerator CountDownForNextLesson()
    {
        UpcomingLessonAnnotation.gameObject.SetActive(true);
        var timeSpan = DailyLesson.TimeLeftForNextLesson;
        while(timeSpan > TimeSpan.Zero)
        {
            // Days are folded into hours, so 1 day 2 h 3 min 4 s shows 26:03:04.
            string formattedString = String.Format("NEXT LESSON AVAILABLE IN <b>{0:D2}:{1:D2}:{2:D2}</b>", timeSpan.Days * 24 + timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            UpcomingLessonAnnotation.text = formattedString;
            yield return new WaitForSeconds(1f);
            // Counts down from the value read once at the start instead of re-reading DailyLesson.
            timeSpan -= TimeSpan.FromSeconds(1);
        }

        // Ends the subscription once the time reaches zero.
        countdown.Dispose();
    }
}

/// <summary>
/// Immutable label, deep link and icon for one home shortcut.
/// </summary>
public class HomeSmartLinkModel
{
    public HomeSmartLinkModel(string label, string deepLink, IconName icon)
    {
        Label = label;
        DeepLink = deepLink;
        Icon = icon;
    }

    public string Label { get; private set; }

    public string DeepLink { get; private set; }

    public IconName Icon { get; private set; }
}
