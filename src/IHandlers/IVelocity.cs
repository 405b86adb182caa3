/*
 * Lets colliding objects read each other's velocity and mass; the damage rate defaults to 1.
 */
using UnityEngine;

namespace IHandlers {
    //速度
    public interface IVelocity
    {
        Vector3 getOtherVelocity();
        float getOtherMass();
        public virtual float getOtherImpulseDamageRate() { return 1f; }
    }
}
