/*
 * Catches any object with a FlayerVelUnit that enters the trigger, eases it to resetPos over
 * resetTime, and then overwrites its velocity with transPower along transDir. The player aims
 * transDir by dragging the mouse away from resetPos, and rotater turns the visual to match.
 */
using UnityEngine;
using DG.Tweening;
using mPS;

namespace mGame
{
    public class BubbleTransmitter : MonoBehaviour
    {
        public Transform resetPos;
        public Rotater rotater;
        public float resetTime = 0.1f;
        public float transPower = 10f;
        public Vector3 transDir;

        private void OnTriggerEnter(Collider other)
        {
            if (other.TryGetComponent<FlayerVelUnit>(out var velUnit))
            {
                velUnit.transform
                    .DOMove(resetPos.position, resetTime).SetEase(Ease.OutCubic)
                    .OnComplete(() => {
                        // The velocity is applied only when the tween completes, so it uses
                        // whatever transDir holds at that moment, not when the object entered.
                        velUnit.SetImpulseVelocityOverWrite(transDir.normalized * transPower);
                        }
                    );
            }
        }

        private void OnMouseDrag()
        {
            // Measured from resetPos, not from this transform, and flattened to the ground plane.
            transDir = MGameManager.Instance.mousePos - resetPos.position;
            transDir.y = 0;
            rotater.DoRotate(transDir);
        }
    }
}
