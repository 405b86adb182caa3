/*
 * Declares generate, pre-animation, generator lookup and int position members for implementers.
 */
using UnityEngine;

namespace IHandlers
{
    public interface IMonGen
    {
        void IMonsterGenerate(GameObject theMonster);
        void IPreAnimation();
        GameObject GetGenerater();
        int IDoorPos();

    }
}
