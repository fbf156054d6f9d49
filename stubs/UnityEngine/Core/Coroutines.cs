// Stand-in for the Unity engine's coroutines and yield instructions, resumed by PlayerLoop at Unity's points of the frame; no CustomYieldInstruction/WaitUntil family.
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

    /// <summary>
    /// Unity's priority property is absent.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        float m_Progress;
        public bool isDone { get; private set; }
        public float progress { get { return isDone ? 1f : m_Progress; } }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal void SetProgress(float p) { m_Progress = p; }
        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, Frame, Seconds, EndOfFrame, FixedUpdate, Async, Routine }

        static readonly List<Coroutine> running = new List<Coroutine>();

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly List<Coroutine> waiters = new List<Coroutine>();
        bool done;
        Wait wait;
        float until;
        AsyncOperation operation;
        int stepFrame;

        Coroutine(MonoBehaviour owner, IEnumerator root) { this.owner = owner; this.root = root; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            owner.coroutines.Add(c);
            running.Add(c);
            c.Step();
            return c;
        }

        internal void Stop()
        {
            if (done) return;
            done = true;
            owner.coroutines.Remove(this);
            running.Remove(this);
        }

        void Finish()
        {
            Stop();
            foreach (var w in waiters.ToArray())
                if (!w.done && w.owner) w.Step();
            waiters.Clear();
        }

        void Step()
        {
            while (true)
            {
                stepFrame = Time.frameCount;
                wait = Wait.None;
                bool more;
                try { more = root.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done) return;
                if (!more) { Finish(); return; }
                var y = root.Current;
                switch (y)
                {
                    case WaitForSeconds s: wait = Wait.Seconds; until = Time.time + s.seconds; return;
                    case WaitForEndOfFrame _: wait = Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: wait = Wait.FixedUpdate; return;
                    case AsyncOperation op: wait = op.isDone ? Wait.Frame : Wait.Async; operation = op; return;
                    case Coroutine c:
                        if (c.done) continue;
                        wait = Wait.Routine; c.waiters.Add(this); return;
                    case IEnumerator e:
                        var child = Start(owner, e);
                        if (child.done) continue;
                        wait = Wait.Routine; child.waiters.Add(this); return;
                    default: wait = Wait.Frame; return;
                }
            }
        }

        bool Ready(Wait phase)
        {
            if (done || !owner) return false;
            switch (wait)
            {
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
                case Wait.FixedUpdate: return phase == Wait.FixedUpdate;
                case Wait.Frame: return phase == Wait.Frame && stepFrame < Time.frameCount;
                case Wait.Seconds: return phase == Wait.Frame && stepFrame < Time.frameCount && Time.time >= until;
                case Wait.Async: return phase == Wait.Frame && stepFrame < Time.frameCount && operation.isDone;
            }
            return false;
        }

        internal static void ResumeAll(Wait phase)
        {
            foreach (var c in running.ToArray())
                if (c.Ready(phase)) c.Step();
        }

        internal static void Clear()
        {
            foreach (var c in running.ToArray()) c.Stop();
            running.Clear();
        }
    }
}
