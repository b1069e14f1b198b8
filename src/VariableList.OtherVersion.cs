/// <summary>
/// Pooled list of variable rows; Refresh repopulates every row, and nothing is shown for no
/// results.
/// </summary>
public class VariableList : PooledListView<VariableRow, IVariable>
{
    protected override void ShowNoResults() { }
    protected override void HideNoResults() { }

    public void Refresh()
    {
        foreach (VariableRow variableRow in Items)
        {
            variableRow.Populate();
        }
    }
}
