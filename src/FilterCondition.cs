/// <summary>
/// Pairs a filter key with an untyped operand. Both are set once in the constructor.
/// </summary>
public class FilterCondition
{
    public FilterCondition(ConditionKey key, object operand)
    {
        this.Key = key;
        this.Operand = operand;
    }

    public ConditionKey Key { get; private set; }
    public object Operand { get; private set; }

    public enum ConditionKey
    {
        NoUserRatingOrGreaterOrEqualThan
    }
}
