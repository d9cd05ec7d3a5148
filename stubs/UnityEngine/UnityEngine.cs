// A plain stand-in for the Unity engine, which is not here; it is not the engine. It holds only the
// members that the scripts and the example call. WWW prints each request instead of sending it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        public static void DestroyImmediate(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                go.components.ForEach(c => c.destroyed = true);
                GameObject.scene.Remove(go);
            }
        }

        public static void DontDestroyOnLoad(Object target) =>
            ((target as Component)?.gameObject ?? (GameObject)target).kept = true;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component { }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;

        public GameObject() => scene.Add(this);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Host.Call(component, "Awake");
            return component;
        }
    }

    /// <summary>The player loop, which the engine runs: the host steps frames and sends messages.</summary>
    public static class Host
    {
        static float time;
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly List<(Component owner, IEnumerator routine, float resumeAt)> coroutines = new();

        static List<Component> Live() =>
            GameObject.scene.SelectMany(go => go.components).Where(c => c && c is MonoBehaviour).ToList();

        internal static object Call(Component target, string message, params object[] args) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);

        /// <summary>Sends a message such as OnApplicationPause(bool) to every live behaviour.</summary>
        public static void Send(string message, params object[] args) => Live().ForEach(b => Call(b, message, args));

        /// <summary>One frame: game time advances, then Start, Update and the coroutines that are due.</summary>
        public static void Step(float deltaTime)
        {
            time += deltaTime;
            var due = coroutines.Where(c => c.resumeAt <= time).ToList();
            foreach (var b in Live())
                if (b && started.Add(b) && Call(b, "Start") is IEnumerator routine) Resume(b, routine);
            foreach (var b in Live())
                if (b) Call(b, "Update");
            foreach (var c in due)
                if (coroutines.Remove(c) && c.owner) Resume(c.owner, c.routine);
        }

        static void Resume(Component owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                coroutines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Screen
    {
        // No display here; the host may set a size.
        public static int width, height;
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    /// <summary>This machine, as far as the .NET runtime can tell; "n/a" where it can't.</summary>
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName)));
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceModel => "n/a";
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static string graphicsDeviceName => "n/a";
        public static int graphicsMemorySize => 0;
    }

    public static class Application
    {
        /// <summary>The current culture's language in English, "Unknown" for the invariant culture.</summary>
        public static string systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                while (culture.Parent.Name != "") culture = culture.Parent;
                return culture.Name == "" ? "Unknown" : culture.EnglishName;
            }
        }

        /// <summary>Scenes are not written, so the new level is empty but for what DontDestroyOnLoad kept.</summary>
        public static void LoadLevel(string name)
        {
            foreach (var go in GameObject.scene.ToArray())
                if (!go.kept) Object.DestroyImmediate(go);
            Console.WriteLine("LoadLevel " + name);
        }
    }

    public static class Random
    {
        public static float value => System.Random.Shared.NextSingle();
    }

    /// <summary>The collector can't be reached here: each request is printed, not sent.</summary>
    public class WWW
    {
        public WWW(string url, byte[] postData, Hashtable headers) =>
            Console.WriteLine("POST " + url + " " + System.Text.Encoding.UTF8.GetString(postData));

        public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);
    }
}
