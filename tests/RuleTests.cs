/*
 * Unit tests that pin down the rules of the pool, the velocity unit, collisions, map reads, bursts
 * and recycling, each by arranging state directly and asserting exact values. Some tests build a
 * bare FlayerVelUnit through Unit(). Others start a level through Play.Started, so the start
 * freeze is over before bubbles move. The scenes share one static engine world and
 * ObjectPool.Instance.
 */
using mGame;
using mPS;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>
/// The rules the jobs rest on.
/// </summary>
public class RuleTests
{
    [Fact]
    public void ThePoolQueuesEachObjectOnceAndCountsQueuedActiveOnes()
    {
        // A fresh pool, not ObjectPool.Instance, so entries queued by other tests cannot change
        // these counts.
        var pool = new ObjectPool();
        var prefab = new GameObject("Thing");
        // The prefab is inactive, so the activeSelf check shows that GetObject activates the copy
        // it hands out.
        prefab.SetActive(false);
        var thing = pool.GetObject(prefab);
        Assert.True(thing.activeSelf);
        pool.PushObject(thing);
        // Pushing the same object twice still leaves a single queued entry under the prefab name
        // "Thing".
        pool.PushObject(thing);
        Assert.Single(pool.objectPool["Thing"]);
        Assert.Equal(0, pool.HasActiveObject(prefab));
        // HasActiveObject counts queued objects that are active, so reactivating the queued one
        // raises the count from 0 to 1.
        thing.SetActive(true);
        Assert.Equal(1, pool.HasActiveObject(prefab));
        // The queued object is reused and moved to the given position; once the queue is empty,
        // the next call returns a different object.
        Assert.Same(thing, pool.GetObject(prefab, Vector3.one));
        Assert.Equal(Vector3.one, thing.transform.position);
        Assert.NotSame(thing, pool.GetObject(prefab));
        pool.PushObject(thing);
        pool.ResetObjectPool();
        Assert.Empty(pool.objectPool);
    }

    static FlayerVelUnit Unit()
    {
        var unit = new GameObject("Body").AddComponent<FlayerVelUnit>();
        unit._phyRigidbody = unit.gameObject.AddComponent<Rigidbody>();
        unit.VelAwake();
        return unit;
    }

    [Fact]
    public void InputDampingAddsMultipliesAndDropsItsSources()
    {
        var unit = Unit();
        var (a, b, c) = (new GameObject("A"), new GameObject("B"), new GameObject("C"));
        unit.SetInputVelocity(new Vector3(0, 0, 5));
        // Additive rates sum and the multiplicative one scales the result: (1 − 0.3 − 0.2) × 0.5 =
        // 0.25.
        unit.SendInputRate(a, -0.3f);
        unit.SendInputRate(b, -0.2f);
        unit.SendInputRate(c, 0.5f, false);
        unit.VelFixedUpdate();
        Assert.Equal(0.25f, unit._nowInputRate, 4);
        Assert.Equal(0.75f, unit._phyRigidbody.velocity.z, 4);
        // With a deactivated and c removed, only b is left: 1 − 0.2 = 0.8, with one additive
        // source and no multiplicative ones.
        a.SetActive(false);
        unit.RemoveInputRate(c);
        unit.VelFixedUpdate();
        Assert.Equal(0.8f, unit._nowInputRate, 4);
        Assert.Equal((1, 0), (unit.inputDampSrcAdd.Count, unit.inputDampSrcMul.Count));
        // A destroyed source is dropped as well, which returns the rate to 1.
        Object.Destroy(b);
        unit.VelFixedUpdate();
        Assert.Equal(1f, unit._nowInputRate, 4);
    }

    [Fact]
    public void ImpulseDecaysIsHeldWhileInhibitedAndIsCutBelowHalf()
    {
        var unit = Unit();
        unit.SetImpulseVelocityOverWrite(new Vector3(10, 0, 0));
        unit.VelFixedUpdate();
        Assert.Equal(9.44f, unit._impulseVeclocity.x, 3);
        // After the flush, the impulse stays at 9.44 for four steps and has decayed again within
        // three more.
        unit.FlushImpulseInhibition();
        for (int i = 0; i < 4; i++)
            unit.VelFixedUpdate();
        Assert.Equal(9.44f, unit._impulseVeclocity.x, 3);
        for (int i = 0; i < 3; i++)
            unit.VelFixedUpdate();
        Assert.True(unit._impulseVeclocity.x < 9.3f);
        // An impulse of 0.49, below half, is zeroed in a single step.
        unit.SetImpulseVelocityOverWrite(new Vector3(0.49f, 0, 0));
        unit.VelFixedUpdate();
        Assert.Equal(Vector3.zero, unit._impulseVeclocity);
        // A negative speed is not stored: GetSpeed still gives 3.
        unit.SetSpeed(-1);
        Assert.Equal(3, unit.GetSpeed());
    }

