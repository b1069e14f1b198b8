/// <summary>
/// What a FrugalScrollRect shows: fills the unit placed at the given index with that item.
/// </summary>
public interface IFrugalScrollUnitPopulator
{
    void PopulateUnit(IFrugalScrollUnit unit, int index);
}
