/*
 * Drives a Rigidbody by adding up layered velocities: an input velocity scaled by a rate built
 * from per-source modifiers, an impulse velocity that decays over time, a static field velocity
 * divided by mass, and a dynamic field velocity that lasts one step. The owner must call
 * VelFixedUpdate each physics step; it refreshes the input rate, decays the impulse, writes the
 * summed output to the Rigidbody and runs the movement hook. On a collision with an object
 * exposing IVelocity, the impulse layer gets a one-dimensional elastic response along the contact
 * impulse, but only when the combined momentum reaches a threshold. Derived classes can hook
 * damage, collision and movement.
 */
using System;
using IHandlers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace mPS
{
    public class FlayerVelUnit : MonoBehaviour, IVelocity
    {
        [Header("基础对象")]
        public Transform _phyTransform;
        public Rigidbody _phyRigidbody;
        public Collider _phyCollider;
        [Header("控制信息")]
        private float timeRate = 1;
        /// <summary>
        /// Scales both the velocity written to the Rigidbody and the time step used for impulse
        /// decay and gravity.
        /// </summary>
        public float TimeRate
        {
            get => timeRate;
            set => timeRate = value;
        }

        //共有速度数据
        public float _phyMass = 3f;
        public float _refRadius = 0.15f;
        //几个速度相关定义：
        //注意，这个速度和rigidbody里面的速度是互动的，属于外部只需要操纵这个，不需要操纵rigidbody里面的速度
        //同时，这个还负责速度相关的功能，包括向量的互动和塌陷
        //对于调用来说，几个速度分别是：【输入速度--可操控】【冲量速度--按时间塌陷】【静态振场速度--类似于风】【动态速度--一帧衰减】【输出速度--物体也按照这个速度移动】
        [Header("速度影响参数")]
        public float _baseSpeedRate = 3f;
        /// <summary>
        /// Input speed. SetInputVelocity reads it only when called, so a later SetSpeed leaves the
        /// current input unchanged until input is set again.
        /// </summary>
        public float _speedRate = 3f;
        /// <summary>
        /// Momentum threshold for a collision to change velocity: impulse speed times own mass,
        /// plus the other's projected speed times its mass, must reach it.
        /// </summary>
        public float _collideThershold = 90f;
        public float gravity = -9.81f;

        //数据记录
        [Header("四层速度")]
        public Vector3 _inputVelocity = Vector3.zero;                   //输入速度
        public Vector3 _impulseVeclocity = Vector3.zero;                //冲量速度
        public Vector3 _staticFieldVelocity = Vector3.zero;             //静态振场速度
        public Vector3 _dynamicFieldVelocity = Vector3.zero;            //动态速度
        public Vector3 _outputVelocity = Vector3.zero;                  //输出速度
        [Header("主动速度影响参数")]
        public float _nowInputRate = 1f;     //以百分比的方式
        [Header("冲量速度参数")]
        public float _defaultInhibitTime = 0.1f;
        /// <summary>
        /// Per-second fraction of impulse velocity removed after the inhibit window; during the
        /// window this rate is multiplied by 1e-5.
        /// </summary>
        public float _ImpulseDeclineRate = 2.8f;
        public float _defaultImpulse = 1;
        public float _outerAddInhibitTime;
        private float nowInputRateAdd;
        private float nowInputRateMul;
        /// <summary>
        /// Each source list runs parallel to its rate list: entry i of inputDampSrcAdd owns entry i
        /// of inputDampRateAdd, and likewise for the Mul pair. Every add and remove keeps both
        /// lists in step.
        /// </summary>
        public List<GameObject> inputDampSrcAdd = new List<GameObject>();
        public List<float> inputDampRateAdd = new List<float>();
        public List<GameObject> inputDampSrcMul = new List<GameObject>();
        public List<float> inputDampRateMul = new List<float>();
        [Header("物理互动回调")]
        public UnityEvent<Collision> OnCollide = new UnityEvent<Collision>();
        [Header("Y轴运动")]
        public bool enableGravity;

        //流程记录
        protected float _localImpulseTime;
        protected Vector3 declineVel;
        protected IVelocity _otherIVel;
        protected GameObject _otherCollider;


        //接触中的物体速度
        protected Vector3 _selfVelocity; //自己（这个脚本是挂载在自己上的）速度在自己和对方接触面法线上的投影 
        protected Vector3 _otherVelocity;//对方速度在自己和对方接触面法线上的投影
        protected Vector3 _formerVelocity;
        protected Vector3 _recordVelocity;
        protected float _otherMass;
        protected Collision _collision;


        /// <summary>
        /// Zeroes every velocity layer and modifier so a reused object starts still; the impulse
        /// inhibit timer and speed rate are left as they are.
        /// </summary>
        public void VelAwake()
        {
            _inputVelocity = Vector3.zero;                  
            _impulseVeclocity = Vector3.zero;               
            _staticFieldVelocity = Vector3.zero;            
            _dynamicFieldVelocity = Vector3.zero;           
            _outputVelocity = Vector3.zero;
            _nowInputRate = nowInputRateAdd = nowInputRateMul = 1;
            inputDampSrcAdd.Clear();
            inputDampSrcMul.Clear();
            inputDampRateMul.Clear();
            inputDampRateAdd.Clear();
        }

        /// <summary>
        /// Order matters: the input rate and impulse are settled before the sum is written, and the
        /// movement hook sees the final output.
        /// </summary>
        public void VelFixedUpdate()
        {
            UpdateInputRate();
            UpdateImpulseVel();
            UpdateVelocity();
            DoMovingEvent();
        }

        protected void OnCollisionEnter(Collision collision)
        {
            EventImpulseCollide(collision);
        }

        public virtual void UpdateVelocity()
        {
            // For example, input (3,0,0) at rate 0.5 plus impulse (0,0,2) gives (1.5,0,2); the
            // Rigidbody then gets that times TimeRate.
            _outputVelocity = (_inputVelocity * _nowInputRate) + _impulseVeclocity + _staticFieldVelocity + _dynamicFieldVelocity;
            _phyRigidbody.velocity = _outputVelocity * timeRate;
            // The dynamic field velocity is used up here, so Add_FieldVelocity must be called
            // every step to keep its effect.
            _dynamicFieldVelocity = Vector3.zero;
        }

        //输入速度

        public void SetInputVelocity(Vector3 _velocity)
        {
            // A nonzero direction becomes a vector of length _speedRate, so callers pass only a
            // direction; a zero vector stops input.
            if (_velocity != Vector3.zero)
            {
                _inputVelocity = _velocity.normalized * _speedRate;
                return;
            }
            _inputVelocity = Vector3.zero;
        }

        public void ResetInputVelocity()
        {
            _inputVelocity = Vector3.zero;
        }

        public void SetSpeed(float _speed)
        {
            if (_speed >= 0f)
            {
                _speedRate = _speed;
                return;
            }
            // Negative speeds are rejected with an error and leave _speedRate unchanged.
            Debug.LogError("Not valid Speed for " + this.gameObject);
            return;
        }
        public float GetSpeed()
        {
            return _speedRate;
        }

        public float GetBaseSpeed()
        {
            return _baseSpeedRate;
        }
        public void ResetSpeed()
        {
            _speedRate = _baseSpeedRate;
        }
        public void UpdateInputRate()
        {

            // With no modifiers the rate is simply 1.
            if (inputDampSrcAdd.Count == 0 && inputDampSrcMul.Count == 0)
            {
                _nowInputRate = 1f;
                return;
            }
            nowInputRateAdd = 1f;
            // Walking backwards lets entries be removed without skipping the next index.
            for (int i = inputDampSrcAdd.Count - 1; i >= 0; i--)
            {
                // Sources that are deactivated or destroyed are dropped.
                if (!inputDampSrcAdd[i] || (inputDampSrcAdd[i].activeSelf) == false)
                {
                    inputDampSrcAdd.RemoveAt(i);
                    inputDampRateAdd.RemoveAt(i);
                    continue;
                }
                nowInputRateAdd += inputDampRateAdd[i];
            }

            nowInputRateMul = 1f;
            for (int i = inputDampSrcMul.Count - 1; i >= 0; i--)
            {
                if (!inputDampSrcMul[i] || (inputDampSrcMul[i].activeSelf) == false)
                {
                    inputDampSrcMul.RemoveAt(i);
                    inputDampRateMul.RemoveAt(i);
                    continue;
                }
                nowInputRateMul *= inputDampRateMul[i];
            }

            // Additive rates are summed onto 1, and multiplicative rates are multiplied together.
            // Add rates -0.3 and -0.2 with one mul rate 0.5 give (1-0.5)*0.5 = 0.25.
            _nowInputRate = nowInputRateAdd * nowInputRateMul;
        }
        /// <summary>
        /// Registers or updates a modifier keyed by its source object; sending the same object
        /// again replaces its rate instead of stacking. The modifier lasts until it is removed, or
        /// until its object is destroyed or deactivated.
        /// </summary>
        public virtual void SendInputRate(GameObject go, float targetRate, bool isAdd = true)
        {
            if (isAdd)
            {
                if (inputDampSrcAdd.Contains(go))
                {
                    inputDampRateAdd[inputDampSrcAdd.IndexOf(go)] = targetRate;
                }
                else
                {
                    inputDampSrcAdd.Add(go);
                    inputDampRateAdd.Add(targetRate);
                }
            }
            else
            {
                if (inputDampSrcMul.Contains(go))
                {
                    inputDampRateMul[inputDampSrcMul.IndexOf(go)] = targetRate;
                }
                else
                {
                    inputDampSrcMul.Add(go);
                    inputDampRateMul.Add(targetRate);
                }
            }

        }

        /// <summary>
        /// Looks in the additive list first, so an object registered in both lists loses only its
        /// additive entry per call; an unknown object is ignored.
        /// </summary>
        public void RemoveInputRate(GameObject go)
        {
            int index;
            if (inputDampSrcAdd.Contains(go))
            {
                index = inputDampSrcAdd.IndexOf(go);
                inputDampSrcAdd.RemoveAt(index);
                inputDampRateAdd.RemoveAt(index);
            }
            else if (inputDampSrcMul.Contains(go))
            {
                index = inputDampSrcMul.IndexOf(go);
                inputDampSrcMul.RemoveAt(index);
                inputDampRateMul.RemoveAt(index);
            }

        }
        //冲量速度
        public void SetImpulseVelocity(Vector3 _impulse, float _strength)
        {
            // A zero direction adds nothing. Otherwise the impulse gains a vector of exactly
            // _strength in that direction, stacking on what is already there.
            if (_impulse == Vector3.zero)
                return;
            _impulseVeclocity += _impulse.normalized * _strength;
        }
        public void SetImpulseVelocity(Vector3 _impulse)
        {
            _impulseVeclocity += _impulse;
        }
        public void SetImpulseVelocityOverWrite(Vector3 _impulse)
        {
            _impulseVeclocity = _impulse;
        }
        public void SetImpulseInhibitTime(float _inhibitTime)
        {
            // Only stores the extra inhibit time; it takes effect at the next
            // FlushImpulseInhibition.
            _outerAddInhibitTime = _inhibitTime;
        }
        //按照时间冲量
        public void FlushImpulseInhibition()
        {
            // Starts the window in which the impulse barely decays and gravity is not applied.
            _localImpulseTime = _defaultInhibitTime + _outerAddInhibitTime;
        }
        protected void UpdateImpulseVel()
        {
            // The decay and the inhibit timer both run on scaled time.
            float _fixedDeltaTime = Time.fixedDeltaTime * timeRate;
            // During the window the impulse shrinks by only 2.8e-5 per second at the default rate,
            // and the early return skips gravity, so a flushed impulse keeps nearly its full
            // speed.
            if (_localImpulseTime > 0)
            {
                _localImpulseTime -= _fixedDeltaTime;
                declineVel = _ImpulseDeclineRate * 1e-5f * _fixedDeltaTime * _impulseVeclocity;	//当_impulseVeclocity.magnitude==0时，declineVel存在精度丢失问题
                _impulseVeclocity = declineVel.magnitude > _impulseVeclocity.magnitude ? Vector3.zero : _impulseVeclocity - declineVel;
                return;
            }
            else
            {
                // Below 0.5 the impulse snaps to zero. Above it, with the default rate and a 0.02
                // s step, it loses 5.6% per step, so 10 becomes 9.44.
                if (_impulseVeclocity.magnitude < 0.5f)
                {
                    _impulseVeclocity = Vector3.zero;
                }
                else
                {
                    declineVel = _ImpulseDeclineRate * _fixedDeltaTime * _impulseVeclocity;
                    _impulseVeclocity = declineVel.magnitude > _impulseVeclocity.magnitude ? Vector3.zero : _impulseVeclocity - declineVel;
                }

            }
            // Gravity goes into the impulse layer's Y, so it builds up over steps and decays along
            // with that layer.
            _impulseVeclocity.y += enableGravity ? gravity * _fixedDeltaTime : 0;

        }
        //碰撞后续
        protected void EventImpulseCollide(Collision collision)
        {
            _collision = collision;
            // The collision is stored for GetCollision before any check, so it reflects the latest
            // contact even when no response follows.
            if (collision == null || collision.contactCount == 0)
                return;
            _otherCollider = collision.gameObject;
            // Objects without an IVelocity component get no velocity response.
            if (!_otherCollider.TryGetComponent<IVelocity>(out _otherIVel))
            {
                return;
            }

            // Both velocities are projected onto the collision's impulse direction, so only the
            // part along the contact counts.
            _selfVelocity = Vector3.Project(_outputVelocity, collision.impulse);       //投影
            _otherVelocity = Vector3.Project(_otherIVel.getOtherVelocity(), collision.impulse); //投影
            _otherMass = _otherIVel.getOtherMass();
            // For example, own impulse 10 at mass 3 gives 30, and the other at speed 20 and mass 3
            // gives 60. The sum of 90 meets the default threshold of 90, so the collision
            // proceeds.
            if (((_impulseVeclocity.magnitude * _phyMass) + (_otherVelocity.magnitude * _otherMass)) < _collideThershold)
                return;
            _recordVelocity = _impulseVeclocity;
            _formerVelocity = _impulseVeclocity;
            // Removes the output velocity's along-contact part from the impulse, then adds the
            // elastic result ((m1-m2)v1 + 2 m2 v2)/(m1+m2), scaled by _defaultImpulse. With equal
            // masses this is the other's projected velocity, so the two swap speeds along the
            // contact.
            _impulseVeclocity -= Vector3.Project(_outputVelocity, collision.impulse);
            _impulseVeclocity += ((_phyMass - _otherMass) * _selfVelocity + 2 * _otherMass * _otherVelocity) / (_phyMass + _otherMass) * _defaultImpulse;
            // Damage receives the impulse from before the collision, along with the other object's
            // damage rate.
            DoCollideDamage(_otherMass, _formerVelocity, _otherIVel.getOtherImpulseDamageRate());
            DoCollideEvent(collision);
            DoCollideBuff();

        }

        //受伤
        protected virtual void DoCollideDamage(float _otherMass, Vector3 _formerVelocity, float _otherImpulseDamage)
        {
        }

        //物理触发
        protected virtual void DoCollideEvent(Collision collision)
        {
            OnCollide.Invoke(collision);
        }

        //接触状态执行
        protected virtual void DoCollideBuff()
        {
        }

        //移动状态执行
        protected virtual void DoMovingEvent()
        {
        }

        //一堆奇怪的补充函数


        public Collision GetCollision() { return _collision; }
        //静态速度场（sudo code）
        public void SetWindHeat(Vector3 windHeat)
        {
            // Only the horizontal part is kept, and it is divided by mass, so heavier bodies drift
            // less; each call replaces the previous field.
            windHeat.y = 0;
            windHeat /= _phyMass;
            _staticFieldVelocity = windHeat;
        }

        //虚函数的衍生实现

        public Vector3 getOtherVelocity()
        {
            // Reports the last composed output, which other units project in their own collision
            // response.
            return _outputVelocity;
        }

        public float getOtherMass()
        {
            return _phyMass;
        }

        /// <summary>
        /// Accumulates within a step, divided by mass, and is cleared after the next
        /// UpdateVelocity.
        /// </summary>
        public void Add_FieldVelocity(Vector3 dynamicaVel) { _dynamicFieldVelocity += dynamicaVel / _phyMass; }
    }
}
