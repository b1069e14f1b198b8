/*
 * Identifiers for piano feature values, starting with a bias term.
 */
namespace Drasaren.WelEvaluator
{
    public enum pianoFeatureIds
    {
        biasTerm,
        eventNumHands,
        eventNumBlacKeys,
        eventFingeringDiff,
        eventTransitionDiff,
        melodicRepetition
    }
}