    [Fact]
    public void CollisionsExchangeVelocityOnlyAboveTheThreshold()
    {
        var scene = Started("level A\neconomy 0\nWWWW\nWWWW\nWWWW\n");
        // Pairs meeting at 20 each reverse, while the pair meeting at 5 keeps its direction
        // because it is below the threshold.
        var fast = Bubble(scene, 0, 0, new Vector3(20, 0, 0));
        var fastOther = Bubble(scene, 2, 0, new Vector3(-20, 0, 0));
        var slow = Bubble(scene, 0, 1, new Vector3(5, 0, 0));
        Bubble(scene, 1, 1, new Vector3(-5, 0, 0));
        var throughProxy = Bubble(scene, 0, 2, new Vector3(20, 0, 0));
        // The proxy's unit outputs −20 toward the third bubble, which reverses just as it would
        // against a moving bubble.
        var proxy = new GameObject("Proxy").AddComponent<FlayerVel_IVelocity>();
        proxy.transform.position = new Vector3(1.5f, 0, -2);
        proxy.gameObject.AddComponent<BoxCollider>();
        proxy.velUnit = Unit();
        proxy.velUnit._outputVelocity = new Vector3(-20, 0, 0);
        scene.Run("wait 0.1");
        Assert.True(fast.velUnit._impulseVeclocity.x < 0 && fastOther.velUnit._impulseVeclocity.x > 0);
        Assert.True(slow.velUnit._impulseVeclocity.x > 0);
        Assert.True(throughProxy.velUnit._impulseVeclocity.x < 0);
    }

    [Fact]
    public void TheMapClampsOutsideReadsToTheEdge()
    {
        var map = ScriptableObject.CreateInstance<MapSO>();
        map.mapSize = new Vector2Int(2, 2);
        map.mapData = new[,] { { Block.Water, Block.Grass }, { Block.Desert, Block.Tree } };
        // Reads round and clamp: (7, 0, 3) clamps to index [1, 0], and (1.4, 0, −0.6) rounds to
        // [1, 1].
        Assert.Equal(Block.Desert, map.GetBlock(new Vector3(7, 0, 3)));
        Assert.Equal(Block.Grass, map.GetBlock(new Vector3(-4, 0, -9)));
        Assert.Equal(Block.Tree, map.GetBlock(new Vector3(1.4f, 0, -0.6f)));
    }

    [Fact]
    public void BurstsCoverTheirRadiusPattern()
    {
        var m = Started("level A\neconomy 0\nSSSSS\nSSSSS\nSSSSS\nSSSSS\nSSSSS\n").manager;
        // Radii 0 to 3 cover 1, 5, 9 and 21 cells, while radius 7 covers only the centre cell.
        foreach (var (radius, cells) in new[] { (0, 1), (1, 5), (2, 9), (3, 21), (7, 1) })
        {
            m.DoBubbleBlow(new Vector3(2, 0, -2), Block.Desert, Block.Grass, radius);
            Assert.Equal(cells, m.blockCount[Block.Grass]);
            // Each burst is turned back into desert so that the next count starts from zero.
            m.DoBubbleBlow(new Vector3(2, 0, -2), Block.Grass, Block.Desert, radius);
        }
    }

    [Fact]
    public void RecyclingReleasesAnEntryOnlyOnceDue()
    {
        var scene = new GameScene("level A\neconomy 0\nW\n");
        var tile = ObjectPool.Instance.GetObject(scene.manager.mapBuffer.water);
        scene.manager.AddRecycle(tile, 0.1f);
        // Four frames are not yet due for the 0.1 delay, so the tile stays active until three more
        // frames have run.
        GameScene.Frames(4);
        Assert.True(tile.activeSelf);
        GameScene.Frames(3);
        Assert.False(tile.activeSelf);
    }
}
