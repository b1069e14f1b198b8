/// <summary>
/// Shows a positive rank as the number plus its FormatOrdinal suffix, and otherwise shows blank.
/// </summary>
public class RankDisplay : ColoredNumberDisplay {
    protected override void UpdateValue() {
        base.UpdateValue();
        Text.text = Value > 0 ? Value + Value.FormatOrdinal() : string.Empty;
    }
}
