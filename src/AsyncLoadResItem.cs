/*
 * Data holders for asynchronous resource loading: a pending load with its path, type, unload mode
 * and expiry plus the callbacks waiting on it, and a resettable record for instantiate callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AsyncLoadResItem
{
	public string Path;
	public EUnloadResType UnloadResType;
    public float ExpireTime;

	public Type ResType;
	public List<AsyncLoadCallback> CallbackList = new List<AsyncLoadCallback>();
}

public class AsyncLoadCallback
{
	public ResLoadCallback OnAsyncLoadFinish;
	public object Param1;
}

public class AsyncInstantiateCallback
{
	public ResInstantiateCallback fnResInstantiateCallback;
	public Transform Parent;
	public object Param1;

	public void Reset()
	{
		fnResInstantiateCallback = null;
		Parent = null;
		Param1 = null;
	}
}
