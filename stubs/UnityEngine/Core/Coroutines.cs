// Stand-in for Unity's coroutine types: YieldInstruction, WaitForSeconds, WaitForEndOfFrame, Coroutine, CustomYieldInstruction, AsyncOperation, ResourceRequest.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    // A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        int m_WaitFrame;
        float m_WaitUntil;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }

        internal void Stop() { m_Done = true; }

        internal bool Ready()
        {
            if (m_Wait is WaitForEndOfFrame)
            {
                return Engine.s_EndPhase && Engine.s_Frame >= m_WaitFrame;
            }
            if (Engine.s_EndPhase || Engine.s_Frame <= m_WaitFrame)
            {
                return false;
            }
            if (m_Wait is WaitForSeconds)
            {
                return Time.time >= m_WaitUntil;
            }
            if (m_Wait is Coroutine)
            {
                return ((Coroutine)m_Wait).m_Done;
            }
            return !(m_Wait is AsyncOperation) || ((AsyncOperation)m_Wait).isDone;
        }

        internal void Advance()
        {
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_Done = true;
                    return;
                }
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0 && !m_Done)
                    {
                        m_Done = true;
                        Engine.s_Coroutines.ForEach(c => { if (c.m_Wait == this && !c.m_Done && Engine.s_InStep && !Engine.s_EndPhase) c.Advance(); });
                    }
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator)
                {
                    m_Stack.Push((IEnumerator)cur);
                    continue;
                }
                m_Wait = cur;
                m_WaitFrame = cur is WaitForEndOfFrame && (!Engine.s_InStep || Engine.s_EndPhase) ? Engine.s_Frame + 1 : Engine.s_Frame;
                m_WaitUntil = cur is WaitForSeconds ? Time.time + ((WaitForSeconds)cur).m_Seconds : 0f;
                return;
            }
        }
    }

    // Completes in the frame after it was made (Resources.LoadAsync, LoadSceneAsync, AssetBundle.LoadAssetAsync).
    public class AsyncOperation : YieldInstruction
    {
        readonly int m_Frame = Engine.s_Frame;
        internal Action m_Finish;
        bool m_Done;
        float m_Progress;

        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// In this stub, progress reads 0 until the operation is done, except that it is held at
        /// 0.9 while allowSceneActivation is false. Unity reports progress rising while the load
        /// runs.
        /// </summary>
        public float progress { get { return m_Done ? 1f : m_Progress; } }
        public bool allowSceneActivation { get; set; } = true;

        internal AsyncOperation Schedule(Action finish)
        {
            m_Finish = finish;
            Engine.s_Operations.Add(this);
            return this;
        }

        internal void Tick()
        {
            if (Engine.s_Frame <= m_Frame)
            {
                return;
            }
            if (!allowSceneActivation)
            {
                m_Progress = 0.9f;
                return;
            }
            Complete();
        }

        internal void Complete()
        {
            if (m_Done)
            {
                return;
            }
            Engine.s_Operations.Remove(this);
            m_Finish();
            m_Done = true;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { Complete(); return m_Asset; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object[] m_Assets = new Object[0];
        public Object asset { get { Complete(); return m_Assets.Length > 0 ? m_Assets[0] : null; } }
        public Object[] allAssets { get { Complete(); return m_Assets; } }
    }
}
