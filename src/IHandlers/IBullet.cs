/*
 * Declares one shoot call taking a sender, a direction and a strength.
 */
using UnityEngine;

namespace IHandlers
{
    public interface IBullet
    {
        void IShoot(GameObject sender,Vector3 direction, float strength);

    }
}
