/*
 * Classifies expression types as bends: each listed bend, pre-bend and bend-release variant
 * returns true.
 */
using Eval = Drasaren.WelEvaluator;

namespace Drasaren.WelEvaluator {
    public static class ExpressionTypeExtensions {
        public static bool IsBend(this ExpressionType value) {
            switch (value) {
                case ExpressionType.bend:
                case ExpressionType.bendHold:
                case ExpressionType.bendRelease:
                case ExpressionType.bendHoldRelease:
                case ExpressionType.preBendRelease:
                case ExpressionType.preBendHoldRelease:
                case ExpressionType.bendReleaseBendRelease:
                case ExpressionType.preBend:
                    return true;
                // Every unlisted type, such as none, lands here, so a new bend variant must be
                // added above.
                default:
                    return false;
            }
        }
    }
}
