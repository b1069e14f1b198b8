using UnityEngine;
using Xunit;

// The end screens' small pieces that are in the build: the bar chart of the score
// UI's multiplier, whose bars are a pool of copies of one prototype.
[Collection("Engine")]
public class SongEndTests
{
    private static BarChartUI NewChart(out GameObject prototype)
    {
        var root = new GameObject("Chart");
        prototype = new GameObject("BarBackground");
        prototype.transform.SetParent(root.transform, false);
        var chart = root.AddComponent<BarChartUI>();
        chart.barBgPrototype = prototype;
        chart.barSpacing = new Vector3(10f, 0f, 0f);
        chart.firstBarPosition = new Vector3(5f, 2f, 0f);
        return chart;
    }

    // Job: the chart shows as many bars as asked, copies of the prototype beside it, laid out one
    // spacing apart from the first bar's position.
    [Fact]
    public void BarChartShowsTheAskedBarsLaidOutAlongTheAxis()
    {
        EngineLoop.Reset();
        GameObject prototype;
        var chart = NewChart(out prototype);

        chart.SetBarCount(3);
        chart.RepositionBars();

        var parent = prototype.transform.parent;
        Assert.Equal(4, parent.childCount);
        for (int i = 1; i <= 3; i++)
        {
            Transform bar = parent.GetChild(i);
            Assert.True(bar.gameObject.activeSelf);
            Assert.Equal(new Vector3(5f + 10f * (i - 1), 2f, 0f), bar.localPosition);
        }
    }

    // A smaller count keeps the copies made before but switches the ones past it off; a larger
    // one again reuses them before making new copies.
    [Fact]
    public void BarChartSwitchesOffBarsPastASmallerCount()
    {
        EngineLoop.Reset();
        GameObject prototype;
        var chart = NewChart(out prototype);
        var parent = prototype.transform.parent;

        chart.SetBarCount(3);
        chart.SetBarCount(1);
        Assert.Equal(4, parent.childCount);
        Assert.True(parent.GetChild(1).gameObject.activeSelf);
        Assert.False(parent.GetChild(2).gameObject.activeSelf);
        Assert.False(parent.GetChild(3).gameObject.activeSelf);

        chart.SetBarCount(4);
        Assert.Equal(5, parent.childCount);
        for (int i = 1; i <= 4; i++)
        {
            Assert.True(parent.GetChild(i).gameObject.activeSelf);
        }
    }
}
