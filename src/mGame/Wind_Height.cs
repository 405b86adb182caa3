/*
 * Builds one pooled wind visual per low-pressure point, and on every physics step stretches each
 * visual from this object toward its point, stopping at the first Wind-layer collider. DoInit
 * pairs the two lists by index, so lowPressure[i] drives winds[i]. OnDisable returns the visuals
 * to the pool and empties both lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace mGame
{
    public class Wind_Height : MonoBehaviour
    {
        public List<Vector3> lowPressure = new List<Vector3>();

        public List<WindSlot> winds = new List<WindSlot>();

        public GameObject windSlot;

        public Transform vfxRoot;



        /// <summary>
        /// lowPressure is cleared here but winds is not, so the index pairing holds only when winds
        /// starts empty, as OnDisable leaves it.
        /// </summary>
        public void DoInit(List<Vector3> lp)
        {
            lowPressure.Clear();
            for (int i = 0; i < lp.Count; i++)
            {
                lowPressure.Add(lp[i]);

                WindSlot wind = ObjectPool.Instance.GetObject(windSlot).GetComponent<WindSlot>();
                wind.transform.SetParent(vfxRoot);
                winds.Add(wind);
            }


        }


        private void OnDisable()
        {
            for (int i = winds.Count - 1; i >= 0; i--)
            {
                ObjectPool.Instance.PushObject(winds[i].gameObject);
            }
            winds.Clear();
            lowPressure.Clear();
        }


        private void OnTriggerEnter(Collider other)
        {
            other.TryGetComponent<Bubble>(out var bubble);

        }



        private void FixedUpdate()
        {
            for (int i = 0; i < winds.Count; i++)
            {
                WindSlot wind = winds[i];

                Vector3 from = this.transform.position;
                Vector3 to = lowPressure[i];
                Vector3 dir = to - from;
                // Zeroing y makes the ray horizontal and caps it at the flat distance to the
                // point.
                dir.y = 0;

                Vector3 hitedPos;

                if (Physics.Raycast(from, dir, out RaycastHit hit, dir.magnitude, LayerMask.GetMask("Wind")))
                {
                    hitedPos = hit.point;
                }
                else
                {
                    hitedPos = to;
                }

                // The direction is recomputed from the end point, so the wind force and the visual
                // length stop at any obstruction.
                dir = hitedPos - from;
                wind.wind = dir.normalized * wind.windPower;



                wind.rotater.DoRotate(dir);
                // The visual sits at the midpoint and its x scale equals the length: a span from
                // (0,0,0) to (10,0,0) gives position (5,0,0) and scale (10,5,1).
                wind.transform.position = (this.transform.position + hitedPos) / 2;
                wind.transform.localScale = new Vector3(dir.magnitude, 5, 1);
            }
        }
    }
}
