/*
 * Central singleton that runs the level loop. It loads a level asset into the shared MapSO grid,
 * spawns pooled block and wind objects, and keeps per-type block counts. It also lets the player
 * place and remove buildings with the mouse, paid for from an economy. Bubbles convert cells
 * through DoBubbleBlow or ChangeBlockByType, and each conversion pays a reward, updates the counts
 * and checks for a win, which loads the next level after a tween delay. Update handles mouse
 * raycasting and input, and FixedUpdate drives the camera drift and timed returns to the pool.
 * levelEnable gates every block change.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using TMPro;
using DG.Tweening;
using UnityEngine.VFX;

namespace mGame
{
    public class MGameManager : MonoBehaviour
    {
        public static MGameManager Instance { get; private set; }
        /// <summary>
        /// The first manager to wake becomes the instance, and any later one destroys its own
        /// GameObject. Other components read mousePos and call the block methods through Instance.
        /// </summary>
        public void SetInstance()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Awake()
        {
            SetInstance();
        }

#region  Fields
#region  Bubble Link Info
        /// <summary>
        /// Cell offsets per blast radius for DoBubbleBlow. r0 is the centre alone, r1 adds the four
        /// orthogonal neighbours (5 cells), r2 is the full 3x3 square (9 cells), and r3 is the 5x5
        /// square without its four corners (21 cells).
        /// </summary>
        private List<Vector2Int> r0 = new List<Vector2Int> { Vector2Int.zero };
        private List<Vector2Int> r1 = new List<Vector2Int> { Vector2Int.zero, Vector2Int.left, Vector2Int.right, Vector2Int.up, Vector2Int.down };
        private List<Vector2Int> r2 = new List<Vector2Int>
        { Vector2Int.zero,
        new Vector2Int(-1,-1),
        new Vector2Int(-1,0),
        new Vector2Int(-1,1),
        new Vector2Int(0,-1),
        new Vector2Int(0,1),
        new Vector2Int(1,-1),
        new Vector2Int(1,0),
        new Vector2Int(1,1)
         };
        private List<Vector2Int> r3 = new List<Vector2Int>
        {
               new Vector2Int(-2,-1),
               new Vector2Int(-2,0),
               new Vector2Int(-2,1),
               new Vector2Int(-1,-2),
               new Vector2Int(-1,-1),
               new Vector2Int(-1,0),
               new Vector2Int(-1,1),
               new Vector2Int(-1,2),
               new Vector2Int(0,-2),
               new Vector2Int(0,-1),
               new Vector2Int(0,0),
               new Vector2Int(0,1),
               new Vector2Int(0,2),
               new Vector2Int(1,-2),
               new Vector2Int(1,-1),
               new Vector2Int(1,0),
               new Vector2Int(1,1),
               new Vector2Int(1,2),
               new Vector2Int(2,-1),
               new Vector2Int(2,0),
               new Vector2Int(2,1)
        };

        /// <summary>
        /// Live number of cells per block type. CheckSuccess treats a missing key the same as a
        /// count of zero.
        /// </summary>
        public SerializedDictionary<Block, int> blockCount = new SerializedDictionary<Block, int>();

        public int economy;
        /// <summary>
        /// Compared against BuildingType values. A value that matches none of them selects no
        /// building, so DoBuild does nothing.
        /// </summary>
        public int isSelecting = 0;
        public Vector3 mousePos;
        /// <summary>
        /// Indexed by the same value as isSelecting. GetCost returns 0 for any index outside the
        /// array.
        /// </summary>
        public int[] costs;
        private Ray mouseRay;
        private RaycastHit mouseHit;
        /// <summary>
        /// Buildings keyed by grid cell, storing the cost paid so DoRemove can refund exactly that.
        /// There is at most one building per cell.
        /// </summary>
        public Dictionary<Vector2Int, BuildSlot> buildings = new Dictionary<Vector2Int, BuildSlot>();
        public struct BuildSlot
        {
            public GameObject build;
            public int cost;
        }

        [System.Serializable]
        public struct RecycleSlot
        {
            public float recycleTime;
            public GameObject go;
        }

        /// <summary>
        /// Used when nothing is selected: the tip then lists no block types, and Contains finds
        /// nothing, so no build passes the check.
        /// </summary>
        private List<Block> bubbleEmpty = new List<Block>();
        //BubbleGenerater
        public GameObject bubbleGenerater;
        /// <summary>
        /// Block types each building may stand on; DoBuild checks the target cell against the list
        /// for the current selection. The generator is allowed only on water.
        /// </summary>
        private List<Block> bubbleGenType = new List<Block>()
        {
                Block.Water,
        };
        //BubbleTransmiter
        public GameObject bubbleTranmitter;
        private List<Block> bubbleTransType = new List<Block>()
        {
                Block.Desert,
                Block.Grass,
                Block.Water,
        };
        public GameObject bubbleJumper;
        private List<Block> bubbleJumperType = new List<Block>()
        {
            Block.Desert,
            Block.Grass,
            Block.Water,
        };
        public GameObject bubbleBurster;
        private List<Block> bubbleBursterType = new List<Block>()
        {
            Block.Desert,
            Block.Grass,
            Block.Water,
        };

        /// <summary>
        /// Economy gained when a cell turns into the key type. Types without an entry give nothing.
        /// </summary>
        public SerializedDictionary<Block, int> transAward = new SerializedDictionary<Block, int>();

        public TextMeshProUGUI selectedTip;
        public TextMeshProUGUI selectedCost;
        public TextMeshProUGUI canBuildTip;
        public TextMeshProUGUI economyTip;

        public Transform mapRoot;
        /// <summary>
        /// Sum of fixed time steps, used as the clock for recycle deadlines.
        /// </summary>
        public float runTime = 0;
        /// <summary>
        /// Pending returns to the pool, in the order they were added. DoRecycle looks only at the
        /// front entry, so an entry with a shorter delay waits behind an earlier one with a longer
        /// delay.
        /// </summary>
        public List<RecycleSlot> recycles = new List<RecycleSlot>();

        public Vector3 centerPos;
        public bool enableCamMove = false;
        /// <summary>
        /// Radius around centerPos within which the camera target may drift, set per level to half
        /// the larger map side.
        /// </summary>
        public float camValidDis = 0;
        public float camMoveSpeed = 3;

        public Transform camTarget;
        #endregion

        #region Level Releated
        public LevelListSO levelList;
        public int curLevIdx = 0;
        public LevelSO currentLevel;
        public MapSO mapBuffer;
        public float levelSwitchTime = 2;
        public float levelStartFreeze = 3; //Let camera show a little time

        public bool levelEnable = false;
        public VisualEffect onSuccessVFX;
        public AudioClip onChange;
        public AudioClip onSuccess;
        public AudioSource mAudio;

        public List<GameObject> blockBuffer = new List<GameObject>();
        /// <summary>
        /// Spawned block object per occupied cell. Cells whose type has no prefab have no entry.
        /// </summary>
        public Dictionary<Vector2Int, GameObject> mapBlocks = new Dictionary<Vector2Int, GameObject>();
        public GameObject windHeight;
        public List<GameObject> winds = new();
        /// <summary>
        /// World positions (x, 0, -y) of the current level's wind cells. Each wind object spawned
        /// at a highPre position is given the whole lowPre list.
        /// </summary>
        public List<Vector3> highPre = new();
        public List<Vector3> lowPre = new();

        public TextMeshProUGUI remainDesertText;
        public TextMeshProUGUI levelName;
        #endregion

        #region UI
            /// <summary>
            /// Set by the first key press. Until then no level is loaded.
            /// </summary>
            public bool startYet = false;
            public Transform UIRoot;
            public float uiLerp = 3f;
        #endregion

        //Summon From Bubble Event
        public void DoBubbleBlow(Vector3 pos, Block oldB, Block newB, int radiu = 1)
        {
            // Any radius outside 0 to 3 falls back to the centre cell alone.
            List<Vector2Int> dirBundle = radiu switch
            {
                0 => r0,
                1 => r1,
                2 => r2,
                3 => r3,
                _ => r0
            };
            var idx = Convert(pos);
            for (int i = 0; i < dirBundle.Count; i++)
            {
                // Each offset cell goes through ChangeBlockByType, which converts it only if it
                // currently holds oldB.
                ChangeBlockByType(idx + dirBundle[i], oldB, newB);
            }
        }

        public Vector2Int Convert(Vector3 pos)
        {
            // Inverse of the block placement at (x, 0, -y). For example, world (3.4, 0, -2.6)
            // rounds to cell (3, 3).
            return new Vector2Int(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(-pos.z));
        }

        public void ResetCount()
        {
            blockCount.Clear();
        }

        /// <summary>
        /// Writes through this property refresh the economy label; direct writes to the economy
        /// field do not.
        /// </summary>
        public int Economy
        {
            get => economy;
            set
            {
                economy = value;
                economyTip.text = economy.ToString();
            }
        }
#endregion
        public void SetSelect(int idx)
        {
            isSelecting = idx;

            selectedTip.text = isSelecting switch
            {
                (int)BuildingType.BubbleGenerater => "Bubble Generator",
                (int)BuildingType.BubbleTranmitter => "Bubble Accelerator",
                (int)BuildingType.BubbleJumper => "Bubble Jumper",
                (int)BuildingType.BubbleBurster => "Bubble Burster",
                _ => "None"
            };
            var list = isSelecting switch
            {
                (int)BuildingType.BubbleGenerater => bubbleGenType,
                (int)BuildingType.BubbleTranmitter => bubbleTransType,
                (int)BuildingType.BubbleJumper => bubbleJumperType,
                (int)BuildingType.BubbleBurster => bubbleBursterType,
                _ => bubbleEmpty
            };
            // Lists each allowed block type on its own line, so the generator shows "Valid On",
            // then "Water".
            var validOnText = "Valid On\n";
            for (int i = 0; i < list.Count; i++)
            {
                validOnText += list[i].ToString() + "\n";
            }
            canBuildTip.text = validOnText;

            // Shows no cost line when idx is 0 or below.
            selectedCost.text = idx > 0 ? "Cost:\t" + GetCost(idx) : string.Empty;
        }

        public int GetCost(int idx)
        {
            // Any index outside the array, negative ones included, costs nothing.
            if (idx < 0 || idx >= costs.Length)
            {
                return 0;
            }
            return costs[idx];
        }

        protected void UpdateMouse()
        {
            mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Only colliders on the "Mouse" layer within 300 units are hit, trigger colliders
            // included.
            Physics.Raycast(mouseRay, out mouseHit, 300, 1 << LayerMask.NameToLayer("Mouse"), QueryTriggerInteraction.Collide);
            mousePos = mouseHit.point;
            // The hit point is flattened to y = 0 and used as the ground-plane cursor for
            // building, aiming and camera drift.
            mousePos.y = 0;
        }

        protected void DoAward(Block bt)
        {
            if (transAward.TryGetValue(bt, out var reward))
            {
                // Goes through Economy so the label updates. The change sound plays only when the
                // type has a reward.
                Economy += reward;
                mAudio.PlayOneShot(onChange);
            }
        }

        public void DoBuild(Vector3 pos)
        {
            // Snaps the click to the nearest cell centre before any check, so every later lookup
            // uses whole-number coordinates.
            pos.x = Mathf.RoundToInt(pos.x);
            pos.y = 0;
            pos.z = Mathf.RoundToInt(pos.z);

            if (NotInMap(Convert(pos)))
            {
                return;
            }

            var go = isSelecting switch
            {
                (int)BuildingType.BubbleGenerater => bubbleGenerater,
                (int)BuildingType.BubbleTranmitter => bubbleTranmitter,
                (int)BuildingType.BubbleJumper => bubbleJumper,
                (int)BuildingType.BubbleBurster => bubbleBurster,
                _ => null
            };

            var list = isSelecting switch
            {
                (int)BuildingType.BubbleGenerater => bubbleGenType,
                (int)BuildingType.BubbleTranmitter => bubbleTransType,
                (int)BuildingType.BubbleJumper => bubbleJumperType,
                (int)BuildingType.BubbleBurster => bubbleBursterType,
                _ => bubbleEmpty
            };

            if (go == null)
            {
                return;
            }

            var idx = Convert(pos);

            // The cell must hold one of the block types allowed for the selected building.
            if (!list.Contains(GetBlock(idx)))
            {
                return;
            }

            if (buildings.ContainsKey(idx))
            {
                return;
            }

            var cost = GetCost(isSelecting);
            // Economy must cover the full cost; with 5 economy and a cost of 8, for example, the
            // click does nothing.
            if (economy < cost)
            {
                return;
            }
            Economy -= cost;

            // The pooled instance replaces the prefab reference, so the slot keeps the live object
            // that DoRemove will later disable.
            go = ObjectPool.Instance.GetObject(go, pos);
            buildings.Add(idx, new BuildSlot { build = go, cost = cost });
        }
        public void DoRemove(Vector3 pos)
        {
            pos.x = Mathf.RoundToInt(pos.x);
            pos.y = 0;
            pos.z = Mathf.RoundToInt(pos.z);

            var idx = Convert(pos);
            if (NotInMap(idx))
            {
                return;
            }
            if (!buildings.TryGetValue(idx, out var build))
            {
                return;
            }
            // Refunds exactly what was paid at build time, taken from the slot rather than from
            // costs.
            Economy += build.cost;
            // Calls the building's BlockBase.OnDisable, then drops the entry so the cell can take
            // a new building.
            build.build.GetComponent<BlockBase>().OnDisable();
            buildings.Remove(idx);
        }

        public void CheckSuccess()
        {
            // The level is won when no desert and no dry town remain. A missing key counts as
            // none, so a level that never had either is won as soon as this runs.
            if (!blockCount.ContainsKey(Block.Desert) || blockCount[Block.Desert] == 0)
            {
                if (!blockCount.ContainsKey(Block.DryTown) || blockCount[Block.DryTown] == 0)
                {
                    GoNextLevel();
                }
            }
        }
        public void GoNextLevel()
        {
            // Blocks changes from the moment the level is won, so the rest of a burst or another
            // bubble cannot win it again; LoadLevel's start freeze lifts the block.
            levelEnable = false;
            // The index advances before the bounds check. After the last level it stays past the
            // end and nothing more loads, but the effect and the sound still play.
            curLevIdx++;
            onSuccessVFX.Play();
            mAudio.PlayOneShot(onSuccess);
            if (curLevIdx >= levelList.levelList.Count)
            {
                return;
            }
            currentLevel = levelList.levelList[curLevIdx];
            // Tweens the manager's own transform to its local origin. Since the manager sits
            // there, this acts as a delay of levelSwitchTime seconds before the next load.
            transform.DOLocalMove(Vector3.zero, levelSwitchTime)
                .OnComplete(() => { LoadLevel(currentLevel); });
        }
        public void LoadLevel(LevelSO level)
        {
            // Disables block changes first, so nothing edits the grid while it is being rebuilt.
            levelEnable = false;
            currentLevel = level;
            var szMap = level.mapSize;
            mapBuffer.mapSize = szMap;
            // The shared grid is reallocated on every load, so each cell holds the enum's default
            // value until GenBlock writes it.
            mapBuffer.mapData = new Block[szMap.x, szMap.y];
            // Set through the property so the economy label shows the level's starting value.
            Economy = level.initEconomy;
            levelName.text = level.levelName;
            //Clear Map
            ClearMap();

            highPre.Clear();
            lowPre.Clear();
            //Load Level
            for (int i = 0; i < szMap.x; i++)
            {
                for (int j = 0; j < szMap.y; j++)
                {
                    // level.map and level.mapWind must each be at least mapSize in both
                    // dimensions, since they are read as [i, j] over that range.
                    var blockType = level.map[i, j];
                    if (blockType != Block.None)
                    {
                        // Wind cells are recorded only where a block object was actually spawned.
                        if (GenBlock(new Vector2Int(i, j), blockType))
                        {
                            blockCount.TryAdd(blockType, 0);
                            if (level.mapWind[i, j] == Wind.Height)
                            {
                                highPre.Add(new Vector3(i, 0, -j));
                            }
                            if (level.mapWind[i, j] == Wind.Low)
                            {
                                lowPre.Add(new Vector3(i, 0, -j));
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < highPre.Count; i++)
            {
                // Each high-pressure cell gets a pooled wind object that is initialised with every
                // low-pressure position.
                var wd = ObjectPool.Instance.GetObject(windHeight, highPre[i]).GetComponent<Wind_Height>();
                wd.DoInit(lowPre);
                winds.Add(wd.gameObject);
            }

            // A 6x4 map, for example, centres at (3, 0, -2) with a camera range of 3. The integer
            // division means a 5-wide map gets a range of 2.
            centerPos = new Vector3(szMap.x / 2f, 0, -szMap.y / 2f);
            camValidDis = Mathf.Max(szMap.x, szMap.y) / 2;
            camTarget.position = centerPos;
            // After levelStartFreeze seconds, changes are enabled and success is checked once, so
            // a level with no desert or dry town advances straight away.
            transform.DOLocalMove(Vector3.zero, levelStartFreeze)
                .OnComplete(() => { levelEnable = true; CheckSuccess(); });
        }
        public void ClearMap()
        {
            // Buildings, blocks and winds each get BlockBase.OnDisable before their collections
            // are cleared, and the counts reset last.
            foreach (var item in buildings)
            {
                item.Value.build.GetComponent<BlockBase>().OnDisable();
            }
            buildings.Clear();

            foreach (var item in mapBlocks)
            {
                item.Value.GetComponent<BlockBase>().OnDisable();
            }
            mapBlocks.Clear();
            blockBuffer.Clear();

            foreach (var item in winds)
            {
                item.GetComponent<BlockBase>().OnDisable();
            }
            winds.Clear();

            ResetCount();
        }

        public Block GetBlock(Vector2Int pos)
        {
            // Returns None for positions off the map instead of the clamped edge cell that
            // MapSO.GetBlock would return.
            if (pos.x < 0 || pos.x >= mapBuffer.mapSize.x || pos.y < 0 || pos.y >= mapBuffer.mapSize.y)
            {
                return Block.None;
            }
            return mapBuffer.GetBlock(pos);
        }

        public bool GenBlock(Vector2Int idx, Block type)
        {
            // The grid is written even when the type has no prefab. Such a cell keeps its type but
            // has no object and is not counted.
            mapBuffer.mapData[idx.x, idx.y] = type;
            var target = mapBuffer.GetBlockPrefab(type);
            if (target == null)
            {
                return false;
            }

            // The object is placed at (x, 0, -y) under mapRoot. Dictionary.Add throws if the cell
            // already has an entry, which is why ChangeBlock removes first and LoadLevel clears
            // first.
            target = ObjectPool.Instance.GetObject(target, new Vector3(idx.x, 0, -idx.y));
            blockBuffer.Add(target);
            target.transform.SetParent(mapRoot);
            mapBlocks.Add(idx, target);

            // Creates the counter at zero the first time a type is seen, then counts this cell.
            blockCount.TryAdd(type, 0);
            blockCount[type]++;

            // Refreshes the remaining-desert label after every spawn.
            ShowLevelInfo();
            return true;
        }

        public bool RemoveBlock(Vector2Int idx)
        {
            if (mapBlocks.ContainsKey(idx))
            {
                mapBlocks[idx].GetComponent<BlockBase>().OnDisable();
                // Removes the object from both trackers, but leaves its count for the caller to
                // adjust.
                blockBuffer.Remove(mapBlocks[idx]);
                mapBlocks.Remove(idx);
                return true;
            }
            return false;
        }

        public void ChangeBlock(Vector2Int pos, Block newB)
        {
            if (NotInMap(pos))
            {
                return;
            }
            // Remove, then regenerate. The old object is removed even if the new type has no
            // prefab, which leaves the cell without an object.
            RemoveBlock(pos);
            GenBlock(pos, newB);
        }

        public void ChangeBlockByType(Vector3 pos, Block oldB, Block newB)
        {
            // World-position overload: converts the position to a cell and delegates.
            ChangeBlockByType(Convert(pos), oldB, newB);
        }

        public void ChangeBlockByType(Vector2Int pos, Block oldB, Block newB)
        {
            // Ignored during level loading, the start freeze and once the level is won.
            if (!levelEnable)
            {
                return;
            }
            if (GetBlock(pos) == oldB)
            {
                // The old type is decremented here, and GenBlock increments the new type, so the
                // totals stay balanced. A type with no prefab was never counted.
                if (blockCount.ContainsKey(oldB))
                {
                    blockCount[oldB]--;
                }
                // The award is for the new type and is paid before the cell is rebuilt.
                DoAward(newB);
                ChangeBlock(pos, newB);
                // Runs after every change, so the level can end in the middle of a burst pattern;
                // the rest of that pattern then changes nothing.
                CheckSuccess();
            }
        }

        public bool NotInMap(Vector2Int pos)
        {
            // Uses the same bounds as GetBlock: x below mapSize.x and y below mapSize.y, both
            // non-negative.
            return pos.x < 0 || pos.x >= mapBuffer.mapSize.x || pos.y < 0 || pos.y >= mapBuffer.mapSize.y;
        }
        public void ShowLevelInfo()
        {
            // Leaves the label unchanged on levels that never counted any desert.
            if (!blockCount.TryGetValue(Block.Desert, out var count))
            {
                return;
            }
            remainDesertText.text = count.ToString();
        }
        protected void DoCamMove()
        {
            if (!enableCamMove)
            {
                return;
            }
            var nxt = camTarget.position;
            var dir = (mousePos - nxt).normalized;
            // Moves the camera target toward the mouse at camMoveSpeed units per second of fixed
            // time, kept on the ground plane.
            nxt += camMoveSpeed * Time.fixedDeltaTime * dir;
            nxt.y = 0;
            // Pulls the target back onto the circle of radius camValidDis. With centre (3, 0, -2)
            // and range 3, for example, a point at (7, 0, -2) becomes (6, 0, -2).
            if (Vector3.Distance(nxt, centerPos) > camValidDis)
            {
                var valid = nxt - centerPos;
                nxt = centerPos + valid.normalized * camValidDis;
            }
            camTarget.position = nxt;
        }

        public void AddRecycle(GameObject go, float delay = 1)
        {
            // The deadline is measured on runTime, so the delay counts fixed-time seconds from
            // now.
            RecycleSlot slot = new()
            {
                recycleTime = runTime + delay,
                go = go
            };
            recycles.Add(slot);
        }
        protected void DoRecycle()
        {
            while (recycles.Count > 0)
            {
                // An entry is due only once runTime has strictly passed its recycleTime. The first
                // entry not yet due stops the loop.
                if (recycles[0].recycleTime >= runTime)
                {
                    break;
                }
                ObjectPool.Instance.PushObject(recycles[0].go);
                recycles.RemoveAt(0);
            }
        }

        private void DoStart()
        {
            // Runs only once per session: the UI slides in while the first level loads.
            if (startYet)
            {
                return;
            }
            startYet = true;
            UIRoot.DOLocalMoveY(0, uiLerp)
                .SetEase(Ease.InOutCubic);
            currentLevel = levelList.levelList[0];
            LoadLevel(currentLevel);
        }

        private void Update()
        {
            // Raycasts the mouse every frame before the build and remove clicks read mousePos.
            UpdateMouse();
            if (!startYet && Input.anyKeyDown)
            {
                DoStart();
            }
            if (Input.GetMouseButtonDown(0))
            {
                DoBuild(mousePos);
            }
            if (Input.GetMouseButtonDown(1))
            {
                DoRemove(mousePos);
            }

            if (Input.GetKeyDown(KeyCode.R))
            {
                // Reloads the level from its asset: buildings are cleared, and the economy goes
                // back to the level's starting value.
                if (currentLevel)
                {
                    LoadLevel(currentLevel);
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }
        }

        private void FixedUpdate()
        {
            // runTime advances only here, so recycle delays are measured in fixed time.
            runTime += Time.fixedDeltaTime;
            DoCamMove();
            DoRecycle();
        }
    }
}
