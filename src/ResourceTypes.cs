using UnityEngine;

/// <summary>
/// When a loaded resource may be unloaded. Order matters: ReleaseResource unloads every type
/// below AnyState at once, AnyState stays resident, Time waits for its expiry in OnUpdate.
/// </summary>
public enum EUnloadResType
{
    Loaded,
    AnyState,
    Time,
}

/// <summary>
/// Async load priority; lower values load first. Max is the number of levels.
/// </summary>
public enum ELoadRequestPrior
{
    High,
    Middle,
    Low,
    Max,
}

public enum EResourceStatus
{
    Waiting,
    Loaded,
}

public delegate void ResLoadCallback(ResourceItem item, object param1);

public delegate void ResInstantiateCallback(GameObject cloneObject, object param1);
