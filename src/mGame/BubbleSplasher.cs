/*
 * When a bubble enters this trigger, it is tweened to resetPos over lerpTime seconds, then its
 * life is set to zero and DoBubbleBoom(3) is called on it.
 */
using UnityEngine;
using mPS;
using DG.Tweening;

namespace mGame
{
    public class BubbleSplasher : MonoBehaviour
    {
        public Transform resetPos;
        public float lerpTime = 0.5f;

        private void OnTriggerEnter(Collider other)
        {
            // Colliders without a Bubble component are ignored.
            if (other.TryGetComponent<Bubble>(out var bb))
            {
                bb.transform.DOMove(resetPos.position, lerpTime)
                    .OnComplete(() =>
                    {
                        bb.life = 0;
                        bb.DoBubbleBoom(3);
                    });
            }
        }
    }
}
