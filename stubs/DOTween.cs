// Small working replacement for DOTween (DG.Tweening), written from the game's calls: tweens that
// take a transform from where it is to the end over their duration, shaped by their ease, and
// sequences that play their tweens in turn. They advance with the frames from an updater
// object's Update, as DOTween does, whether their targets are active or not.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Plugins;
using UnityEngine;

namespace DG.Tweening.Plugins
{
    public static class PathPlugin
    {
        /// <summary>
        /// The point at k (0 to 1) along straight stretches through the points, an equal share of
        /// k for each stretch.
        /// </summary>
        public static Vector3 Linear(Vector3[] points, float k)
        {
            // Stretches of unequal length are therefore run at unequal speeds, whereas DOTween
            // moves along a path at one speed by its length.
            float s = k * (points.Length - 1);
            int i = Math.Min((int)s, points.Length - 2);
            return points[i] + (points[i + 1] - points[i]) * (s - i);
        }
    }
}

namespace DG.Tweening
{
    /// <summary>
    /// OutQuad is the default, as in DOTween.
    /// </summary>
    public enum Ease { OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InOutCirc, InOutFlash, OutBounce }

    public enum PathType { Linear }

    public enum PathMode { Full3D }

    public class Tween
    {
        internal Component target;
        internal float duration;
        internal Ease ease;
        internal Action onComplete;
        internal Func<Action<float>> begin;
        float elapsed;
        Action<float> apply;

        /// <summary>
        /// Takes the start value on the first step; true once the end is reached.
        /// </summary>
        internal virtual bool Advance(float deltaTime)
        {
            apply ??= begin();
            elapsed += deltaTime;
            float t = duration > 0 ? Math.Min(elapsed / duration, 1) : 1;
            apply(Shape(t));
            return t >= 1;
        }

        /// <summary>
        /// InOutFlash takes the InOutQuad curve here, unlike DOTween, whose flash eases are curves
        /// of their own.
        /// </summary>
        float Shape(float t) => ease switch
        {
            Ease.InOutQuad or Ease.InOutFlash => t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t),
            Ease.InCubic => t * t * t,
            Ease.OutCubic => 1 - (1 - t) * (1 - t) * (1 - t),
            Ease.InOutCubic => t < 0.5f ? 4 * t * t * t : 1 - 4 * (1 - t) * (1 - t) * (1 - t),
            Ease.InOutCirc => t < 0.5f ? (1 - MathF.Sqrt(1 - 4 * t * t)) / 2 : (1 + MathF.Sqrt(1 - 4 * (1 - t) * (1 - t))) / 2,
            Ease.OutBounce => Bounce(t),
            _ => 1 - (1 - t) * (1 - t)
        };

        static float Bounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d)
                return n * t * t;
            if (t < 2 / d)
                return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d)
                return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }
    }

    public class Tweener : Tween { }

    public class Sequence : Tween
    {
        readonly List<Tween> steps = new();
        int current;

        public Sequence Append(Tween tween)
        {
            DOTween.active.Remove(tween);
            steps.Add(tween);
            return this;
        }

        internal override bool Advance(float deltaTime)
        {
            while (current < steps.Count && steps[current].Advance(deltaTime))
            {
                steps[current++].onComplete?.Invoke();
                // Time left over past a finished step is dropped, so the next step starts from
                // zero elapsed in the same frame; DOTween's sequences carry that time into the
                // next step.
                deltaTime = 0;
            }
            return current == steps.Count;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new();
        static GameObject updater;

        public static Sequence Sequence() => Play(new Sequence());

        internal static T Play<T>(T tween) where T : Tween
        {
            if (!updater)
            {
                updater = new GameObject("[DOTween]");
                updater.AddComponent<Updater>();
            }
            active.Add(tween);
            return tween;
        }

        /// <summary>
        /// Tweens whose target was destroyed are dropped; finished ones call OnComplete once.
        /// </summary>
        internal static void Update(float deltaTime)
        {
            foreach (var tween in active.ToList())
            {
                if (!active.Contains(tween))
                    continue;
                if (tween.target is not null && !tween.target)
                    active.Remove(tween);
                else if (tween.Advance(deltaTime))
                {
                    active.Remove(tween);
                    tween.onComplete?.Invoke();
                }
            }
        }

        class Updater : MonoBehaviour
        {
            void Update() => DOTween.Update(Time.deltaTime);
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// Stops the target's tweens without calling OnComplete.
        /// </summary>
        public static int DOKill(this Component target) =>
            DOTween.active.RemoveAll(t => ReferenceEquals(t.target, target));

        public static Tweener DOMove(this Transform t, Vector3 end, float duration) =>
            To(t, duration, () => { var from = t.position; return k => t.position = from + (end - from) * k; });

        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration) =>
            To(t, duration, () => { var from = t.localPosition; return k => t.localPosition = from + (end - from) * k; });

        public static Tweener DOLocalMoveY(this Transform t, float end, float duration) =>
            To(t, duration, () => { var from = t.localPosition.y; return k => t.localPosition = t.localPosition with { y = from + (end - from) * k }; });

        public static Tweener DORotate(this Transform t, Vector3 end, float duration) =>
            To(t, duration, () => { var from = t.rotation; return k => t.rotation = Turn(from, Quaternion.Euler(end), k); });

        public static Tweener DOLocalRotate(this Transform t, Vector3 end, float duration) =>
            To(t, duration, () => { var from = t.localRotation; return k => t.localRotation = Turn(from, Quaternion.Euler(end), k); });

        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D) =>
            To(t, duration, () => { var points = path.Prepend(t.localPosition).ToArray(); return k => t.localPosition = PathPlugin.Linear(points, k); });

        static Tweener To(Transform t, float duration, Func<Action<float>> begin) =>
            DOTween.Play(new Tweener { target = t, duration = duration, begin = begin });

        static Quaternion Turn(Quaternion a, Quaternion b, float k)
        {
            if (a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0)
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            var q = new Quaternion(a.x + (b.x - a.x) * k, a.y + (b.y - a.y) * k, a.z + (b.z - a.z) * k, a.w + (b.w - a.w) * k);
            float n = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T OnComplete<T>(this T tween, Action action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }
}
