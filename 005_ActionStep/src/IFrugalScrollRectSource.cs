/// <summary>
/// What a FrugalScrollRect shows: fills the unit placed at the given index with that item.
/// </summary>
public interface IFrugalScrollRectSource
{
    void PopulateUnit(FrugalScrollRectUnit unit, int index);
}
