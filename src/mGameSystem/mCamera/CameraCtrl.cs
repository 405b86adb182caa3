/*
 * Moves a camera rig toward a followed point each update, in FixedUpdate or LateUpdate as the mode
 * field selects. CalFollowVec first picks the point: either the target itself, or a capped
 * look-ahead toward a second transform. CalCameraPos then eases the rig root toward that point
 * plus an offset, and adds one-update offsets gathered in appendEffect, such as shake. Separate
 * child transforms take positional and rotational kicks through DOTween, and the camera's own
 * rotation is tweened apart from the rig's position. The first instance becomes a static
 * singleton.
 */
using System;
using DG.Tweening;
using DG.Tweening.Plugins;
using UnityEngine;
using UnityEngine.Events;

namespace mGameSystem.mCamera
{
    public class CameraCtrl : MonoBehaviour
    {
        public CameraState state;
        public CameraUpdateMode mode;
        public float foreSeeLerp = 0.2f;
        public float foreSeeLimitDis = 10;
        public Vector3 defaultRotation = new Vector3(46, 0, 0);
        public Transform theCameraRoot;
        public Camera theCamera;
        public Transform target;
        public Transform foreSeeTarget;
        public Vector3 cameraPos;
        public Vector3 targetPos;
        public Vector3 targetOffset;
        public Vector3 cameraRot;
        public Vector3 appendEffect;
        public Vector3 defaultTarOffset;
        public float cameraLerpRate = 0.1f;
        public Transform theCameraImpRoot;
        //摇晃参数
        public bool shakeOn;
        public float shakeStrength;
        public float shakeTime;
        public float shakeTimeMax = 2f;
        public AnimationCurve shakeCurve;

        public static CameraCtrl Instance { get; private set; }
        public Transform theCameraImpRot;
        public const float impRotStrength = -5f;
        public const float impRotTime = 0.7f;
        /// <summary>
        /// The first instance to run this keeps the static Instance; any later one destroys its
        /// whole GameObject.
        /// </summary>
        public void SetInstance()
        {
            if (Instance == null)
            {
                Instance = this;
                return;
            }
            Destroy(gameObject);
        }



        private void Awake()
        {
            SetInstance();
        }

        private void FixedUpdate()
        {
            // Only one of the two update paths runs, so the rig is never moved twice per frame;
            // shake time is counted in the matching time step.
            if (mode != CameraUpdateMode.FixedUpdate)
                return;
            if (shakeOn)
            {
                shakeTime -= Time.fixedDeltaTime;
                UpdateShake();
            }
            CalFollowVec();
            CalCameraPos();
        }

        private void LateUpdate()
        {
            if (mode != CameraUpdateMode.LateUpdate)
                return;
            if (shakeOn)
            {
                shakeTime -= Time.deltaTime;
                UpdateShake();
            }
            CalFollowVec();
            CalCameraPos();
        }

        /// <summary>
        /// Moves the root directly. Outside Freeze, the next CalCameraPos overwrites it from
        /// cameraPos, so the move only sticks while frozen.
        /// </summary>
        public void AddCameraPos(Vector3 tarPos)
        {
            theCameraRoot.position += tarPos;
        }

        public void ChangeCameraState(CameraState newState)
        {
            state = newState;
        }

        public void DoCamearaLerp(Vector3 tarPos, Ease ease = Ease.InOutQuad, UnityAction onComplete = null)
        {
        }

        /// <summary>
        /// Only stores the offset; the rig eases to it over later updates at cameraLerpRate.
        /// </summary>
        public void ChangeCameraOffsetTo(Vector3 offset)
        {
            targetOffset = offset;
        }

        public void CameraRotateToDefault(float rotateLerpTime = 0.3f)
        {
            // Killing earlier tweens on the camera lets a new rotation request replace one in
            // progress.
            theCamera.transform.DOKill();
            theCamera.transform.DORotate(defaultRotation, rotateLerpTime).SetEase(Ease.InOutCubic);
        }

