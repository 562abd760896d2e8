// Stand-in for UnityEngine (Unity 3.5/4.0): coroutines and yield instructions on the virtual clock; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal bool done;
        internal object wait;
        internal double until;
        internal int pass;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress => isDone ? 1f : 0f;
        public int priority { get; set; }
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static partial class Host
    {
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        static int pass;

        // Runs the routine up to its first yield at once, as Unity does; the rest runs frame by frame.
        internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator routine, string method)
        {
            if (mb.destroyed || !Live(mb.gameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, routine = routine, method = method };
            Step(c);
            if (!c.done) routines.Add(c);
            return c;
        }

        internal static void StopRoutines(MonoBehaviour mb, string method)
        {
            foreach (var c in routines) if (c.owner == mb && (method == null || c.method == method)) c.done = true;
        }

        // One step; when the routine ends, those waiting for it go on at once, as in Unity.
        static void Step(Coroutine c)
        {
            bool more;
            c.pass = pass;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.Exception(e); more = false; }
            if (!more || c.done)
            {
                c.done = true;
                foreach (var r in routines.ToArray()) if (!r.done && r.wait == c) Step(r);
                return;
            }
            c.wait = c.routine.Current;
            if (c.wait is WaitForSeconds w) c.until = Time.now + w.seconds;
        }

        // Resumes the routines whose wait is over: after Update, or (endOfFrame) those waiting for the end of the frame.
        static void Resume(bool endOfFrame)
        {
            int n = routines.Count;
            pass++;
            for (int i = 0; i < n; i++)
            {
                var c = routines[i];
                if (c.done || c.pass == pass || (c.wait is WaitForEndOfFrame) != endOfFrame) continue;
                bool ready;
                switch (c.wait)
                {
                    case WaitForSeconds _: ready = Time.now + 1e-6 >= c.until; break;
                    case Coroutine other: ready = other.done; break;
                    case AsyncOperation op: ready = op.isDone; break;
                    case WWW www: ready = www.isDone; break;
                    default: ready = true; break;
                }
                if (ready) Step(c);
            }
        }
    }
}
