// Stand-in for the Unity engine's player loop, time, input and application: the host calls
// EngineLoop.Frame once a frame and sets the input for it. A plain stand-in, not the engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Runs one frame of 0.02 s: FixedUpdate, the physics step, OnMouseDrag, Update, LateUpdate;
        /// then the input's one-frame flags clear.
        /// </summary>
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            Send("FixedUpdate");
            Physics.Step();
            Input.Drag();
            Send("Update");
            Send("LateUpdate");
            Input.EndFrame();
        }

        /// <summary>
        /// Destroys every object, as loading a new scene does.
        /// </summary>
        public static void Clear()
        {
            foreach (var go in GameObject.all.ToList())
                Object.Destroy(go);
        }

        static void Send(string message)
        {
            foreach (var go in GameObject.all.ToList())
                go.Broadcast(message);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public enum KeyCode { Space, R, Escape }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new();
        static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3];
        static GameObject dragged;

        public static Vector3 mousePosition;
        public static bool anyKeyDown => keysDown.Count > 0 || buttonsDown.Contains(true);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttonsDown[button];
        public static bool GetMouseButton(int button) => buttons[button];

        /// <summary>
        /// For the host: the key is down for the next frame.
        /// </summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);

        /// <summary>
        /// For the host: holds or releases a mouse button; a press is down for the next frame.
        /// </summary>
        public static void SetMouseButton(int button, bool held)
        {
            buttonsDown[button] |= held && !buttons[button];
            buttons[button] = held;
        }

        /// <summary>
        /// While the left button is held, OnMouseDrag goes to the object whose collider was under
        /// the mouse when it went down.
        /// </summary>
        internal static void Drag()
        {
            if (buttonsDown[0])
                dragged = Physics.Raycast(Camera.main.ScreenPointToRay(mousePosition), out var hit, float.MaxValue, ~0, QueryTriggerInteraction.Collide) ? hit.collider.gameObject : null;
            if (buttons[0] && dragged)
                dragged.Broadcast("OnMouseDrag");
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            Array.Clear(buttonsDown);
        }
    }

    public static class Application
    {
        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();
    }

    /// <summary>
    /// Writes to standard error, so a host's own output stays readable.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }
}
