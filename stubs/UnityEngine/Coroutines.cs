// Plain stand-in for Unity's Time and coroutines (Coroutine, yield instructions), written for this port.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a frame clock and runs coroutines against it. Time.Advance counts a frame and adds its
    /// scaled and unscaled step. Coroutines.Start runs a routine up to its first yield, and each
    /// later RunFrame call resumes the routines whose wait has ended; RunFrame(true) takes only
    /// those waiting for end of frame, and RunFrame(false) takes the rest. Each Coroutine holds a
    /// stack of enumerators, so a yielded IEnumerator runs nested until it ends. YieldFrame stops a
    /// routine from resuming in the frame it yielded in, unless it waits on another coroutine.
    /// </summary>
    public class Time
    {
        private static double _time;
        private static double _unscaledTime;
        private static float _deltaTime;
        private static float _unscaledDeltaTime;
        private static float _timeScale = 1f;
        private static int _frameCount;

        internal static double TimeExact { get { return _time; } }
        internal static double UnscaledTimeExact { get { return _unscaledTime; } }

        public static float time { get { return (float)_time; } }
        public static float deltaTime { get { return _deltaTime; } }
        public static float unscaledTime { get { return (float)_unscaledTime; } }
        public static float unscaledDeltaTime { get { return _unscaledDeltaTime; } }
        public static int frameCount { get { return _frameCount; } }

        public static float timeScale
        {
            get { return _timeScale; }
            set
            {
                if (value < 0f)
                {
                    throw new ArgumentException("Time.timeScale can't be negative");
                }
                _timeScale = value;
            }
        }

        internal static void Advance(float dt)
        {
            _frameCount++;
            _unscaledDeltaTime = dt;
            _unscaledTime += dt;
            // Unity caps deltaTime at Time.maximumDeltaTime; here the scaled step is taken whole,
            // however long it is.
            _deltaTime = dt * _timeScale;
            _time += _deltaTime;
        }

        internal static void Reset()
        {
            _time = 0;
            _unscaledTime = 0;
            _deltaTime = 0f;
            _unscaledDeltaTime = 0f;
            _timeScale = 1f;
            _frameCount = 0;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal object Waiting;
        internal double ResumeAt;
        internal int YieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            Owner = owner;
            Root = root;
            Stack.Push(root);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly double _until;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
            _until = Time.UnscaledTimeExact + time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get { return Time.UnscaledTimeExact < _until - 1e-5; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !_predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return _predicate(); }
        }
    }

    /// <summary>Runs coroutines: each starts at once up to its first yield and resumes in the frame's coroutine phase.</summary>
    internal static class Coroutines
    {
        private static readonly List<Coroutine> Running = new List<Coroutine>();
        private static readonly object EndOfFrame = new object();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            Running.Add(c);
            Advance(c);
            return c;
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in Running.ToArray())
            {
                if (c.Owner == owner && ReferenceEquals(c.Root, routine))
                {
                    Finish(c);
                }
            }
        }

        public static void Stop(Coroutine c)
        {
            Finish(c);
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in Running.ToArray())
            {
                if (ReferenceEquals(c.Owner, owner))
                {
                    Finish(c);
                }
            }
        }

        public static void Clear()
        {
            Running.Clear();
        }

        private static void Finish(Coroutine c)
        {
            c.Done = true;
            c.Stack.Clear();
            Running.Remove(c);
        }

        public static void RunFrame(bool endOfFrame)
        {
            foreach (Coroutine c in Running.ToArray())
            {
                if (c.Done)
                {
                    continue;
                }
                if (endOfFrame != ReferenceEquals(c.Waiting, EndOfFrame))
                {
                    continue;
                }
                if (!endOfFrame && c.YieldFrame >= Time.frameCount && !(c.Waiting is Coroutine))
                {
                    // What yielded during this frame resumes in a later one.
                    continue;
                }
                if (IsReady(c))
                {
                    Advance(c);
                }
            }
        }

        private static bool IsReady(Coroutine c)
        {
            object w = c.Waiting;
            if (w == null || ReferenceEquals(w, EndOfFrame))
            {
                return true;
            }
            if (w is WaitForSeconds)
            {
                return Time.TimeExact >= c.ResumeAt - 1e-5;
            }
            Coroutine other = w as Coroutine;
            if (other != null)
            {
                return other.Done;
            }
            AsyncOperation op = w as AsyncOperation;
            if (op != null)
            {
                return op.isDone;
            }
            IEnumerator custom = w as IEnumerator;
            if (custom != null)
            {
                return !custom.MoveNext();
            }
            return true;
        }

        private static void Advance(Coroutine c)
        {
            c.Waiting = null;
            c.YieldFrame = Time.frameCount;
            while (!c.Done && c.Stack.Count > 0)
            {
                IEnumerator top = c.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Finish(c);
                    Debug.LogException(e, c.Owner);
                    return;
                }
                if (c.Done)
                {
                    return;
                }
                if (!moved)
                {
                    c.Stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction)
                {
                    if (((CustomYieldInstruction)y).keepWaiting)
                    {
                        c.Waiting = y;
                        return;
                    }
                    continue;
                }
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    c.Stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds)
                {
                    c.ResumeAt = Time.TimeExact + ((WaitForSeconds)y).Seconds;
                    c.Waiting = y;
                    return;
                }
                if (y is WaitForEndOfFrame)
                {
                    c.Waiting = EndOfFrame;
                    return;
                }
                if (y is Coroutine && ((Coroutine)y).Done)
                {
                    continue;
                }
                if (y is AsyncOperation && ((AsyncOperation)y).isDone)
                {
                    continue;
                }
                c.Waiting = y;
                return;
            }
            if (!c.Done)
            {
                Finish(c);
            }
        }
    }
}
