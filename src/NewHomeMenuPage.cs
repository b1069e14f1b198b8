/*
 * Home page that fetches rows from /home once in Awake. It builds a learning row and then one
 * content row per usable entry, and fades from the loading indicator to the scroll view. Item
 * clicks come back through OnItemSelection, which stores the selection and sends analytics. A
 * BehaviorSubject keeps the last list of row titles, so each Open sends a fresh access event.
 */
using BestHTTP;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Privaren.Networking;

public class NewHomeMenuPage : TopMenuPage<NewHomeMenuPage>
{
    private static readonly YLog Log = new YLog("NewHomeMenuPage", YLog.Level.Info);

    private const float MenuBarRowHeight = 90f;
    private const float AnimationDuration = 0.3f;

    [SerializeField] private HomeLearningRow learningRowPrefab;
    [SerializeField] private HomeContentRow contentRowPrefab;

    [SerializeField] private Transform rowsRoot;
    [SerializeField] private CanvasGroup loadingIndicator;
    [SerializeField] private CanvasGroup scrollView;

    private Sequence tweenSequence;
    /// <summary>
    /// Starts as null, which the Awake filter drops, so no access event is sent before data loads.
    /// </summary>
    private BehaviorSubject<string> accessTracking = new BehaviorSubject<string>(null);

    public static SelectionData? LatestSelection { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        Reload();

        accessTracking.Where(value => !string.IsNullOrEmpty(value)).Subscribe(value => AnalyticsManager.Track("Home Screen Accessed", new Dictionary<string, object>()
        {
            { "Row Titles", value }
        })).AddTo(this);
    }

    protected override void Open()
    {
        base.Open();
        // Re-emits the stored titles so each opening of the page is tracked again.
        accessTracking.OnNext(accessTracking.Value);
    }

    private static UniRx.IObservable<GetHomeContentResponse> RetrieveData()
    {
        return HTTP.RequestJson<GetHomeContentResponse>(new APIParameterBuilder().WithAPIParameter("row_order", VariableDeclarations.Engagement.NewHomeScreenRowOrder.Value).WithAPIParameter("include_licensed", VariableDeclarations.Retention.LicensedSongs.Value).ToRequest("/home"))
            .Select(response => response.Data)
            .Catch<GetHomeContentResponse, Exception>(e =>
            {
                // A failed request becomes an empty response, which Populate ignores, so the page
                // stays in its loading state.
                Log.Error("Failed to retrieve data: " + e.Message);
                return Observable.Return<GetHomeContentResponse>(new GetHomeContentResponse());
            });
    }

    private static void OnItemSelection(SelectionData data)
    {
        LatestSelection = data;

        var parameters = new Dictionary<string, object>()
        {
            {"Home Screen Col", data.Column},
            {"Home Screen Row", data.Row},
            {"Home Screen Row Title", data.RowTitle},
            {"From Menu", "Home Screen"},
            {"Source", "Home Screen"}
        };

        // Each id is added only when set.
        if (!string.IsNullOrEmpty(data.Id.SongId)) parameters.Add("Song Id", data.Id.SongId);
        if (!string.IsNullOrEmpty(data.Id.TaskId)) parameters.Add("Task Id", data.Id.TaskId);
        if (!string.IsNullOrEmpty(data.Id.MissionId)) parameters.Add("Mission Id", data.Id.MissionId);

        AnalyticsManager.TrackScreenChange("Home Screen Item", parameters);
    }

    private void OnEnable()
    {
        var t = Content.transform as RectTransform;

        // Reserves one menu bar row, or two when the upgrade button shows, so the negative height
        // is -90 or -180.
        var offset = MenuPage<MenuBar>.Instance.IsUpgradeButtonActive() ? 2 * MenuBarRowHeight : MenuBarRowHeight;
        t.sizeDelta = new Vector2(t.sizeDelta.x, -offset);
    }

    private void OnDisable()
    {
        // Jumps the fades to their end when the page is disabled.
        if (tweenSequence != null) tweenSequence.Complete();
    }

    private void Reload()
    {
        loadingIndicator.gameObject.SetActive(true);
        loadingIndicator.alpha = 1;

        scrollView.gameObject.SetActive(false);
        scrollView.alpha = 0;
        scrollView.blocksRaycasts = false;

        RetrieveData().Subscribe(Populate).AddTo(this);
    }

    private void Populate(GetHomeContentResponse data)
    {
        // An empty response leaves the current rows and the loading state untouched.
        if (data.Rows.Count == 0)
        {
            return;
        }

        foreach (Transform child in rowsRoot)
        {
            GameObject.Destroy(child.gameObject);
        }

        rowsRoot.InstantiateAndPrepare(learningRowPrefab);

        // Content rows are numbered from 1, counting only the rows shown. For rows A, an empty
        // regular B and C, A gets 1, B is skipped and C gets 2.
        var order = 1;

        foreach (var row in data.Rows)
        {
            // Empty special rows are still built, since their provider can fill them later.
            if (row.Items.Count == 0 && row.RowIdentifier == HomeContentRow.RowIdentifierType.RegularRow) continue;

            row.Index = order;
            var rowView = rowsRoot.InstantiateAndPrepare(contentRowPrefab);
            rowView.Populate(row, OnItemSelection);
            order++;
        }

        // Titles of rows with items, joined with commas, as in "A,C".
        accessTracking.OnNext(string.Join(",", data.Rows.Where(r => r.Items.Count > 0).Select(r => r.Title).ToArray()));

        // Fades the indicator out over 0.3s and swaps the active objects. It then fades the scroll
        // view in over another 0.3s and only then enables raycasts.
        tweenSequence = DOTween.Sequence();
        tweenSequence.Append(loadingIndicator.DOFade(0, AnimationDuration).OnComplete(() =>
        {
            loadingIndicator.gameObject.SetActive(false);
            scrollView.gameObject.SetActive(true);
        }));
        tweenSequence.Append(scrollView.DOFade(1, AnimationDuration).OnComplete(() =>
        {
            scrollView.blocksRaycasts = true;
        }));
    }

    public struct ContentIdentifier
    {
        public readonly string SongId;
        public readonly string TaskId;
        public readonly string MissionId;
        public readonly string ChallengeId;

        public ContentIdentifier(string songId = null, string taskId = null, string missionId = null, string challengeId = null)
        {
            SongId = songId;
            TaskId = taskId;
            MissionId = missionId;
            ChallengeId = challengeId;
        }
    }

    public enum ContentType
    {
        Song,
        Task,
        WeeklyChallenge,
        Other
    }

    /// <summary>
    /// An item's id, type and column, along with the Index and title of its row.
    /// </summary>
    public struct SelectionData
    {
        public readonly ContentIdentifier Id;
        public readonly ContentType Type;
        public readonly int Column;
        public readonly int Row;
        public readonly string RowTitle;

        public SelectionData(ContentIdentifier id, ContentType type, int column, int row, string rowTitle)
        {
            Id = id;
            Type = type;
            Column = column;
            Row = row;
            RowTitle = rowTitle;
        }
    }
}