        public void CameraRotateTo(Vector3 tarRot, float rotateLerpTime = 0.3f)
        {
            theCamera.transform.DOKill();
            theCamera.transform.DORotate(tarRot, rotateLerpTime).SetEase(Ease.InOutCubic);
        }

        //——————————————————————算相机位置——————————————————————
        //传入参数，计算 相机target 和 移动目标 target值
        private void CalFollowVec()
        {
            if (state == CameraState.FollowTarget)
            {
                // Any state other than these two leaves targetPos unchanged, keeping the last
                // computed point.
                targetPos = target.position;
            }
            else if (state == CameraState.FollowForeSee)
            {
                var dir = foreSeeTarget.position - target.position;
                // The look-ahead is capped. With the second transform 20 units away, a limit of 10
                // and foreSeeLerp 0.2, the point sits 2 units from the target toward it.
                var tarLenth = Mathf.Min(dir.magnitude, foreSeeLimitDis);

                targetPos = Vector3.Lerp(target.position, target.position + dir.normalized * tarLenth, foreSeeLerp);
            }
        }

        //基于目前状态计算相机位置
        private void CalCameraPos()
        {
            // In Freeze nothing is written here, and appendEffect is not cleared.
            if (state == CameraState.Freeze)
            {
                //fixed状态，相机位置由外面决定
                return;
            }

            // Exponential easing: with cameraLerpRate 0.1 and the rig 10 units from its goal, it
            // moves 1 unit this update and 0.9 the next.
            cameraPos = Vector3.Lerp(cameraPos, targetPos + targetOffset, cameraLerpRate);
            // appendEffect holds offsets for one update only. It is added after easing so it is
            // not smoothed, then reset.
            cameraPos += appendEffect;
            theCameraRoot.position = cameraPos;
            appendEffect = Vector3.zero;
        }

        //摇晃接口--------------------------------------------------
        //最初的摇晃


        public void DoCamImpulse(Vector3 imp, float impTime = 0.3f)
        {
            theCameraImpRoot.transform.DOKill();
            // The impulse root travels along a straight path to imp and back to its local origin
            // over impTime.
            theCameraImpRoot.transform.DOLocalPath(new Vector3[] { imp, Vector3.zero }, impTime, pathMode: PathMode.Full3D, pathType: PathType.Linear).SetEase(Ease.InOutFlash);
        }
        /// <summary>
        /// Shake runs until shakeTime reaches zero; strength scales a random offset each update.
        /// </summary>
        public void DoShake(float strength = 3f, float stime = 1f)
        {
            shakeOn = true;
            shakeTime = stime;
            shakeStrength = strength;
        }

        private void UpdateShake()
        {
            if (shakeTime <= 0f)
            {
                shakeOn = false;
                return;

            }
            // The curve is sampled at remaining time over shakeTimeMax. With stime 1 and the
            // default max of 2, it reads from 0.5 down to 0; an stime above shakeTimeMax samples
            // past 1.
            appendEffect += UnityEngine.Random.insideUnitSphere * shakeStrength * shakeCurve.Evaluate(shakeTime / shakeTimeMax);
        }
        public Ease cameraImpRotEase_GO = Ease.InOutCirc;
        public Ease cameraImpRotEase_Back = Ease.OutBounce;
        public float inOutRate = 0.1f;
        public void DoCamImpulseRot(bool right,float strength = impRotStrength,float time = impRotTime)
        {
            theCameraImpRot.DOKill();
            var seq = DOTween.Sequence();
            // Kicks the yaw out and back. Right turns by Vector3.down times strength, which with
            // the default -5 is +5 degrees about Y. With time 0.7 and inOutRate 0.1, the kick
            // takes 0.07 s and the return 0.63 s.
            seq.Append(theCameraImpRot.DOLocalRotate((right?Vector3.down:Vector3.up) * strength, time  * inOutRate).SetEase(cameraImpRotEase_GO));
            seq.Append(theCameraImpRot.DOLocalRotate(Vector3.zero, time * (1f - inOutRate)).SetEase(cameraImpRotEase_Back));
        }

    }
}
