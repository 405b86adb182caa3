/*
 * Spawns a pooled bubble at genPos every genGap seconds of fixed time and launches it flat along a
 * direction the player sets by dragging the mouse over this object. A sound plays for each bubble.
 * The drag handler only updates initBubbleDir and the visual rotation, and each later spawn reads
 * that direction.
 */
using UnityEngine;

namespace mGame
{
    public class BubbleSpawner : MonoBehaviour
    {
        public Transform genPos;
        public Rotater genDir;
        public AudioSource mAudio;

        public GameObject bubblePrefab;
        public Vector3 initBubbleDir;
        public float initBubble;

        public float cooling;
        public float genGap = 1;
        public float initBubblePower = 10;

        public void OnEnable()
        {
            // Restarting the countdown here means the first bubble appears a full genGap after the
            // spawner is enabled, not at once.
            cooling = genGap;
        }

        private void OnMouseDrag()
        {
            initBubbleDir = MGameManager.Instance.mousePos - transform.position;
            // Zeroing y keeps the launch direction on the ground plane. Until the first drag, the
            // direction set in the inspector is used.
            initBubbleDir.y = 0;
            genDir.DoRotate(initBubbleDir);
        }

        private void FixedUpdate()
        {
            cooling -= Time.fixedDeltaTime;
            if (cooling <= 0)
            {
                cooling = genGap;
                Bubble bubble = ObjectPool.Instance
                        .GetObject(bubblePrefab, genPos.position)
                        .GetComponent<Bubble>();
                bubble.DoInit(initBubble);
                // Normalizing makes the launch speed equal initBubblePower however far the mouse
                // was dragged. A zero direction normalizes to zero and gives no push.
                bubble.velUnit.SetImpulseVelocityOverWrite(initBubbleDir.normalized * initBubblePower);
                mAudio.Play();
            }
        }
    }
}
