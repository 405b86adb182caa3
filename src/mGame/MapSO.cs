/*
 * Shared map asset that maps each Block type to its prefab and holds the live grid that
 * MGameManager reallocates per level and edits as cells change.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace mGame
{
    [CreateAssetMenu(fileName = "ShareMap", menuName = "Level/ShareMap")]
    public class MapSO : SerializedScriptableObject
    {
        public GameObject grass;
        public GameObject sand;
        public GameObject mountain;
        public GameObject water;
        public GameObject dirt;
        public GameObject tree;
        public GameObject dryTown;
        public GameObject greenTown;
        public Vector2Int mapSize;
        public Block[,] mapData;

        public GameObject GetBlockPrefab(Block block)
        {
            // Block.None and any unlisted value return null, which GenBlock treats as a cell with
            // no object.
            return block switch
            {
                Block.Grass => grass,
                Block.Desert => sand,
                Block.Mountain => mountain,
                Block.Water => water,
                Block.Dirt => dirt,
                Block.Tree => tree,
                Block.DryTown => dryTown,
                Block.GreenTown => greenTown,
                _ => null,
            };
        }

        public Block GetBlock(Vector3 pos)
        {
            // Rows run along negative z, so the row index is -z, matching the (x, 0, -y) placement
            // used by MGameManager.
            return GetBlock(new Vector2(pos.x, -pos.z));
        }

        public Block GetBlock(Vector2 pos)
        {
            var idx = new Vector2Int(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y));
            // Clamping makes any out-of-range position read the nearest edge cell. On a 5x5 map,
            // for example, (-3, 7) reads [0, 4].
            idx.x = Mathf.Clamp(idx.x, 0, mapSize.x - 1);
            idx.y = Mathf.Clamp(idx.y, 0, mapSize.y - 1);

            return mapData[idx.x, idx.y];
        }
    }
}
