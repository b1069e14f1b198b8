// The voice-over clips the game plays (onboarding hints, mission and daily-goal voices); VoiceOverPlayer
// turns each value into the key of its recording. Obfuscated name with no plain declaration, written from its callers.
public enum VXOMTUe
{
    EvaluationError,
    EvaluationRetake,
    EvaluationScreen,
    ExperienceLevel,
    HomeView,
    NewbieConfirmation,
    NewbieRightString,
    NewbieTuneComplete,
    SkillBubblesComplete,
    TuningExperienced,
    TuningSkipped,
    FirstHandPositionScreenForPiano,
    MissionPassed,
    NotationSelected,
    DailyGoalReached,
    TransposeTutorialFinished,
    TunerIntro,
    NewbieTunerIntro
}
