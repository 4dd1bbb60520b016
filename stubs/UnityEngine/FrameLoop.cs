// Stand-in for the Unity engine's player loop (not served by any registry here): one thread, one frame
// loop with fixed game time, lifecycle calls, coroutines and scheduled callbacks; with Input, Screen,
// PlayerPrefs (kept in a file) and Debug.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class FrameLoop
    {
        /// <summary>
        /// Every frame advances game time by exactly this much; Unity's frame time varies with the
        /// real frame rate.
        /// </summary>
        public const float DeltaTime = 1f / 60f;
        public static int Frame { get; private set; }
        public static float Now => Frame * DeltaTime;

        class Scheduled : IDisposable
        {
            public int frame; public float time = -1; public Action action; public bool cancelled;
            public void Dispose() { cancelled = true; }
        }

        static List<Scheduled> scheduled = new List<Scheduled>();
        static List<Scheduled> everyFrame = new List<Scheduled>();
        static List<Scheduled> everyFixedFrame = new List<Scheduled>();
        static List<Coroutine> routines = new List<Coroutine>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        internal static List<Object> toDestroy = new List<Object>();
        static bool tapPending;
        internal static bool tapNow;

        public static void Post(Action action, int frames = 1)
        {
            scheduled.Add(new Scheduled { frame = Frame + Math.Max(frames, 1), action = action });
        }

        public static IDisposable After(float seconds, Action action)
        {
            var s = new Scheduled { time = Now + seconds - 0.0001f, frame = Frame + 1, action = action };
            scheduled.Add(s);
            return s;
        }

        public static IDisposable EveryFrame(Action action)
        {
            var s = new Scheduled { frame = Frame + 1, action = action };
            everyFrame.Add(s);
            return s;
        }

        public static IDisposable EveryFixedFrame(Action action)
        {
            var s = new Scheduled { frame = Frame + 1, action = action };
            everyFixedFrame.Add(s);
            return s;
        }

        public static Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        internal static Coroutine StartCoroutine(IEnumerator routine, MonoBehaviour owner)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            routines.Add(c);
            c.Advance();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in routines.Where(r => r.owner == (object)owner).ToList()) c.Finish();
        }

        static readonly List<Action> inputs = new List<Action>();

        /// <summary>A tap in the next frame; what it touches (a button's click) runs in that frame's input phase.</summary>
        public static void Tap(Action touched = null)
        {
            tapPending = true;
            if (touched != null) Input(touched);
        }

        /// <summary>Runs the reader's input (typing, a swipe) in the next frame's input phase.</summary>
        public static void Input(Action input) { inputs.Add(input); }

        public static void RunSeconds(float seconds)
        {
            var end = Now + seconds - 0.0001f;
            while (Now < end) Step();
        }

        public static void Step()
        {
            Frame++;
            tapNow = tapPending;
            tapPending = false;
            var input = inputs.ToList();
            inputs.Clear();
            foreach (var a in input) Safe(a);

            foreach (var b in toStart.ToList())
            {
                if (b == null) { toStart.Remove(b); continue; }
                if (!b.isActiveAndEnabled) continue;
                toStart.Remove(b);
                b.started = true;
                Safe(() => b.Call("Start"));
            }

            // FixedUpdate runs exactly once per frame, just before Update; Unity runs it zero or
            // more times a frame on its own fixed timestep.
            foreach (var b in behaviours.ToList())
                if (b.isActiveAndEnabled && b.started) Safe(() => b.Call("FixedUpdate"));
            RunEvery(everyFixedFrame);
            foreach (var b in behaviours.ToList())
                if (b.isActiveAndEnabled && b.started) Safe(() => b.Call("Update"));
            RunEvery(everyFrame);

            foreach (var c in routines.ToList())
            {
                if (c.done) continue;
                if (c.owner is object && (c.owner == null || !c.owner.gameObject.activeInHierarchy)) { c.Finish(); continue; }
                if (c.Ready()) c.Advance();
            }
            routines.RemoveAll(c => c.done);

            while (true)
            {
                var due = scheduled.Where(s => !s.cancelled && s.frame <= Frame && (s.time < 0 || s.time <= Now)).ToList();
                if (due.Count == 0) break;
                scheduled.RemoveAll(s => due.Contains(s));
                foreach (var s in due) if (!s.cancelled) Safe(s.action);
            }
            scheduled.RemoveAll(s => s.cancelled);

            var dying = toDestroy.ToList();
            toDestroy.Clear();
            foreach (var o in dying) Object.DestroyImmediate(o);
        }

        static void RunEvery(List<Scheduled> list)
        {
            list.RemoveAll(s => s.cancelled);
            foreach (var s in list.ToList())
                if (!s.cancelled && s.frame <= Frame) Safe(s.action);
        }

        internal static void Safe(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void Reset()
        {
            Frame = 0;
            scheduled.Clear(); everyFrame.Clear(); everyFixedFrame.Clear(); routines.Clear();
            behaviours.Clear(); toStart.Clear(); toDestroy.Clear();
            GameObject.roots.Clear();
            PlayerPrefs.Load(null);
            tapPending = tapNow = false;
            inputs.Clear();
        }
    }

    public class YieldInstruction { }

    /// <summary>
    /// Only isDone is kept; Unity's AsyncOperation also has progress, priority and a completed
    /// event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected set; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal bool done;
        object waitingOn;
        int readyFrame;

        internal bool Ready()
        {
            switch (waitingOn)
            {
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return FrameLoop.Frame >= readyFrame;
            }
        }

        internal void Advance()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) Finish();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                waitingOn = current;
                readyFrame = FrameLoop.Frame + 1;
                if (Ready() && (current is Coroutine || current is AsyncOperation)) continue;
                return;
            }
        }

        internal void Finish() { done = true; stack.Clear(); }
    }

    public static class Input
    {
        /// <summary>
        /// Only button 0 can be down, and only in the frame after FrameLoop.Tap; every other button
        /// reads false, unlike Unity, which reports the real device.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && FrameLoop.tapNow; }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable, with fixed defaults; Unity's Screen.width and height can only be read and
        /// report the real window.
        /// </summary>
        public static int width { get; set; } = 750;
        public static int height { get; set; } = 1334;
    }

    /// <summary>Kept in a file between starts, as the engine keeps them: Load reads it, each change writes it.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; Save(); }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { values[key] = value; Save(); }

        /// <summary>Forgets the values in memory and reads them from the file, if any.</summary>
        public static void Load(string path)
        {
            values.Clear();
            file = path;
            if (!File.Exists(path)) return;
            foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)))
                values[kv.Key] = kv.Value is long l ? (int)l : kv.Value;
        }

        /// <summary>
        /// Writes the whole set on every change, and nothing while no file is set (Reset passes
        /// null); Unity's PlayerPrefs has a public Save and writes on it or at quit.
        /// </summary>
        static void Save()
        {
            if (file == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(values));
        }
    }

    public static class Debug
    {
        public static event Action<string> Logged;

        static void Write(string line)
        {
            Console.WriteLine(line);
            Logged?.Invoke(line);
        }

        public static void Log(object message) { Write("[log] " + message); }
        public static void LogError(object message) { Write("[error] " + message); }
        /// <summary>
        /// Only the type name and message are written, with no stack trace, unlike Unity's console
        /// entry.
        /// </summary>
        public static void LogException(Exception exception) { Write("[error] " + exception.GetType().Name + ": " + exception.Message); }
    }
}

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>Stand-in only: this machine's fixed device id.</summary>
        public static string deviceUniqueIdentifier => "device-" + Environment.MachineName;
    }
}
