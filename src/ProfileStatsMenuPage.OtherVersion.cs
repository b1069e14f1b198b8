/*
 * Profile page showing the master level and three skill levels, then a grid of stat boxes once the
 * stats arrive. Awake sets up the level displays and subscribes to the stats-fetched event, and
 * Open requests the stats. The event handler unsubscribes itself, builds rows of four boxes, pads
 * a partial last row and fades the grid in.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ProfileStatsMenuPage : TopMenuPage<ProfileStatsMenuPage>
{
    public AccumulatingLevelDisplayController PrivarenLevel;
    public SolidLevelDisplayController LeadSkillLevel;
    public SolidLevelDisplayController KnowledgeSkillLevel;
    public SolidLevelDisplayController RhythmSkillLevel;

    public GameObject LoadingIndicator;

    public Fader StatsGrid;
    public GameObject StatsRowPrefab;
    public ProfileStatBox StatBoxPrefab;

    private bool currentlyFetchingStats;

    protected override void Awake()
    {
        base.Awake();

        ProfileStatsManager.ProfileStatsFetchedEvent += ProfileStatsManager_ProfileStatsFetchedEvent;

        PrivarenLevel.Reset(SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel);

        // For Piano V2 only the master level is shown; the three skill displays are hidden.
        var isFullLevelProfile = (ProfileManager.CurrentInstrument != Instrument.PianoV2);

        LeadSkillLevel.gameObject.SetActive(isFullLevelProfile);
        LeadSkillLevel.Reset(SingletonBehaviour<ProfileManager>.Instance.Current.GetSkillLevel("Lead"));
        LeadSkillLevel.Label.text = Translation.FromKey("Lead");

        KnowledgeSkillLevel.gameObject.SetActive(isFullLevelProfile);
        KnowledgeSkillLevel.Reset(SingletonBehaviour<ProfileManager>.Instance.Current.GetSkillLevel("Knowledge"));
        KnowledgeSkillLevel.Label.text = Translation.FromKey("Knowledge");

        RhythmSkillLevel.gameObject.SetActive(isFullLevelProfile);
        RhythmSkillLevel.Reset(SingletonBehaviour<ProfileManager>.Instance.Current.GetSkillLevel("Rhythm"));
        RhythmSkillLevel.Label.text = Translation.FromKey("Rhythm");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        ProfileStatsManager.ProfileStatsFetchedEvent -= ProfileStatsManager_ProfileStatsFetchedEvent;
    }

    protected override void Open()
    {
        base.Open();

        MixpanelProxy.RecordView("Profile");

        // The flag is never reset in this class, so only the first Open requests stats.
        if (currentlyFetchingStats) return;

        SingletonBehaviour<ProfileManager>.Instance.StatsManager.FetchProfileStats();
        currentlyFetchingStats = true;
    }

    private void ProfileStatsManager_ProfileStatsFetchedEvent()
    {
        LoadingIndicator.SetActive(false);
        // Unsubscribing here means the grid is built only once, even if stats arrive again later.
        ProfileStatsManager.ProfileStatsFetchedEvent -= ProfileStatsManager_ProfileStatsFetchedEvent;

        var enumerator = SingletonBehaviour<ProfileManager>.Instance.StatsManager.Stats[ProfileManager.CurrentInstrument]
            .GetPrioritizedStatEnumerator();

        GameObject row = null;

        int i = 0;
        for (; enumerator.MoveNext(); ++i)
        {
            var stat = (KeyValuePair<ProfileStats.StatType, string>)enumerator.Current;

            // A new row starts every four stats: stats 0–3 share the first row, 4–7 the second,
            // and so on.
            if (i % 4 == 0) {
                row = GameObjectUtils.CreateUIObject(StatsGrid.gameObject, StatsRowPrefab);
            }

            var box = GameObjectUtils.InstantiateAndPrepare<ProfileStatBox>(row, StatBoxPrefab);

            switch (stat.Key) {
                case ProfileStats.StatType.PlayTime: box.Populate(stat.Value, "Playtime");break;
                case ProfileStats.StatType.PracticeTime: box.Populate(stat.Value, "Practice time");break;
                case ProfileStats.StatType.NotesCorrectlyPlayed: box.Populate(stat.Value, "Notes played");break;
                case ProfileStats.StatType.TotalPlayTime: box.Populate(stat.Value, "Total playtime");break;
                // Unknown stat types still get a box, labelled with their enum name in brackets.
                default: box.Populate(stat.Value, "[" + stat.Key.ToString() + "]");break;
            }
        }

        // The i > 0 check guarantees that row exists. Padding keeps each box in a partial row at a
        // quarter of the width. With content 800 wide, one box gets 600 right padding, two boxes
        // get 200 on each side plus the first box's left border, and three boxes get 200 on the
        // right.
        if (i > 0 && i % 4 != 0) {
            var layout = row.GetComponent<HorizontalLayoutGroup>();
            var width = (int)Content.GetComponent<RectTransform>().rect.width * 0.25f;

            switch (i % 4) {
                case 1: layout.padding.right = (int)(3 * width); break;
                case 2: layout.padding.left = (int)width; layout.padding.right = (int)width; row.transform.GetChild(0).GetComponent<ProfileStatBox>().BorderLeft.SetActive(true); break;
                case 3: layout.padding.right = (int)width; break;
            }
        }

        StatsGrid.Show();
    }
}
