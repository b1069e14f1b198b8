/*
 * Fills the profile statistics panel for one user and instrument: the avatar, the edit button, a
 * stat grid, an overall level and three skill bars. PublicProfileMenuPage calls PopulateStats and
 * PopulateImage after each instrument selection. It also listens to OnFollowToggled, which the
 * follow and unfollow buttons raise through OnFollowUnfollowClicked.
 */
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

    /// <summary>
    /// The last user whose avatar was requested; decides whether the image is reset to
    /// DefaultAvatar.
    /// </summary>
    private string userId;

    public event Action OnFollowToggled;

    public void PopulateImage(string userId, bool forceDownload = false)
    {
        // Only a different user resets the image to the default. Repopulating the same user keeps
        // the current avatar on screen until the new load completes.
        if (userId != this.userId)
        {
            this.BigAvatar.texture = DefaultAvatar;
            this.userId = userId;
        }
        // The callback can arrive after the panel is destroyed, which Unity's null check on this
        // catches. A null texture leaves the current image in place.
        AvatarLoadHelper.LoadTexture(AvatarLoadHelper.GetAvatarURLForProfileId(userId), !forceDownload, tex =>
        {
            // Only apply the texture if we're still visible this time around.
            if (this != null && tex != null)
            {
                BigAvatar.texture = tex;
            }
        });
        // The edit button appears only on the player's own profile.
        EditButton.SetActive(userId == ProfileManager.CurrentProfileId);
    }

    public void PopulateStats(ProfileStats.InstrumentStats stats, Dictionary<MissionCategory, float> skillLevel, Instrument instrument, CanvasGroup canvasGroup)
    {
        // With no stats the whole grid is hidden; otherwise it shows the four listed stat types.
        if (stats != null)
        {
            stats.FormatStats();

            StatsGrid.gameObject.SetActive(true);

            var statsToShow = new List<ProfileStats.StatType>
            {
                ProfileStats.StatType.TotalPlayTime,
                ProfileStats.StatType.NotesAndChordsSuccessfullyPlayed,
                ProfileStats.StatType.PracticeTime,
                ProfileStats.StatType.PlayTime
            };

            StatsGrid.Initialize(stats, canvasGroup, 2, statsToShow);
        }
        else
        {
            StatsGrid.gameObject.SetActive(false);
        }

        // Initialize toplevel only - part of the new progress bar display
        if (!skillLevel.ContainsKey(MissionCategory.Knowledge )) skillLevel[MissionCategory.Knowledge] = 0.0f;
        if (!skillLevel.ContainsKey(MissionCategory.Lead      )) skillLevel[MissionCategory.Lead    ] = 0.0f;
        if (!skillLevel.ContainsKey(MissionCategory.Rhythm    )) skillLevel[MissionCategory.Rhythm  ] = 0.0f;
        // Missing categories were set to 0 just above, writing into the caller's dictionary, so
        // these lookups and the ones below cannot throw. Example: a dictionary with only Lead 3.0
        // gains Knowledge 0 and Rhythm 0 before the master level is computed.
        float quantized = Profile.CalculateMasterLevel(skillLevel[MissionCategory.Knowledge], skillLevel[MissionCategory.Lead], skillLevel[MissionCategory.Rhythm], instrument);
        PrivarenLevel.Reset(quantized, true);

        // Voice hides all three bars. Bass hides Lead and moves Knowledge to the end. Every other
        // instrument shows all three, with Rhythm last.
        bool isBass = instrument == Instrument.Bass;
        LeadSkillLevel.    gameObject.SetActive(!isBass && !(instrument == Instrument.Voice));
        KnowledgeSkillLevel.gameObject.SetActive((!(instrument == Instrument.Voice)));
        RhythmSkillLevel.   gameObject.SetActive((!(instrument == Instrument.Voice)));

        if (isBass) KnowledgeSkillLevel.transform.SetAsLastSibling();
        else        RhythmSkillLevel.transform.SetAsLastSibling();

        LeadSkillLevel.Reset(skillLevel[MissionCategory.Lead], true);
        // Bar labels come from GetInstrumentCategoryName, so their wording depends on the
        // instrument.
        LeadSkillLevel.Label.text = StringFormatter.GetInstrumentCategoryName("Lead", instrument);
        KnowledgeSkillLevel.Reset(skillLevel[MissionCategory.Knowledge], true);
        KnowledgeSkillLevel.Label.text = StringFormatter.GetInstrumentCategoryName("Knowledge", instrument);
        RhythmSkillLevel.Reset(skillLevel[MissionCategory.Rhythm], true);
        RhythmSkillLevel.Label.text = StringFormatter.GetInstrumentCategoryName("Rhythm", instrument);
    }

    public void OnFollowUnfollowClicked()
    {
        // With no subscriber, the click does nothing.
        if (OnFollowToggled != null)
        {
            OnFollowToggled();
        }
    }
}
