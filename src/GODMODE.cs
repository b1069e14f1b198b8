/*
 * Provides shortcuts that force the current play session to finish with a chosen star count. Mini
 * games finish in one of two ways: the star count is written onto the lick notes, or the
 * end-screen counters are set to a star threshold. Song parts finish when dummy score records are
 * saved through ScoringHandler, and only then is the song end screen opened. Onboarding finishes
 * when an estimated skill value is pushed into the evaluation calculator before the onboarding
 * songs are finished. CompleteSongBasedOnOnboardingState chooses between the onboarding route and
 * the all-parts route.
 */
using UnityEngine;

public static class GODMODE
{
    /// <summary>
    /// Complete currently open song part and bring player to the post-song screen
    /// </summary>
    /// <param name="amountOfStars">between 1-3+G</param>
    public static void CompleteSong(int amountOfStars = 1)
    {
        // In gameplay-game mode the star count goes straight onto each note in ListOfLicks.
        // Otherwise the end-screen counters are set so that the end screen evaluates to the
        // requested threshold.
        if (MiniGameMain.GameplayGame)
        {
            foreach (MusicRepresentations.Note note in MiniGameMain.Instance.ListOfLicks)
            {
                note.stars = amountOfStars;
            }
        }
        else
        {
            int correctCount = 0;
            // An amountOfStars of 4 stands for the G tier. Any value outside 1-4 matches no case
            // and leaves correctCount at 0.
            switch (amountOfStars)
            {
                case 1:
                    correctCount = MiniGameMain.Instance.EndScreenConditions.star1_Conditions;
                    break;
                case 2:
                    correctCount = MiniGameMain.Instance.EndScreenConditions.star2_Conditions;
                    break;
                case 3:
                    correctCount = MiniGameMain.Instance.EndScreenConditions.star3_Conditions;
                    break;
                case 4:
                    correctCount = MiniGameMain.Instance.EndScreenConditions.starG_Conditions;
                    break;
            }
            MiniGameMain.Instance.EndScreenConditions.correctAnswers = correctCount;
            MiniGameMain.Instance.EndScreenConditions.wrongAnswers = correctCount;
            MiniGameMain.Instance.EndScreenConditions.reachedEnd = true;
        }

        // Complete current Mini Game
        MiniGameGeneralLogic.ShowEndScreen();
    }

    /// <summary>
    /// Saves a dummy score for the given song part with the given star count
    /// </summary>
    private static void AddDummyScore(SongData songDataCached, int partId, int amountOfStars)
    {
        ScoredResult dummyResult;
        // Skill tests get a fixed result whatever amountOfStars is, with 15 as the max score
        // instead of 50.
        if (MainGameplayController.Instance.InSkillTest)
        {
            dummyResult = new ScoredResult(songDataCached, partId, 100, 15, SkillTestHelper.GetSkilltestId(), true,
                new[] { 1, 2, 4, 2, 1 }, null);
        }
        else
        {
            int maxScore = 50; // Max. pts for song parts is 50
            int ptsToGain;
            // Points go into the middle slot of the five-element array. With maxScore 50, 1 star
            // gives 1, 2 stars give (int)36.75 = 36, 3 stars use 0.9 of maxScore and 4 gives the
            // full 50.
            switch (amountOfStars)
            {
                case 1:
                    ptsToGain = 1;
                    break;
                case 2:
                    ptsToGain = (int)(0.735f * maxScore);
                    break;
                case 3:
                    ptsToGain = (int)((0.8f + 1f) / 2f * maxScore); // Formula in ScoringHandler::CalculateXpForResult
                    break;
                case 4:
                    ptsToGain = maxScore;
                    break;
                default:
                    ptsToGain = 1;
                    Debug.LogWarningFormat(
                        "Tried to complete song with star count {0}, but only 1-4 are supported.Falling back to completing with 1 star",
                        amountOfStars);
                    break;
            }
            dummyResult = new ScoredResult(songDataCached, partId, 100, maxScore, SkillTestHelper.GetSkilltestId(), true,
                new[] { 0, 0, ptsToGain, 0, 0 }, null);
        }
        // One dummy record is saved per call, so CompleteAllParts saves one for each loaded part
        // before it opens the end screen.
        ScoringHandler.Instance.SaveNewDummyRecord(dummyResult);
    }

    /// <summary>
    /// Completes all loaded parts of the active song with the given star count
    /// </summary>
    /// <param name="amountOfStars">between 1-3+G</param>
    public static void CompleteAllParts(int amountOfStars = 1)
    {
        SongData songDataCached = MainGameplayController.Instance.SongData;
        int[] loadedPartIds = MainGameplayController.Instance.LoadedPartIds;
        // Both the song data and the part ids must be present. Otherwise an error is logged, no
        // score is saved and no screen opens.
        if (songDataCached == null || loadedPartIds == null)
        {
            Debug.LogError("No song loaded, cannot complete it");
            return;
        }

        foreach (int partId in loadedPartIds)
        {
            AddDummyScore(songDataCached, partId, amountOfStars);
        }

        MainGameplayController.Instance.OpenSongEndScreen();
    }

    public static void CompleteFirstPart(int amountOfStars = 1)
    {
        SongData songDataCached = MainGameplayController.Instance.SongData;
        int[] loadedPartIds = MainGameplayController.Instance.LoadedPartIds;
        if (songDataCached == null || loadedPartIds == null)
        {
            Debug.LogError("No song loaded, cannot complete it");
            return;
        }

        // Only the first loaded part gets a dummy score. An empty LoadedPartIds array throws an
        // IndexOutOfRangeException here.
        AddDummyScore(songDataCached, loadedPartIds[0], amountOfStars);

        MainGameplayController.Instance.OpenSongEndScreen();
    }

    public static void CompleteOnboardingSong(float calculateResult)
    {
        OnboardingScoreOverlay.Instance.EvaluationCalculator.UpdateCalculatedEstimatedSkillValue(calculateResult);
        MonoBehaviourSingleton<OnboardingController>.Instance.OnboardingSongs.FinishOnboarding(); //show onboarding end screen
    }

    public static void CompleteSongBasedOnOnboardingState(int result)
    {
        // Onboarding receives the result clamped to 1-3 and passed as a float, so 5 becomes 3 and
        // 0 becomes 1. Outside onboarding the unclamped result goes to CompleteAllParts, where
        // values outside 1-4 fall back to 1 star with a warning.
        int starHandicap = Mathf.Clamp(result, 1, 3);
        if (MonoBehaviourSingleton<OnboardingController>.Instance.InOnboardingMode)
        {
            CompleteOnboardingSong(starHandicap);
        }
        else
        {
            CompleteAllParts(result);
        }
    }
}
