using UnityEngine;
using Xunit;

// The pool of gameplay blocks (GameObjectPoolGeneric): tab chords, note groups, voice
// notes and beat-grid blocks are taken from it and given back.
public class GameplayBlockPoolTests
{
    public GameplayBlockPoolTests() { EngineLoop.Reset(); }

    class PooledBlock : MonoBehaviour { }

    // Job: an empty pool makes a copy of its prototype under its storage root; a block given back
    // is handed out again before a new one is made.
    [Fact]
    public void PoolMakesCopiesAndReusesReturnedBlocks()
    {
        var prototype = new GameObject("block");
        prototype.AddComponent<PooledBlock>();
        var root = new GameObject("storage").transform;
        var pool = new GameObjectPoolGeneric<PooledBlock>(null) { prototype = prototype, storageRoot = root };

        var first = pool.GetFromPool();
        Assert.NotNull(first);
        Assert.NotSame(prototype, first.gameObject);
        Assert.Same(root, first.transform.parent);

        pool.ReturnToPool(first);
        Assert.Same(first, pool.GetFromPool());
        Assert.NotSame(first, pool.GetFromPool());
    }
}
