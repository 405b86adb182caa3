/*
 * Level data asset: name, starting economy, grid size, and per-cell block and wind arrays read as
 * [x, y]. Odin serializes the 2D arrays.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace mGame
{
    [CreateAssetMenu(fileName = "Level", menuName = "Level/LevelSO")]
    public class LevelSO : SerializedScriptableObject
    {
        public string levelName;
        public int initEconomy;
        public Vector2Int mapSize;
        public Block[,] map;
        public Wind[,] mapWind;
    }
}
