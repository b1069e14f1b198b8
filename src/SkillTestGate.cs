// The game's gate before the onboarding skill-level step: the step runs on the next frame, once the page
// that called back into the onboarding flow has finished its own callback (the twin flow OnboardingFlow
// defers the same step by a frame). Written from OnboardingManager's calls.
using System;
using UniRx;

public static class SkillTestGate
{
    public static void Check(Action onPassed)
    {
        Observable.TimerFrame(1).Subscribe(_ => onPassed());
    }
}
