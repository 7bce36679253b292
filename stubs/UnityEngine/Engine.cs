// Stand-in for the Unity engine's frame loop, clock, log, camera, fonts and 3D text.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor
    {
        MiddleCenter,
    }

    public enum TextAlignment
    {
        Center,
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public sealed class Font : Object
    {
    }

    public static class Resources
    {
        // A current engine no longer holds the legacy "Arial.ttf" and throws for it.
        public static T GetBuiltinResource<T>(string path) where T : Object, new() =>
            path == "Arial.ttf" ? throw new ArgumentException($"{path} is no longer a built-in resource.") : new T { name = path };
    }

    public sealed class TextMesh : Component
    {
        public string text;
        public Font font;
        public int fontSize;
        public float characterSize;
        public TextAnchor anchor;
        public TextAlignment alignment;
        public Color color;
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault();
    }

    // The engine's player loop, which the host drives: each frame moves the clock on, runs Start once
    // before a behaviour's first Update, then Update and LateUpdate.
    public static class PlayerLoop
    {
        public const float FrameSeconds = 0.05f;

        public static void RunFrame()
        {
            Time.time += FrameSeconds;
            MonoBehaviour[] behaviours = Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.enabled && b._awake && b != null))
            {
                if (!behaviour._started)
                {
                    behaviour._started = true;
                    behaviour.Send("Start");
                }

                behaviour.Send("Update");
            }

            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.enabled && b._started && b != null))
            {
                behaviour.Send("LateUpdate");
            }
        }
    }
}
