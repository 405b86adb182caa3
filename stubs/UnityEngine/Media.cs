// Stand-in for the Unity engine's audio, curves, renderers, events, UI pointer events, VFX Graph
// and SRP's SerializedDictionary. A plain stand-in: nothing is heard or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>
    /// Plays for the clip's length from Play; one-shots are not tracked.
    /// </summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        float end = float.NegativeInfinity;

        public bool isPlaying => clip && Time.time < end;

        public void Play() => end = Time.time + (clip ? clip.length : 0);

        public void PlayOneShot(AudioClip oneShot) { }
    }

    public record struct Keyframe(float time, float value);

    /// <summary>
    /// Straight lines between the keys, flat past the ends.
    /// </summary>
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
                return 0;
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            }
            return keys[^1].value;
        }
    }

    public class MeshRenderer : Component
    {
        public bool enabled = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T arg);

    public class UnityEvent<T>
    {
        UnityAction<T> calls;

        public void AddListener(UnityAction<T> call) => calls += call;
        public void Invoke(T arg) => calls?.Invoke(arg);
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Component
    {
        public void Play() { }
    }
}

namespace UnityEngine.Rendering
{
    public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}
