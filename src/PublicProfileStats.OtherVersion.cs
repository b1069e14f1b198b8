/*
 * Fills one public profile panel. PopulateImage puts a placeholder on the avatar, swaps in the
 * downloaded large image, and shows the edit button. PopulateStats sets up the stats grid, the
 * overall level bar and three skill bars, choosing which bars show and their order from the
 * instrument. The follow button only raises OnFollowToggled for a listener to handle. userId is
 * the only state kept between calls, remembering whose avatar is on screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class PublicProfileStats : MonoBehaviour
{
    public NativeProfileImage BigAvatar;

    public Texture DefaultAvatar;

    public GameObject EditButton;

    public GameObject FollowButton;
    public GameObject UnfollowButton;

    public ProfileStatsGrid StatsGrid;

    public AccumulatingLevelDisplayController PrivarenLevel;

    public SolidLevelDisplayController LeadSkillLevel;
    public SolidLevelDisplayController KnowledgeSkillLevel;
    public SolidLevelDisplayController RhythmSkillLevel;
    public GameObject LevelBarContainer;

    public event Action OnFollowToggled;

    /// <summary>
    /// Null until the first call, so the first call with a non-null id resets the image to the
    /// placeholder.
    /// </summary>
    private string userId;

    /// <summary>
    /// The default avatar is set only when the user changes. Re-populating the same user keeps the
    /// current image until the download replaces it.
    /// </summary>
    public void PopulateImage(string currentUserID, bool skipCache = false)
    {
        if (currentUserID != userId)
        {
            BigAvatar.texture = DefaultAvatar;
            userId = currentUserID;
        }

        // Requests the large image size; a null texture from the callback leaves whatever image is
        // already showing.
        ProfileImages.DownloadAndCacheImage(ProfileImages.GetImageUrl(currentUserID, ProfileImages.ImageSize.L), (texture) =>
        {
            // Don't update if object has been destroyed.
            if (this != null && texture != null)
            {
                BigAvatar.texture = texture;
            }
        }, skipCache);

        // Shown only when the displayed user is the signed-in profile.
        EditButton.SetActive(currentUserID == ProfileManager.CurrentProfileId);
    }

    public void PopulateStats(V3TypedProfileStatistics stats, Dictionary<FundamentalType, float> levels, Instrument currentInstrument, CanvasGroup alphaController)
    {
        // With no stats for this instrument the grid is hidden entirely.
        if (stats != null)
        {
            // Recalculated before the grid reads from it.
            stats.RecalculateStats();
            StatsGrid.gameObject.SetActive(true);
            // These four entries are shown in this order.
            var order = new List<V3TypedProfileStatistics.Entry>
            {
                V3TypedProfileStatistics.Entry.TotalPlayTime,
                V3TypedProfileStatistics.Entry.NotesAndChordsSuccessfullyPlayed,
                V3TypedProfileStatistics.Entry.PracticeTime,
                V3TypedProfileStatistics.Entry.PlayTime
            };
            StatsGrid.Initialize(stats, alphaController, 2, order);
        }
        else
        {
            StatsGrid.gameObject.SetActive(false);
        }

        // Missing skills default to 0 so the lookups below cannot throw KeyNotFoundException. This
        // writes into the caller's dictionary.
        if (!levels.ContainsKey(FundamentalType.Knowledge))
        {
            levels[FundamentalType.Knowledge] = 0f;
        }
        if (!levels.ContainsKey(FundamentalType.Lead))
        {
            levels[FundamentalType.Lead] = 0f;
        }
        if (!levels.ContainsKey(FundamentalType.Rhythm))
        {
            levels[FundamentalType.Rhythm] = 0f;
        }

        // Checks the signed-in profile's instrument, not the currentInstrument argument.
        if (ProfileManager.CurrentInstrument == Instrument.Voice)
        {
            // With Voice, PrivarenLevel is not reset, so it keeps the value from the previous call
            // while its container is hidden.
            LevelBarContainer.SetActive (false);
        }
        else
        {
            LevelBarContainer.SetActive (true);
            // Uses currentInstrument even though the branch above was chosen from the signed-in
            // profile's instrument.
            float averageLevel = ProfileLevelLogic.ComputeEstimatedLevelPercentage(
            levels[FundamentalType.Knowledge],
            levels[FundamentalType.Lead],
            levels[FundamentalType.Rhythm],
            currentInstrument);
            PrivarenLevel.Reset(averageLevel, true);
        }

        // Drums have no Lead bar, and Knowledge moves to the end instead of Rhythm.
        bool isDrum = (currentInstrument == Instrument.Drums);
        // Runs on every call, so a later non-drum call shows the Lead bar again after Drums hid
        // it.
        LeadSkillLevel.gameObject.SetActive(!isDrum);
        if (isDrum)
        {
            KnowledgeSkillLevel.transform.SetAsLastSibling();
        }
        else
        {
            RhythmSkillLevel.transform.SetAsLastSibling();
        }

        // Reset even when hidden on Drums. For example, an empty levels dictionary gives 0 on all
        // three bars, since the fill above added those keys.
        LeadSkillLevel.Reset(levels[FundamentalType.Lead], true);
        LeadSkillLevel.Label.text = FundamentalLocalization.GetFundamentalLocalizedText(FundamentalType.Lead.ToString(), currentInstrument);
        KnowledgeSkillLevel.Reset(levels[FundamentalType.Knowledge], true);
        KnowledgeSkillLevel.Label.text = FundamentalLocalization.GetFundamentalLocalizedText(FundamentalType.Knowledge.ToString(), currentInstrument);
        RhythmSkillLevel.Reset(levels[FundamentalType.Rhythm], true);
        RhythmSkillLevel.Label.text = FundamentalLocalization.GetFundamentalLocalizedText(FundamentalType.Rhythm.ToString(), currentInstrument);
    }

    public void OnFollowUnfollowClicked()
    {
        // With no handler attached, the click does nothing.
        OnFollowToggled?.Invoke();
    }
}
