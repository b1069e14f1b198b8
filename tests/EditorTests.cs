using MusicScore;
using Xunit;

// The song/tab editor: positions in the tab editor mapped to score time, and the debug
// page's overridable remote variables.
public class EditorTests
{
    // 96 ticks a quarter, two 4/4 measures, a quarter note 100 units wide.
    static MusicScoreTab TwoMeasureTab()
    {
        var tab = new MusicScoreTab(96, StringTuning.GetStandardGuitarTuning(), "Guitar");
        tab.TabMeasures.Add(new TabMeasure(new TimeSignature(4, 4)) { MeasureStartTick = 0 });
        tab.TabMeasures.Add(new TabMeasure(new TimeSignature(4, 4)) { MeasureStartTick = 384 });
        return tab;
    }

    // Job: a note dragged in the tab editor lands on the tick under it, its width gives its
    // duration, and the editor's content ends with the last measure.
    [Fact]
    public void TabEditorPositionsMapToScoreTicks()
    {
        var converter = new CoordsToExerciseTimeConverter(TwoMeasureTab(), () => 100f, new TimeSignature(4, 4));

        Assert.Equal(50f, converter.GetEditorContentXPositionFromTick(48));
        Assert.Equal(120, converter.XCoordToTick(125f));
        Assert.Equal(192, converter.WidthToTicks(200f));
        Assert.Equal(400f, converter.GetWidthOfOneMeasure());
        Assert.Equal(800f, converter.GetEditorContentEndXPosition());
    }

    [Fact]
    public void PositionsLeftOfTheScoreMapToTickZero()
    {
        var converter = new CoordsToExerciseTimeConverter(TwoMeasureTab(), () => 100f, new TimeSignature(4, 4));

        Assert.Equal(0, converter.XCoordToTick(-30f));
        Assert.Equal(-29, converter.GetTicksFromWidth(-30f));
    }

    // Score time follows the tab's tempo changes: two quarters at 120 (1 s), then two at 60 (2 s).
    [Fact]
    public void MillisecondsFollowTheTempoChanges()
    {
        var tab = TwoMeasureTab();
        tab.TempoChanges.Add(new MusicChangeEvent<Tempo>(new Tempo(60), 0, 192));
        var converter = new CoordsToExerciseTimeConverter(tab, () => 100f, new TimeSignature(4, 4));

        Assert.Equal(1000, converter.CoordsToMilliseconds(200f));
        Assert.Equal(3000, converter.CoordsToMilliseconds(400f));
    }

    [Fact]
    public void VariableOverrideWinsUntilTheRegistryResets()
    {
        var variable = new VariableOverride<int>(new LeanplumSDK.Variable<int>("Editor.Test Variable", 3));

        variable.SetValueOverride(7);
        Assert.Equal(7, variable.Value);
        Assert.True(variable.IsOverridingValue);
        Assert.Contains(variable, LeanplumVariableRegistry.AllVariables);

        LeanplumVariableRegistry.Reset();
        Assert.Equal(3, variable.Value);
        Assert.Equal("3", variable.GetDefaultValueString());
    }
}
