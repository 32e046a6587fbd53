namespace BELVOLOR {
    /// <summary>
    /// Progress report for the update; NowSize counts up toward TotalSize, so percent is NowSize /
    /// TotalSize, e.g. 512 of 2048 gives 25%.
    /// </summary>
    public class UpdatingEventArgs {
        /// <summary>
        /// 消息（即时）
        /// </summary>
        public string Msg;

        /// <summary>
        /// 状态（当前处于哪个阶段：加载配置，加载资源列表，下载资源）
        /// </summary>
        public UpdateStatus Status;

        /// <summary>
        /// 总大小
        /// </summary>
        public ulong TotalSize;

        /// <summary>
        /// 已加载大小
        /// </summary>
        public ulong NowSize;
    }
}
