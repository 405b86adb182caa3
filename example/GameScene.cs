/*
 * Builds in code the objects a Unity scene and its prefabs would hold for the game, reads the
 * levels from text, and drives the game as a console. Run turns one command into input set on the
 * stubbed Input plus a number of EngineLoop frames, and Show prints the state back as text. The
 * constructor wires everything to the one MGameManager it creates, from the tile and building
 * prefabs to the camera rig and UI texts. Frames is static and runs whatever objects exist. Tiles
 * ties letters to Block values by index, for both reading and printing levels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using mGame;
using mGameSystem.mCamera;
using mPS;
using TMPro;
using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// Does the engine's part for the game: builds from code what its scene and prefabs hold, with
/// the levels read from their text, runs frames and turns typed commands into what a player does.
/// </summary>
public class GameScene
{
    /// <summary>
    /// A letter's index here is its Block value: ReadLevels looks letters up with IndexOf and Show
    /// prints Tiles[(int)block], so 'W' at index 2 both reads as and prints (Block)2.
    /// </summary>
    const string Tiles = ".GWDSMTdg";
    /// <summary>
    /// Layer numbers named in the constructor; the mouse catcher goes on MouseLayer and mountain
    /// tiles on WindLayer.
    /// </summary>
    const int MouseLayer = 8, WindLayer = 9;

    public readonly MGameManager manager;
    public readonly CameraCtrl cameraCtrl;
    readonly CamMouseMove panel;
    public readonly MusicPack music;

    public GameScene(string levelsText)
    {
        // Starts from nothing: every object left from an earlier GameScene is destroyed and the
        // pool instance is forgotten before any object of this scene exists.
        EngineLoop.Clear();
        ObjectPool.Instance = null;
        LayerMask.names[MouseLayer] = "Mouse";
        LayerMask.names[WindLayer] = "Wind";

        var game = new GameObject("GameManager");
        manager = game.AddComponent<MGameManager>();
        // Five entries, as many as BuildingType has values, with index 0 costing 0.
        manager.costs = new[] { 0, 10, 5, 5, 5 };
        manager.transAward[Block.Grass] = 1;
        manager.transAward[Block.Tree] = 2;
        manager.transAward[Block.GreenTown] = 5;
        manager.levelList = ReadLevels(levelsText);
        manager.mapBuffer = ScriptableObject.CreateInstance<MapSO>();
        // Each of the eight tile prefabs is made by Tile for its own Block value.
        var map = manager.mapBuffer;
        (map.grass, map.water, map.dirt, map.sand) = (Tile(Block.Grass), Tile(Block.Water), Tile(Block.Dirt), Tile(Block.Desert));
        (map.mountain, map.tree, map.dryTown, map.greenTown) = (Tile(Block.Mountain), Tile(Block.Tree), Tile(Block.DryTown), Tile(Block.GreenTown));
        manager.mapRoot = new GameObject("Map").transform;
        manager.camTarget = new GameObject("CamTarget").transform;
        manager.UIRoot = new GameObject("UI").transform;
        manager.UIRoot.localPosition = new Vector3(0, -200, 0);
        // Text parents under UIRoot, so these must come after UIRoot is set.
        manager.selectedTip = Text("SelectedTip");
        manager.selectedCost = Text("SelectedCost");
        manager.canBuildTip = Text("CanBuildTip");
        manager.economyTip = Text("EconomyTip");
        manager.remainDesertText = Text("RemainDesert");
        manager.levelName = Text("LevelName");
        manager.mAudio = game.AddComponent<AudioSource>();
        manager.onChange = Clip("Change", 0.5f);
        manager.onSuccess = Clip("Success", 2);
        manager.onSuccessVFX = game.AddComponent<VisualEffect>();

        // Bubble prefab: a body with a rigidbody and a solid 0.5-unit box, plus a Visual child
        // that holds its renderer.
        var bubble = Prefab("Bubble").AddComponent<Bubble>();
        bubble.velUnit = bubble.gameObject.AddComponent<FlayerVelUnit>();
        bubble.velUnit._phyTransform = bubble.transform;
        bubble.velUnit._phyRigidbody = bubble.gameObject.AddComponent<Rigidbody>();
        bubble.velUnit._phyCollider = Box(bubble.gameObject, false, new Vector3(0.5f, 0.5f, 0.5f));
        bubble.preformBubble = Child(bubble.gameObject, "Visual");
        bubble.meshRender = bubble.preformBubble.gameObject.AddComponent<MeshRenderer>();
        bubble.bubbleCrap = bubble.gameObject.AddComponent<VisualEffect>();
        bubble.onCrap = bubble.gameObject.AddComponent<AudioSource>();
        bubble.shareData = map;
        bubble.lifeToScale = new AnimationCurve(new Keyframe(0, 0), new Keyframe(4, 1));
        bubble.jumpHeight = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        bubble.jumpTime = 1;

        // Show prints a building as its digit by looking up this prefab name, in the order
        // generator, transmitter, jumper, burster for 1 to 4.
        var generator = Building<BubbleSpawner>("BubbleGenerater");
        generator.genPos = Child(generator.gameObject, "GenPos");
        generator.genDir = Turner(generator.gameObject);
        generator.mAudio = generator.gameObject.AddComponent<AudioSource>();
        generator.initBubble = 4;
        generator.bubblePrefab = bubble.gameObject;
        manager.bubbleGenerater = generator.gameObject;
        var transmitter = Building<BubbleTransmitter>("BubbleTranmitter");
        transmitter.resetPos = Child(transmitter.gameObject, "ResetPos");
        transmitter.rotater = Turner(transmitter.gameObject);
        manager.bubbleTranmitter = transmitter.gameObject;
        var jumper = Building<BubbleJumper>("BubbleJumper");
        jumper.resetPos = Child(jumper.gameObject, "ResetPos");
        manager.bubbleJumper = jumper.gameObject;
        var burster = Building<BubbleSplasher>("BubbleBurster");
        burster.resetPos = Child(burster.gameObject, "ResetPos");
        manager.bubbleBurster = burster.gameObject;

        // The wind slot has no manager field of its own; it is reached through wind.windSlot and
        // has a one-unit trigger box.
        var slot = Prefab("WindSlot").AddComponent<WindSlot>();
        slot.rotater = slot.gameObject.AddComponent<Rotater>();
        slot.rotater.rotater = slot.transform;
        Box(slot.gameObject, true, Vector3.one);
        var wind = Prefab("WindHeight").AddComponent<Wind_Height>();
        wind.vfxRoot = Child(wind.gameObject, "VfxRoot");
        wind.windSlot = slot.gameObject;
        wind.gameObject.AddComponent<BlockBase>().blockPerform = wind.vfxRoot;
        manager.windHeight = wind.gameObject;

        // The rig nests Impulse, then ImpulseRotation, then Camera; the controller follows
        // manager.camTarget from 10 up and 10 back, and Show prints that target.
        var rig = new GameObject("CameraRig");
        cameraCtrl = rig.AddComponent<CameraCtrl>();
        cameraCtrl.theCameraRoot = rig.transform;
        cameraCtrl.theCameraImpRoot = Child(rig, "Impulse");
        cameraCtrl.theCameraImpRot = Child(cameraCtrl.theCameraImpRoot.gameObject, "ImpulseRotation");
        cameraCtrl.theCamera = Child(cameraCtrl.theCameraImpRot.gameObject, "Camera").gameObject.AddComponent<Camera>();
        cameraCtrl.target = manager.camTarget;
        cameraCtrl.foreSeeTarget = new GameObject("ForeSee").transform;
        cameraCtrl.state = CameraState.FollowTarget;
        cameraCtrl.targetOffset = new Vector3(0, 10, -10);
        cameraCtrl.shakeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        panel = Child(manager.UIRoot.gameObject, "CamPanel").gameObject.AddComponent<CamMouseMove>();
        music = new GameObject("Music").AddComponent<MusicPack>();
        music.player = music.gameObject.AddComponent<AudioSource>();
        // Silent clips of 30 and 40 seconds; Show prints the name of the clip the player holds.
        music.clips = new[] { Clip("Rain Song", 30), Clip("River Song", 40) };

        // A trigger box 1000 by 1 by 1000, centred one unit below the object: it spans x and z
        // from -500 to 500 and y from -1.5 to -0.5.
        var mouse = new GameObject("MouseCatcher") { layer = MouseLayer };
        Box(mouse, true, new Vector3(1000, 1, 1000)).center = new Vector3(0, -1, 0);
    }

    /// <summary>
    /// Runs one typed command and returns what it prints.
    /// </summary>
    public string Run(string command)
    {
        // Words split on spaces, with repeated spaces dropped; N parses word i as an int, so a
        // missing word throws IndexOutOfRangeException and a non-number throws FormatException.
        var a = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int N(int i) => int.Parse(a[i]);
        // FirstOrDefault gives null for an empty or all-space line, which prints nothing.
        switch (a.FirstOrDefault())
        {
            case null:
                return "";
            case "key":
                // The key name must match a KeyCode member exactly; the key counts as pressed only
                // for the one frame run here, as EndFrame clears it.
                Input.PressKey(Enum.Parse<KeyCode>(a[1]));
                Frames(1);
                break;
            case "select":
                manager.SetSelect(N(1));
                Frames(1);
                break;
            case "click":
            case "rclick":
                // click holds button 0 and rclick holds button 1 through one frame, so that frame
                // sees the press; the release then takes effect only in the next frame.
                int button = a[0] == "click" ? 0 : 1;
                MoveMouse(N(1), N(2));
                Input.SetMouseButton(button, true);
                Frames(1);
                Input.SetMouseButton(button, false);
                break;
            case "drag":
                // The first frame sees the press at the start cell and picks the dragged object;
                // the mouse then moves to the end cell for two frames with the button still held,
                // and only then is the button released.
                MoveMouse(N(1), N(2));
                Input.SetMouseButton(0, true);
                Frames(1);
                MoveMouse(N(3), N(4));
                Frames(2);
                Input.SetMouseButton(0, false);
                break;
            case "mouse":
                MoveMouse(N(1), N(2));
                Frames(1);
                break;
            case "pan":
                // Any word but on leaves the panel.
                if (a[1] == "on")
                    panel.OnPointerEnter(null);
                else
                    panel.OnPointerExit(null);
                Frames(1);
                break;
            case "wait":
                // Seconds become frames of Time.deltaTime: wait 1 runs 50 frames and wait 0.5 runs
                // 25; the invariant culture reads a dot as the decimal point in any locale.
                Frames((int)Math.Round(float.Parse(a[1], CultureInfo.InvariantCulture) / Time.deltaTime));
                break;
            case "show":
                return Show();
            default:
                return "unknown command: " + command;
        }
        return "";
    }

    public static void Frames(int count)
    {
        // Each frame advances 0.02 s; a count of 0 or below runs none.
        for (int i = 0; i < count; i++)
            EngineLoop.Frame();
    }

    /// <summary>
    /// Cell x of row y lies at world (x, 0, -y), which the screen shows at (x, -y).
    /// </summary>
    static void MoveMouse(float x, float y) => Input.mousePosition = new Vector3(x, -y, 0);

    /// <summary>
    /// The level, money, desert left, selection, camera target, music, and the map as its tile
    /// letters, with 1 to 4 where a building stands and o where a live bubble is.
    /// </summary>
    string Show()
    {
        var m = manager;
        var target = m.camTarget.position;
        // Tabs and line breaks in the UI texts become spaces so each header stays on one line, and
        // ?. prints a text that was never set as empty; the camera's x and z print with at most
        // two decimals, as (3.5, -2).
        var text = new StringBuilder()
            .AppendLine($"level: {m.levelName.text}   economy: {m.economyTip.text}   desert left: {m.remainDesertText.text}")
            .AppendLine($"selected: {m.selectedTip.text}   {m.selectedCost.text?.Replace('\t', ' ')}   {m.canBuildTip.text?.TrimEnd().Replace('\n', ' ')}")
            .AppendLine(FormattableString.Invariant($"camera target: ({target.x:0.##}, {target.z:0.##})   music: {music.player.clip?.name}"));
        // A building prints '1' plus the index of its build's name here: a BubbleJumper is at
        // index 2 and prints '3', and a name not in the list gives -1 and prints '0'.
        var kinds = new[] { m.bubbleGenerater, m.bubbleTranmitter, m.bubbleJumper, m.bubbleBurster }.Select(b => b.name).ToList();
        // Only bubbles whose valid flag is set count, each placed in its cell by manager.Convert;
        // the set folds several bubbles in one cell into a single o.
        var bubbles = UnityEngine.Object.FindObjectsOfType<Bubble>().Where(b => b.valid).Select(b => m.Convert(b.transform.position)).ToHashSet();
        // Rows print from y = 0 downward, one line each, in the order ReadLevels filled them.
        for (int y = 0; y < m.mapBuffer.mapSize.y; y++)
        {
            for (int x = 0; x < m.mapBuffer.mapSize.x; x++)
            {
                var cell = new Vector2Int(x, y);
                // A building hides a bubble, and a bubble hides the tile letter.
                text.Append(m.buildings.TryGetValue(cell, out var slot) ? (char)('1' + kinds.IndexOf(slot.build.name))
                    : bubbles.Contains(cell) ? 'o' : Tiles[(int)m.GetBlock(cell)]);
            }
            text.AppendLine();
        }
        return text.ToString();
    }

    /// <summary>
    /// Each level: "level name", "economy n", a row of tile letters a line, then optionally "wind"
    /// and as many rows of H (high), L (low) and '.'.
    /// </summary>
    static LevelListSO ReadLevels(string text)
    {
        var list = ScriptableObject.CreateInstance<LevelListSO>();
        list.levelList = new List<LevelSO>();
        // Multiline makes ^ match at every line start, so each line beginning with level starts a
        // new part; Skip(1) drops whatever comes before the first.
        foreach (var part in Regex.Split(text, "^level ", RegexOptions.Multiline).Skip(1))
        {
            // Trimming also removes the carriage return of Windows line ends, and blank lines are
            // dropped.
            var lines = part.Split('\n').Select(l => l.Trim()).Where(l => l != "").ToList();
            var rows = lines.Skip(2).TakeWhile(l => l != "wind").ToList();
            // 3 + rows.Count skips the name, the economy line, the rows and the wind line itself;
            // with no wind line this lands past the end and gives no wind rows.
            var winds = lines.Skip(3 + rows.Count).ToList();
            var level = ScriptableObject.CreateInstance<LevelSO>();
            level.levelName = lines[0];
            // Takes the economy line's second word: economy 20 gives 20.
            level.initEconomy = int.Parse(lines[1].Split(' ')[1]);
            // The widest row sets the width; shorter rows leave their last cells at the default
            // Block 0, the '.' letter.
            level.mapSize = new Vector2Int(rows.Max(r => r.Length), rows.Count);
            level.map = new Block[level.mapSize.x, level.mapSize.y];
            level.mapWind = new Wind[level.mapSize.x, level.mapSize.y];
            for (int y = 0; y < rows.Count; y++)
            {
                for (int x = 0; x < rows[y].Length; x++)
                    level.map[x, y] = (Block)Tiles.IndexOf(rows[y][x]);
                // A wind row is read only where one exists for this map row, so rows without one
                // keep the default Wind 0; '.' reads as 0, H as 1 and L as 2.
                for (int x = 0; y < winds.Count && x < winds[y].Length; x++)
                    level.mapWind[x, y] = (Wind)".HL".IndexOf(winds[y][x]);
            }
            list.levelList.Add(level);
        }
        return list;
    }

    /// <summary>
    /// Prefab assets stay inactive; ObjectPool activates their copies.
    /// </summary>
    static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static Transform Child(GameObject parent, string name)
    {
        var child = new GameObject(name).transform;
        child.SetParent(parent.transform);
        return child;
    }

    static BoxCollider Box(GameObject go, bool trigger, Vector3 size)
    {
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = trigger;
        box.size = size;
        return box;
    }

    static Rotater Turner(GameObject go)
    {
        // The Rotater's rotater field is set to a new child named Arrow.
        var rotater = go.AddComponent<Rotater>();
        rotater.rotater = Child(go, "Arrow");
        return rotater;
    }

    static GameObject Tile(Block block)
    {
        // The prefab is named after its Block, such as Mountain; only mountains get WindLayer and
        // a solid one-unit box, and other tiles have no collider.
        var tile = Prefab(block.ToString());
        tile.AddComponent<BlockBase>().blockPerform = Child(tile, "BlockPerform");
        if (block == Block.Mountain)
        {
            tile.layer = WindLayer;
            Box(tile, false, Vector3.one);
        }
        return tile;
    }

    /// <summary>
    /// A building rises like a tile and catches bubbles with a trigger taller than they are, so
    /// the mouse finds it above them.
    /// </summary>
    static T Building<T>(string name) where T : MonoBehaviour, new()
    {
        var go = Prefab(name);
        go.AddComponent<BlockBase>().blockPerform = Child(go, "BlockPerform");
        Box(go, true, new Vector3(1, 2, 1));
        return go.AddComponent<T>();
    }

    /// <summary>
    /// This is an instance method because it parents under manager.UIRoot.
    /// </summary>
    TextMeshProUGUI Text(string name) => Child(manager.UIRoot.gameObject, name).gameObject.AddComponent<TextMeshProUGUI>();

    /// <summary>
    /// Makes a silent mono clip at 44100 Hz: 0.5 s gives 22050 samples and 30 s gives 1323000.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
}
