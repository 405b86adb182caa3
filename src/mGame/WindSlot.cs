/*
 * Each physics step a bubble stays inside this trigger, the fixed wind vector is added to its
 * velocity unit as a field velocity and the bubble's name is logged.
 */
using UnityEngine;
using mPS;

namespace mGame
{
    public class WindSlot : MonoBehaviour
    {
        public Vector3 wind;
        public Rotater rotater;
        public float windPower = 7;

        private void OnTriggerStay(Collider other)
        {
            if (other.TryGetComponent<Bubble>(out var bubble))
            {
                Debug.Log(bubble.name);
                bubble.velUnit.Add_FieldVelocity(wind);
            }
        }
    }
}
