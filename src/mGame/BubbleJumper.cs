/*
 * Trigger volume that starts a jump on any bubble entering it, which lets the bubble cross
 * Mountain blocks without its life being drained at once.
 */
using UnityEngine;

namespace mGame
{
    public class BubbleJumper : MonoBehaviour
    {
        public Transform resetPos;
        public float resetTime = 0.1f;
        void OnTriggerEnter(Collider other)
        {
            if (other.TryGetComponent<Bubble>(out var bub))
            {
                bub.DoJump();
            }
        }
    }
}
