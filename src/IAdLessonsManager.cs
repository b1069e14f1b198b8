// The free lessons' ad schedule as the playtime controller (AdLessonController) and the onboarding
// see it: the lessons, the current one and its scheduler, and the ads to show. AdLessonsManager
// keeps it.
public interface IAdLessonsManager
{
    bool LessonsAvailable { get; }

    int CurrentLessonIndex { get; }

    AdLesson GetCurrentLesson();

    void SetCurrentLesson(int lessonIndex);

    void StartNextLesson();

    AdContent GetRandomAd();

    bool ShouldShowOnboardingAd();

    AdContent GetOnboardingAd();
}
