// Stand-in for Odin Inspector's SerializedScriptableObject: a plain ScriptableObject, since
// nothing here is serialized.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedScriptableObject : ScriptableObject { }
}
