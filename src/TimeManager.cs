/*
 * Schedules callbacks on an integer clock that advances only by the deltas the caller passes to
 * OnUpdate. Invoke stores an absolute due time, and OnUpdate runs and recycles each entry whose
 * time has been reached. Entries come from a pool of 50 and return to it when they run or are
 * cancelled. Initialize must run before any other call, because the pool and the list are created
 * there.
 */
using UnityEngine;
using System.Collections.Generic;
using MMLib;

public class TimeManager : MMSingleton<TimeManager>
{
    public class TimeEntity
    {
        public TimeFunction Function;
        public int Time;
    }
    public delegate void TimeFunction();

    protected ClassObjectPool<TimeEntity> m_TimeEntityPool;
    protected List<TimeEntity> m_TimeEntityList;
    protected int m_nUpdateTimer;

    /// <summary>
    /// Terminate clears this flag and the list, so a later Initialize builds a new pool and resets
    /// the clock to zero.
    /// </summary>
    protected bool m_bInitialized;

    public TimeManager()
    {

    }

    public void Initialize()
    {
        if (m_bInitialized)
        {
            return;
        }

        m_TimeEntityPool = new ClassObjectPool<TimeEntity>(50);
        m_TimeEntityList = new List<TimeEntity>();
        m_nUpdateTimer = 0;

        m_bInitialized = true;
    }

    public void Terminate()
    {
        m_bInitialized = false;
        m_TimeEntityList.Clear();
    }

    public void Invoke(TimeFunction function, int time)
    {
        TimeEntity timeEntity = m_TimeEntityPool.Spawn(true);
        timeEntity.Function = function;
        // Example: with the clock at 300 and time 100, the entry is due at 400; a zero or negative
        // time runs on the next OnUpdate.
        timeEntity.Time = time + m_nUpdateTimer;
        m_TimeEntityList.Add(timeEntity);
    }

    public void CancelInvoke(TimeFunction function)
    {
        // Walking backwards keeps the unvisited indices valid after RemoveAt.
        for (int index = m_TimeEntityList.Count - 1; index >= 0; --index )
        {
            TimeEntity timeEntity = m_TimeEntityList[index];
            // Every entry holding this delegate is removed, not just the first; delegate equality
            // compares both target and method.
            if (timeEntity.Function != null && timeEntity.Function == function)
            {
                m_TimeEntityList.RemoveAt(index);
                m_TimeEntityPool.Recycle(timeEntity);
            }
        }
    }

    public void OnUpdate(int nUpdateDelta)
    {
        m_nUpdateTimer += nUpdateDelta;

        // Walking backwards keeps unvisited indices valid after RemoveAt. Callbacks due together
        // run newest first. A due entry leaves the list before its callback runs, so a CancelInvoke
        // there cannot recycle it again; if that call shrinks the list, the index is pulled back.
        for (int index = m_TimeEntityList.Count - 1; index >= 0; --index)
        {
            TimeEntity timeEntity = m_TimeEntityList[index];
            if (m_nUpdateTimer >= timeEntity.Time)
            {
                m_TimeEntityList.RemoveAt(index);
                if (timeEntity.Function != null)
                {
                    timeEntity.Function();
                }
                
                m_TimeEntityPool.Recycle(timeEntity);
                if (index > m_TimeEntityList.Count)
                {
                    index = m_TimeEntityList.Count;
                }
            }
        }
    }
}
