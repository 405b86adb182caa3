using System.Linq;
using mGame;
using mGameSystem.mCamera;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>
/// One test a job, played through the example's scene and commands.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Level text is one "level" line, one "economy" line, then a row of tiles a line; a '.' cell
    /// holds no block, so "WS." and "SG" give 4 blocks.
    /// </summary>
    [Fact]
    public void AKeyLoadsLevelOneAfterItsStartFreeze()
    {
        // Column 1 of row 0 is 'S', which reads back as Desert.
        var scene = new GameScene("level One\neconomy 7\nWS.\nSG\nlevel Two\neconomy 1\nS\n");
        var m = scene.manager;
        scene.Run("key Space");
        Assert.Equal(("One", "7"), (m.levelName.text, m.economyTip.text));
        Assert.Equal(4, m.mapBlocks.Count);
        // The camera target starts at the map centre: 3 columns wide gives x 1.5, and 2 rows going
        // down in z give z -1.
        Near(new Vector3(1.5f, 0, -1), m.camTarget.position);
        Assert.Contains("WS.\nSG.", scene.Run("show"));
        // During the start freeze, ChangeBlockByType leaves the tile as it is; after 3.1 s the
        // same call turns it to grass.
        m.ChangeBlockByType(new Vector2Int(1, 0), Block.Desert, Block.Grass);
        Assert.Equal(Block.Desert, At(scene, 1, 0));
        scene.Run("wait 3.1");
        m.ChangeBlockByType(new Vector2Int(1, 0), Block.Desert, Block.Grass);
        Assert.Equal(Block.Grass, At(scene, 1, 0));
    }

    /// <summary>
    /// Index 2 costs 5 and lists its valid tiles; index 0 is the empty choice, with no tiles and no
    /// cost text.
    /// </summary>
    [Fact]
    public void SelectingShowsTipValidTilesAndCost()
    {
        var scene = new GameScene("level A\neconomy 0\nW\n");
        var m = scene.manager;
        scene.Run("select 2");
        Assert.Equal(("Bubble Accelerator", "Valid On\nDesert\nGrass\nWater\n", "Cost:\t5"), (m.selectedTip.text, m.canBuildTip.text, m.selectedCost.text));
        scene.Run("select 0");
        Assert.Equal(("None", "Valid On\n", ""), (m.selectedTip.text, m.canBuildTip.text, m.selectedCost.text));
    }

    /// <summary>
    /// With 15 to spend, index 1 costs 10: a click with nothing selected, a click off the map and a
    /// click on desert all leave the money and buildings as they were.
    /// </summary>
    [Fact]
    public void ClickingBuildsOnlyWhereAllowedAndPaid()
    {
        var scene = Started("level A\neconomy 15\nWS\nWW\n");
        var m = scene.manager;
        scene.Run("click 0 0");
        scene.Run("select 1");
        scene.Run("click 5 0");
        scene.Run("click 1 0");
        Assert.Equal((15, 0), (m.economy, m.buildings.Count));
        // The first paid build takes 15 down to 5 and sits at the tile's own position, the origin.
        scene.Run("click 0 0");
        Assert.Equal((5, 1), (m.economy, m.buildings.Count));
        Near(Vector3.zero, m.buildings[new Vector2Int(0, 0)].build.transform.position);
        scene.Run("select 2");
        // An occupied tile refuses a second building and keeps the money; the next build then
        // spends the last 5, so the third click fails for lack of funds.
        scene.Run("click 0 0");
        Assert.Equal(5, m.economy);
        scene.Run("click 0 1");
        scene.Run("click 1 1");
        Assert.Equal((0, 2), (m.economy, m.buildings.Count));
        // "show" writes a building's index in place of its tile letter.
        Assert.Contains("1S\n2W", scene.Run("show"));
    }

    /// <summary>
    /// A right click on an empty tile changes nothing; on a building it refunds the full 10 it
    /// cost.
    /// </summary>
    [Fact]
    public void RightClickRefundsAndSinksTheBuildingIntoThePool()
    {
        var scene = Started("level A\neconomy 15\nWW\n");
        var m = scene.manager;
        scene.Run("select 1");
        scene.Run("click 0 0");
        var building = m.buildings[new Vector2Int(0, 0)].build;
        scene.Run("rclick 1 0");
        Assert.Equal((5, 1), (m.economy, m.buildings.Count));
        scene.Run("rclick 0 0");
        Assert.Equal((15, 0), (m.economy, m.buildings.Count));
        // The removed building sinks for about a second, then is switched off and queued under its
        // own name.
        scene.Run("wait 1.1");
        Assert.False(building.activeSelf);
        Assert.Contains(building, ObjectPool.Instance.objectPool[building.name]);
    }

    [Fact]
    public void RReloadsTheLevel()
    {
        // R restores the starting economy, the tiles and an empty building list.
        var scene = Started("level A\neconomy 15\nWS\n");
        var m = scene.manager;
        scene.Run("select 1");
        scene.Run("click 0 0");
        m.ChangeBlockByType(new Vector2Int(1, 0), Block.Desert, Block.Grass);
        scene.Run("key R");
        Assert.Equal((15, 0, Block.Desert), (m.economy, m.buildings.Count, At(scene, 1, 0)));
    }

    [Fact]
    public void EscapeQuits()
    {
        var scene = new GameScene("level A\neconomy 0\nW\n");
        bool quit = false;
        void OnQuit() => quit = true;
        // The handler comes off again before the assert so it cannot fire in later tests.
        Application.quitting += OnQuit;
        scene.Run("key Escape");
        Application.quitting -= OnQuit;
        Assert.True(quit);
    }

    [Fact]
    public void AnAimedGeneratorSendsPooledBubblesEveryGap()
    {
        var scene = Started("level A\neconomy 10\nWWWWWW\n");
        scene.Run("select 1");
        scene.Run("click 0 0");
        scene.Run("drag 0 0 3 0");
        scene.Run("wait 1.1");
        var first = Object.FindObjectsOfType<Bubble>().Single();
        Assert.True(first.transform.position.x > 0.5f && first.velUnit._impulseVeclocity.x > 5);
        Assert.Equal(0, first.transform.position.z, 3);
        // One more second brings a second bubble, and the first is still alive on water 8 s later.
        scene.Run("wait 1");
        Assert.Equal(2, Object.FindObjectsOfType<Bubble>().Length);
        scene.Run("wait 7");
        Assert.True(first.gameObject.activeSelf && first.valid);
    }

    [Fact]
    public void ABubbleDecaysByTileAndBurstsIntoGreenery()
    {
        var scene = Started("level A\neconomy 0\nWSdSD\nWWWWW\n");
        var onDesert = Bubble(scene, 3, 0);
        var onWater = Bubble(scene, 1, 1);
        // After 0.5 s the bubble over desert has one unit less life than the one over water, and
        // it has shrunk more.
        scene.Run("wait 0.5");
        Assert.Equal(2.5f, onDesert.life, 2);
        Assert.Equal(3.5f, onWater.life, 2);
        Assert.True(onDesert.curScale < onWater.curScale && onWater.curScale < 1);
        scene.Run("wait 0.9");
        // The burst greens its own tile and turns the neighbours to GreenTown and Tree; water
        // below is left alone. It pays 8 and leaves one desert tile.
        Assert.False(onDesert.valid);
        Assert.Equal((Block.Grass, Block.GreenTown, Block.Tree, Block.Water), (At(scene, 3, 0), At(scene, 2, 0), At(scene, 4, 0), At(scene, 3, 1)));
        Assert.Equal((8, "1"), (scene.manager.economy, scene.manager.remainDesertText.text));
        // The burst object stays active for about a second before it goes.
        Assert.True(onDesert.gameObject.activeSelf);
        scene.Run("wait 1");
        Assert.False(onDesert.gameObject.activeSelf);
        // With mapBuffer.dirt cleared and the level reloaded, a burst still gives the same tiles.
        scene.manager.mapBuffer.dirt = null;
        scene.Run("key R");
        scene.Run("wait 3.1");
        Bubble(scene, 3, 0, life: 0.01f);
        scene.Run("wait 0.1");
        Assert.Equal((Block.Tree, Block.GreenTown), (At(scene, 4, 0), At(scene, 2, 0)));
    }

    [Fact]
    public void ClearingTheLevelLoadsTheNextUntilTheLast()
    {
        // Greening the only desert tile clears level A, but B loads only between 1.9 s and 2.1 s
        // later.
        var scene = Started("level A\neconomy 0\nWSd\nlevel B\neconomy 0\nS\n");
        var m = scene.manager;
        Bubble(scene, 1, 0, life: 0.01f);
        scene.Run("wait 1.9");
        Assert.Equal("A", m.levelName.text);
        scene.Run("wait 0.2");
        Assert.Equal("B", m.levelName.text);
        scene.Run("wait 3.1");
        // Clearing the last level keeps it loaded.
        Bubble(scene, 0, 0, life: 0.01f);
        scene.Run("wait 5.5");
        Assert.Equal(("B", Block.Grass), (m.levelName.text, At(scene, 0, 0)));
    }

    [Fact]
    public void WinningBurstMovesExactlyOneLevelForward()
    {
        // A burst that clears a level moves on by one index, to 1, even with two levels left.
        var scene = Started("level A\neconomy 0\nSD\nlevel B\neconomy 0\nS\nlevel C\neconomy 0\nS\n");
        Bubble(scene, 0, 0, life: 0.01f);
        scene.Run("wait 2.1");
        Assert.Equal((1, "B"), (scene.manager.curLevIdx, scene.manager.levelName.text));
    }

    /// <summary>
    /// The accelerator at (2,0) is aimed towards (2,2), so a bubble reaching it along +x is sent
    /// off in -z.
    /// </summary>
    [Fact]
    public void AnAcceleratorRelaunchesBubblesAlongItsAim()
    {
        var scene = Started("level A\neconomy 5\nWWW\nWWW\nWWW\n");
        scene.Run("select 2");
        scene.Run("click 2 0");
        scene.Run("drag 2 0 2 2");
        var bubble = Bubble(scene, 0, 0, new Vector3(10, 0, 0));
        scene.Run("wait 0.5");
        Assert.Equal(2, bubble.transform.position.x, 1);
        Assert.True(bubble.transform.position.z < -1);
        Near(new Vector3(0, 0, -1), bubble.velUnit._impulseVeclocity.normalized);
    }

    [Fact]
    public void AJumperCarriesBubblesOverMountains()
    {
        // Only the row that passes the jumper stays valid over the mountain.
        var scene = Started("level A\neconomy 5\nWWWMWW\nWWWMWW\n");
        scene.Run("select 3");
        scene.Run("click 1 0");
        var jumping = Bubble(scene, 0, 0, new Vector3(10, 0, 0));
        var plain = Bubble(scene, 0, 1, new Vector3(10, 0, 0));
        scene.Run("wait 0.8");
        Assert.Equal((Block.Mountain, true, false), (jumping.onBlock, jumping.valid, plain.valid));
    }

    [Fact]
    public void ABursterPullsABubbleInAndBurstsTheWidePattern()
    {
        // The burster at the centre of a 5x5 desert leaves only the 4 corners, the 21-cell pattern
        // of radius 3.
        var scene = Started("level A\neconomy 5\nSSSSS\nSSSSS\nSSSSS\nSSSSS\nSSSSS\n");
        scene.Run("select 4");
        scene.Run("click 2 2");
        Bubble(scene, 0, 2, new Vector3(10, 0, 0));
        scene.Run("wait 0.8");
        Assert.Equal("4", scene.manager.remainDesertText.text);
        Assert.Equal(new[] { Block.Desert, Block.Desert, Block.Desert, Block.Desert }, new[] { At(scene, 0, 0), At(scene, 4, 0), At(scene, 0, 4), At(scene, 4, 4) });
    }

    [Fact]
    public void WindBlowsFromHighToLowUntilAMountainAndPushesBubbles()
    {
        // Under "wind", H marks high and L low; in the second row the mountain at column 2 cuts
        // the wind off short.
        var scene = Started("level A\neconomy 0\nWWWWW\nWWMWW\nWWWWW\nwind\nH...L\nH....\n");
        scene.Run("wait 0.1");
        var slots = scene.manager.winds.Select(w => w.GetComponent<Wind_Height>().winds.Single()).ToList();
        // The first slot spans 4 tiles, from column 0 to column 4.
        Assert.Equal(4, slots[0].transform.localScale.x, 2);
        Near(new Vector3(7, 0, 0), slots[0].wind);
        Assert.Equal(1.546f, slots[1].transform.localScale.x, 2);
        var bubble = Bubble(scene, 2, 0);
        scene.Run("wait 0.5");
        Assert.True(bubble.transform.position.x > 2.5f);
    }

    [Fact]
    public void PanningMovesTheCameraTargetWithinReach()
    {
        var scene = Started("level A\neconomy 0\nWWW\nWWW\nWWW\n");
        var target = scene.manager.camTarget;
        // With panning off, the mouse does not move the target.
        scene.Run("mouse 20 1");
        scene.Run("wait 1");
        Near(new Vector3(1.5f, 0, -1.5f), target.position);
        scene.Run("pan on");
        scene.Run("wait 1");
        // With panning on, the target moves exactly 1 unit from the map centre, towards +x.
        Assert.Equal(1, Vector3.Distance(target.position, new Vector3(1.5f, 0, -1.5f)), 3);
        Assert.True(target.position.x > 2.4f);
        scene.Run("pan off");
        var stopped = target.position;
        scene.Run("mouse -20 1");
        scene.Run("wait 1");
        Assert.Equal(stopped, target.position);
    }

    [Fact]
    public void TheCameraRigFollowsLeadsHoldsAndShakes()
    {
        var scene = new GameScene("level A\neconomy 0\nW\n");
        var cam = scene.cameraCtrl;
        cam.target.position = new Vector3(4, 0, 0);
        // The rig sits at the target plus (0, 10, -10).
        scene.Run("wait 2");
        Near(new Vector3(4, 10, -10), cam.theCameraRoot.position);
        cam.foreSeeTarget.position = new Vector3(40, 0, 0);
        cam.ChangeCameraState(CameraState.FollowForeSee);
        scene.Run("wait 2");
        // FollowForeSee leans only part of the way towards the lookahead point: x 6, not 40.
        Near(new Vector3(6, 10, -10), cam.theCameraRoot.position);
        cam.ChangeCameraState(CameraState.Freeze);
        // While frozen, AddCameraPos moves the rig by the given offset.
        cam.AddCameraPos(new Vector3(0, 5, 0));
        scene.Run("wait 1");
        Near(new Vector3(6, 15, -10), cam.theCameraRoot.position);
        cam.ChangeCameraState(CameraState.FollowForeSee);
        cam.target.position = new Vector3(4, 0, 0);
        cam.DoShake(3, 0.5f);
        scene.Run("wait 0.1");
        Assert.True((cam.theCameraRoot.position - new Vector3(6, 10, -10)).magnitude > 0.01f);
        scene.Run("wait 0.5");
        // A 0.5 s shake is over 0.6 s later.
        Assert.False(cam.shakeOn);
    }

    [Fact]
    public void MusicPicksAnotherClipWhenOneEnds()
    {
        var scene = new GameScene("level A\neconomy 0\nW\n");
        var player = scene.music.player;
        // 4410 samples at 44100 Hz last 0.1 s, so playing at 0.22 s means a new clip was started.
        scene.music.clips = new[] { AudioClip.Create("Short", 4410, 1, 44100, false) };
        scene.Run("wait 0.02");
        Assert.True(player.isPlaying);
        scene.Run("wait 0.2");
        Assert.True(player.isPlaying);
    }
}
