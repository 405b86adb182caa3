using mGame;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the scene as the example does and plays it as a player would.
/// </summary>
static class Play
{
    /// <summary>
    /// A key starts level 1; the wait covers its start freeze.
    /// </summary>
    public static GameScene Started(string levels)
    {
        var scene = new GameScene(levels);
        scene.Run("key Space");
        scene.Run("wait 3.1");
        return scene;
    }

    /// <summary>
    /// A pooled bubble at the cell, launched with the impulse, as BubbleSpawner sends one.
    /// </summary>
    public static Bubble Bubble(GameScene scene, float x, float y, Vector3 impulse = default, float life = 4)
    {
        var prefab = scene.manager.bubbleGenerater.GetComponent<BubbleSpawner>().bubblePrefab;
        var bubble = ObjectPool.Instance.GetObject(prefab, new Vector3(x, 0, -y)).GetComponent<Bubble>();
        bubble.DoInit(life);
        bubble.velUnit.SetImpulseVelocityOverWrite(impulse);
        return bubble;
    }

    public static Block At(GameScene scene, int x, int y) => scene.manager.GetBlock(new Vector2Int(x, y));

    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f) =>
        Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected}, was {actual}");
}
