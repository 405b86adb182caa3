/*
 * Asset holding the ordered list of levels, which MGameManager reads by index, starting from entry
 * 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace mGame
{
    [CreateAssetMenu(fileName = "LevelList", menuName = "Level/LevelList")]

    public class LevelListSO : ScriptableObject
    {
        public List<LevelSO> levelList;
    }
}
