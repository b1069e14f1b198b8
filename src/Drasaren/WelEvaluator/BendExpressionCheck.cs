namespace Drasaren.WelEvaluator
{
    /// <summary>Checks on the expressions of an event (one entry a string, null where none).</summary>
    internal static class BendExpressionCheck
    {
        /// <summary>Exactly one string carries an expression, and it is a bend.</summary>
        public static bool IsSingleBend(ExpressionEvaluation[] expressions)
        {
            if (expressions == null)
                return false;
            int bends = 0;
            foreach (var expression in expressions)
            {
                if (expression == null || expression.type == ExpressionType.none)
                    continue;
                if (!expression.type.IsBend())
                    return false;
                bends++;
            }
            return bends == 1;
        }
    }
}
