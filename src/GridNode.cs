/// <summary>
/// 节点信息,包括静态阻挡,动态阻挡,区域,高度等
/// </summary>
public struct GridNode
{

    public const byte FlagNone = 0x00;
    public const byte FlagStaticBlock = 0x01;
    public const byte FlagWalkable = 0x02;
    public const byte FlagWalkable_1 = 0x04;
    public const byte FlagWalkable_2 = 0x08;
    public const byte FlagWalkable_3 = 0x10;

    /// <summary>
    /// 节点标记
    /// </summary>
    public byte nFlag;
    /// <summary>
    /// 动态阻挡
    /// </summary>
    public byte nDynamicBlock;
    /// <summary>
    /// 节点高度
    /// </summary>
    public float fHeight;
    /// <summary>
    /// 加动态阻挡,最多叠加128
    /// </summary>
    public void AddBlock()
    {
        // Each AddBlock should be matched by one ReleaseBlock; the count stops at 128, so extra
        // adds past that are lost and the node frees early.
        if (nDynamicBlock < 128)
        {
            ++nDynamicBlock;
        }
    }
    /// <summary>
    /// 解除动态阻挡
    /// </summary>
    public void ReleaseBlock()
    {
        // Releasing at zero does nothing, so an unmatched release cannot wrap the byte to 255.
        if (nDynamicBlock > 0)
        {
            --nDynamicBlock;
        }
    }
    /// <summary>
    /// 是否被阻挡
    /// </summary>
    public bool IsBlocked()
    {
        // A node counts as blocked if either the static flag is set or any dynamic block is still
        // held.
        return (IsEnable(FlagStaticBlock) || IsDynamicBlocked());
    }
    /// <summary>
    /// 是否动态阻挡
    /// </summary>
    public bool IsDynamicBlocked()
    {
        return (nDynamicBlock > 0);
    }
    /// <summary>
    /// 动态阻挡数量
    /// </summary>
    public int GetDynamicBlock()
    {
        return nDynamicBlock;
    }
    /// <summary>
    /// 静态阻挡
    /// </summary>
    public bool IsStaticBlocked()
    {
        return IsEnable(FlagStaticBlock);
    }
    /// <summary>
    /// 启用区域
    /// </summary>
    public void EnableFlag(byte nFlagBit)
    {
        // Flags are bit masks, so several areas can be enabled at once, e.g. FlagWalkable |
        // FlagWalkable_1 sets 0x06.
        nFlag |= nFlagBit;
    }
    /// <summary>
    /// 禁用区域
    /// </summary>
    public void DisableFlag(byte nFlagBit)
    {
        nFlag &= (byte)~nFlagBit;
    }
    /// <summary>
    /// 查询区域是否启用
    /// </summary>
    public bool IsEnable(byte nFlagBit)
    {
        // True if any bit of the mask is set, not all of them.
        return (nFlag & nFlagBit) == 0 ? false : true;
    }
}
