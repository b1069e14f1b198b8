using System;
using System.Collections.Generic;
using Drasaren.WelEvaluator;
using UnityEngine;
using Xunit;

// Small gameplay and menu helpers: the target funnel's mesh
// and the rate gate that end pages ask before offering the rating page.
[Collection("Engine")]
public class FunnelAndRateGateTests
{
    // Job: a sung note's target funnel (upper and lower pitch limits over time) becomes a strip
    // mesh on the funnel's mesh filter, running from x = 0 to 0.9 of the note's width.
    [Fact]
    public void TargetFunnelBuildsAStripMeshOverTheNoteWidth()
    {
        EngineLoop.Reset();
        var funnel = new GameObject("TargetFunnel").AddComponent<TargetFunnel>();
        funnel.FunnelMeshFilter = funnel.gameObject.AddComponent<MeshFilter>();

        funnel.CalculateMesh(10f, new List<FunnelPoint>
        {
            new FunnelPoint(TimeSpan.Zero, -1f, 1f),
            new FunnelPoint(TimeSpan.FromMilliseconds(1000), -0.5f, 0.5f),
        }, 2f);

        var mesh = funnel.FunnelMeshFilter.mesh;
        var vertices = mesh.vertices;
        Assert.True(vertices.Length >= 4);
        Assert.Equal((vertices.Length / 2 - 1) * 6, mesh.triangles.Length);
        Assert.All(mesh.triangles, index => Assert.InRange(index, 0, vertices.Length - 1));
        Assert.Equal(0f, vertices[0].x);
        Assert.Equal(2f, vertices[0].y);
        Assert.Equal(-2f, vertices[1].y);
        Assert.Equal(9f, vertices[vertices.Length - 1].x, 3);
    }

    // Job: an end page takes the gate's decision when it opens and reads it when it closes; the
    // decision is used once, and after the player rated the app the gate never opens again.
    [Fact]
    public void RateGateIsShownOnceAndNeverAfterRating()
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteKey("RateGateCompleted");

        RateGate.CalculateShouldBeShown();
        Assert.False(RateGate.ShouldBeShown()); // no gate object in the scene

        var gate = new GameObject("RateGate").AddComponent<RateGate>();
        RateGate.CalculateShouldBeShown();
        Assert.True(RateGate.ShouldBeShown());
        Assert.False(RateGate.ShouldBeShown());

        gate.MarkAsCompleted();
        RateGate.CalculateShouldBeShown();
        Assert.False(RateGate.ShouldBeShown());
        PlayerPrefs.DeleteKey("RateGateCompleted");
    }
}
