/*
 * Runs a bubble's life each physics step. It drives its movement unit, looks up the block under it
 * from the shared map, and drains life at a rate set by that block. Life is eased into a visual
 * scale through a curve, and the jump timer lifts the visual child. When life drops below zero,
 * the bubble turns invalid, hides, resets its velocity and bursts. The burst asks the game manager
 * to change nearby blocks and to recycle the bubble after one second.
 */
using mPS;
using UnityEngine;
using UnityEngine.VFX;
namespace mGame
{
    public class Bubble : MonoBehaviour
    {
        public MapSO shareData;
        public float initLife = 4;  //持续秒数
        public FlayerVelUnit velUnit;
        public Transform preformBubble;
        public MeshRenderer meshRender;
        public VisualEffect bubbleCrap;
        public AudioSource onCrap;
        public float lifeScaleLerp = 0.1f;

        public AnimationCurve lifeToScale;
        public AnimationCurve jumpHeight;
        public bool valid = true;
        public float curScale = 1;
        public float jumpTime;
        public Block onBlock;
        public float life;
        public float jump;
        public void DoJump()
        {
            jump = jumpTime;
        }
        /// <summary>
        /// Enabling clears all movement layers, so a pooled bubble does not keep its old velocity.
        /// </summary>
        private void OnEnable()
        {
            velUnit.VelAwake();
        }
        /// <summary>
        /// Restores life and visibility when a bubble is reused; a burst leaves it invalid and
        /// hidden.
        /// </summary>
        public void DoInit(float initLife)
        {
            valid = true;
            life = initLife;
            jump = 0;
            meshRender.enabled = true;
            curScale = 1;
            transform.localScale = Vector3.one;
        }
        private void FixedUpdate()
        {
            if (!valid)
                return;
            if (jump > 0)
                jump -= Time.deltaTime;

            velUnit.VelFixedUpdate();
            onBlock = shareData.GetBlock(transform.position);
            // Drain per second by terrain. For example, on Desert with a 0.02 s step, life drops
            // 0.06 per step, so a life of 4 lasts about 1.3 s. Mountain ends a bubble within one
            // step unless it is mid-jump.
            float decay = onBlock switch
            {
                Block.Desert => 3,
                Block.Mountain => jump > 0 ? 1 : 100000,
                Block.Tree => 6,
                _ => 1
            };

            if (life > 0)
            {
                life -= decay * Time.fixedDeltaTime;
            }
            //感官
            curScale = Mathf.Lerp(curScale, lifeToScale.Evaluate(life), lifeScaleLerp);
            // While jump counts down, the curve is sampled at the remaining jump time to set the
            // visual height.
            preformBubble.localPosition = new Vector3(0, jumpHeight.Evaluate(jump), 0);
            preformBubble.localScale = curScale * Vector3.one;
            if (life < 0)
            {
                valid = false;
                meshRender.enabled = false;
                transform.localScale = Vector3.one;
                velUnit.VelAwake();
                DoBubbleBoom();
            }
        }

       public void DoBubbleBoom(int radiu = 1)
        {
            bubbleCrap.Play();
            onCrap.Play();

            // Each call passes a block pair and the radius to the game manager: Desert/Grass,
            // Dirt/Tree and DryTown/GreenTown.
            MGameManager.Instance.DoBubbleBlow(transform.position, Block.Desert, Block.Grass, radiu);
            MGameManager.Instance.DoBubbleBlow(transform.position, Block.Dirt, Block.Tree, radiu);
            MGameManager.Instance.DoBubbleBlow(transform.position, Block.DryTown, Block.GreenTown, radiu);

            MGameManager.Instance.AddRecycle(gameObject, 1f);



        }
    }
}
