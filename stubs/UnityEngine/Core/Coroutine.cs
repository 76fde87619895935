// Stand-in for the engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's yield instructions and runs each coroutine as a stack of nested
    /// enumerators: Advance steps the top one until it yields something to wait on, and IsReady
    /// tells PlayerLoop when to resume it.
    /// </summary>
    public class YieldInstruction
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

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_waitUntil;

        public WaitForSecondsRealtime(float time)
        {
            m_waitUntil = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < m_waitUntil; }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return m_predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;

        public bool isDone
        {
            get { return m_isDone; }
        }

        public float progress
        {
            // Progress is only ever 0 or 1 in this stub, unlike Unity, which reports fractional
            // progress while an operation runs.
            get { return m_isDone ? 1.0f : 0.0f; }
        }

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            m_isDone = true;
            if (completed != null)
            {
                completed(this);
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            None,
            Frame,
            Seconds,
            FixedUpdate,
            EndOfFrame,
            Condition
        }

        internal readonly MonoBehaviour m_owner;
        internal string m_methodName;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Wait m_wait;
        int m_readyFrame;
        float m_readyTime;
        Func<bool> m_condition;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner;
            m_methodName = methodName;
            m_stack.Push(routine);
            PlayerLoop.s_coroutines.Add(this);
        }

        internal bool Runs(IEnumerator routine)
        {
            return m_stack.Contains(routine);
        }

        internal void Stop()
        {
            m_done = true;
            m_stack.Clear();
            m_owner.m_coroutines.Remove(this);
            PlayerLoop.s_coroutines.Remove(this);
        }

        internal bool IsReady(Wait phase)
        {
            if (m_done)
            {
                return false;
            }
            switch (m_wait)
            {
                case Wait.Frame:
                    return phase == Wait.Frame && Time.frameCount >= m_readyFrame;
                case Wait.Seconds:
                    return phase == Wait.Frame && Time.frameCount >= m_readyFrame && Time.time >= m_readyTime;
                case Wait.FixedUpdate:
                    return phase == Wait.FixedUpdate;
                case Wait.EndOfFrame:
                    return phase == Wait.EndOfFrame;
                case Wait.Condition:
                    return phase == Wait.Frame && Time.frameCount >= m_readyFrame && !m_condition();
            }
            return false;
        }

        internal void Advance()
        {
            m_wait = Wait.None;
            while (m_stack.Count > 0 && !m_done)
            {
                IEnumerator top = m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    PlayerLoop.LogException(e);
                    Stop();
                    return;
                }
                if (m_done)
                {
                    return;
                }
                if (!moved)
                {
                    m_stack.Pop();
                    continue;
                }
                object current = top.Current;
                m_readyFrame = Time.frameCount + 1;
                if (current == null)
                {
                    m_wait = Wait.Frame;
                    return;
                }
                if (current is WaitForSeconds)
                {
                    m_wait = Wait.Seconds;
                    m_readyTime = Time.time + ((WaitForSeconds)current).m_Seconds;
                    return;
                }
                if (current is WaitForFixedUpdate)
                {
                    m_wait = Wait.FixedUpdate;
                    return;
                }
                if (current is WaitForEndOfFrame)
                {
                    m_wait = Wait.EndOfFrame;
                    return;
                }
                if (current is Coroutine)
                {
                    Coroutine other = (Coroutine)current;
                    if (other.m_done)
                    {
                        continue;
                    }
                    m_wait = Wait.Condition;
                    m_condition = () => !other.m_done;
                    return;
                }
                if (current is AsyncOperation)
                {
                    AsyncOperation op = (AsyncOperation)current;
                    m_wait = Wait.Condition;
                    m_condition = () => !op.isDone;
                    return;
                }
                if (current is CustomYieldInstruction)
                {
                    CustomYieldInstruction cyi = (CustomYieldInstruction)current;
                    if (!cyi.keepWaiting)
                    {
                        m_wait = Wait.Frame;
                        return;
                    }
                    m_wait = Wait.Condition;
                    m_condition = () => cyi.keepWaiting;
                    return;
                }
                if (current is IEnumerator)
                {
                    m_stack.Push((IEnumerator)current);
                    continue;
                }
                m_wait = Wait.Frame;
                return;
            }
            if (!m_done)
            {
                Stop();
            }
        }
    }
}
