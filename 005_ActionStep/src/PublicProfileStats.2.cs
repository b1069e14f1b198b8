using System;
using System.Collections.Generic;
using UnityEngine;

public class PublicProfileStats : MonoBehaviour
{
    public NativeProfileImage BigAvatar;
    public Texture DefaultAvatar;
    public GameObject EditButton;
    public GameObject FollowButton;
    public GameObject UnfollowButton;
    public ProfileStatsGrid StatsGrid;
    public AccumulatingLevelDisplayController PrivarenLevel;
    public SolidLevelDisplayController LeadSkillLevel, KnowledgeSkillLevel, RhythmSkillLevel;
    public GameObject LevelBarContainer;

    private string userId;

    public event Action OnFollowToggled;

    /// <summary>
    /// The default avatar is restored only when the user changes, so reloading the same user keeps
    /// the current image until the download returns. The edit button shows only on the current
    /// user's own profile.
    /// </summary>
    public void PopulateImage(string userId, bool forceDownload = false)
    {
        if (userId != this.userId)
        {
            this.BigAvatar.texture = DefaultAvatar;
            this.userId = userId;
        }
        UdHGaaA.UTOINbf(UdHGaaA.OJRKVJA(userId, UdHGaaA.dbASYee.L), tex =>
        {
            // Only apply the texture if we're still visible this time around.
            if (this != null && tex != null)
            {
                BigAvatar.texture = tex;
            }
        }, forceDownload);
        EditButton.SetActive(userId == UFDFAKf.CurrentProfileId);
    }

    /// <summary>
    /// Null stats hide the grid. skillLevel is changed in place: missing Knowledge, Lead and Rhythm
    /// entries are added as 0.
    /// </summary>
    public void PopulateStats(FZXcPIB.FeDTBDf stats, Dictionary<WLXYWIe, float> skillLevel, Instrument instrument, CanvasGroup canvasGroup)
    {
        if (stats != null)
        {
            stats.GYfQcNB();

            StatsGrid.gameObject.SetActive(true);

            var statsToShow = new List<FZXcPIB.GNENIaA>
            {
                FZXcPIB.GNENIaA.TotalPlayTime,
                FZXcPIB.GNENIaA.NotesAndChordsSuccessfullyPlayed,
                FZXcPIB.GNENIaA.PracticeTime,
                FZXcPIB.GNENIaA.PlayTime
            };

            StatsGrid.Initialize(stats, canvasGroup, 2, statsToShow);
        }
        else
        {
            StatsGrid.gameObject.SetActive(false);
        }

        // Initialize toplevel only - part of the new progress bar display
        if (!skillLevel.ContainsKey(WLXYWIe.Knowledge )) skillLevel[WLXYWIe.Knowledge] = 0.0f;
        if (!skillLevel.ContainsKey(WLXYWIe.Lead      )) skillLevel[WLXYWIe.Lead    ] = 0.0f;
        if (!skillLevel.ContainsKey(WLXYWIe.Rhythm    )) skillLevel[WLXYWIe.Rhythm  ] = 0.0f;
        // The overall level comes from the three skill values and the instrument; with no levels,
        // all three inputs are 0.
        float quantized = bSGBNZf.TGSLcFf(skillLevel[WLXYWIe.Knowledge], skillLevel[WLXYWIe.Lead], skillLevel[WLXYWIe.Rhythm], instrument);
        PrivarenLevel.Reset(quantized, true);

        // Voice shows none of the three bars. Bass hides Lead and moves Knowledge to the end;
        // other instruments keep Rhythm last.
        bool isBass = instrument == Instrument.Bass;
        LeadSkillLevel.    gameObject.SetActive(!isBass && !(instrument == Instrument.Voice));
        KnowledgeSkillLevel.gameObject.SetActive((!(instrument == Instrument.Voice)));
        RhythmSkillLevel.   gameObject.SetActive((!(instrument == Instrument.Voice)));

        if (isBass) KnowledgeSkillLevel.transform.SetAsLastSibling();
        else        RhythmSkillLevel.transform.SetAsLastSibling();

        // Bars are reset even when hidden; the zero fill above guarantees every key read here.
        LeadSkillLevel.Reset(skillLevel[WLXYWIe.Lead], true);
        LeadSkillLevel.Label.text = AGCFNPe.IGOPdRA("Lead", instrument);
        KnowledgeSkillLevel.Reset(skillLevel[WLXYWIe.Knowledge], true);
        KnowledgeSkillLevel.Label.text = AGCFNPe.IGOPdRA("Knowledge", instrument);
        RhythmSkillLevel.Reset(skillLevel[WLXYWIe.Rhythm], true);
        RhythmSkillLevel.Label.text = AGCFNPe.IGOPdRA("Rhythm", instrument);
    }

    /// <summary>
    /// The event is raised only when a handler is attached.
    /// </summary>
    public void OnFollowUnfollowClicked()
    {
        if (OnFollowToggled != null)
        {
            OnFollowToggled();
        }
    }
}
