/*
 * Animates a block's visual child rising from exitHeight to rest when enabled, and sinking back
 * when disabled. Once the sink finishes, the block returns to the object pool.
 */
using DG.Tweening;
using UnityEngine;

namespace mGame
{
    public class BlockBase : MonoBehaviour
    {
        public float exitHeight = -2f;
        public float lerpTime = 1f;
        public Transform blockPerform;
        public virtual void OnEnable()
        {
            // Killing any running tween first keeps the rise and the sink from fighting when a
            // block is toggled quickly.
            blockPerform.DOKill();
            blockPerform.localPosition = new Vector3(0, exitHeight, 0);
            blockPerform.DOLocalMoveY(0, lerpTime).SetEase(Ease.OutCubic);
        }



        public virtual void OnDisable()
        {
            blockPerform.DOKill();
            blockPerform.DOLocalMoveY(exitHeight, lerpTime).SetEase(Ease.InCubic).OnComplete(() =>
            {
                ObjectPool.Instance.PushObject(gameObject);
            });
        }
    }
}
