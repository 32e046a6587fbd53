/*
 * Reuses instances of T through a stack: Spawn pops one or constructs it, Recycle pushes it back
 * up to a cap, and a counter tracks objects handed out and not yet returned.
 */
using System.Collections;
using System.Collections.Generic;
using MMLib;

/// <summary>
/// Pool of reusable class instances
/// so T must have a non-argument constructor
/// </summary>
/// <typeparam name="T"></typeparam>
public class ClassObjectPool<T> where T : class, new()
{
    public int NoRecycleCount
    {
        get
        {
            return m_nNoRecycleCount;
        }
    }
    
    public ClassObjectPool(int maxCount)
	{
		m_nMaxCount = maxCount;
        m_PoolStack = new Stack<T>(maxCount);
		m_nNoRecycleCount = 0;
	}
	
	/// <summary>
	/// With bCreateIfEmpty false and an empty stack, returns null without touching the counter.
	/// </summary>
	public T Spawn(bool bCreateIfEmpty = true)
	{
        var retObject = default(T);
		if (m_PoolStack.Count > 0)
		{
			retObject = m_PoolStack.Pop();
            ++m_nNoRecycleCount;
		}
		else if (bCreateIfEmpty == true)
		{
            retObject = new T();
            ++m_nNoRecycleCount;
		}

        return retObject;
	}
	
	public bool Recycle(T obj)
    {
        if (obj == null)
		{
            return false;
		}

		// The counter drops even when a full pool discards the object, so it counts outstanding
		// objects rather than pooled ones.
		--m_nNoRecycleCount;
		// A maxCount of zero or less means no cap.
		if (m_nMaxCount > 0 && m_PoolStack.Count >= m_nMaxCount)
		{
            return false;
		}
		
		m_PoolStack.Push(obj);
        return true;
    }

    /// <summary>
    /// Pushes maxCount new objects on top of whatever the stack holds and leaves the counter
    /// unchanged.
    /// </summary>
    public void Preload()
    {
        for (int nIndex = 0; nIndex < m_nMaxCount; ++nIndex)
        {
            var obj = new T();
            m_PoolStack.Push(obj);
        }
    }

    protected Stack<T> m_PoolStack;
    protected int m_nMaxCount;
    protected int m_nNoRecycleCount;
}
