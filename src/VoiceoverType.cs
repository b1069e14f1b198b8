// The voice-over clips the game plays (onboarding hints, mission and daily-goal voices); VoiceOverPlayer
// turns each value into the key of its recording.
public enum VoiceoverType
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
