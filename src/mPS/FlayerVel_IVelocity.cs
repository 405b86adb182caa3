/*
 * Lets another GameObject answer IVelocity queries with a referenced movement unit's output
 * velocity and mass; InputDampSet pairs an object with a rate.
 */
using UnityEngine;
using IHandlers;
namespace mPS
{
    public class InputDampSet
    {
        public GameObject mObj;
        public float Rate = 1;
    }
    public class FlayerVel_IVelocity : MonoBehaviour, IVelocity
    {
        public FlayerVelUnit velUnit;
        public float getOtherMass()
        {
            return velUnit._phyMass;
        }

        public Vector3 getOtherVelocity()
        {
            return velUnit._outputVelocity;
        }

    }
}
