namespace DorreTor.Api
{
    /// <summary>
    /// Api6: 表示服务端是否需要同步用户的数据。
    /// </summary>
    public class ApiSync
    {
        /// <summary>
        /// 表示是否需要同步客户端的数据。
        /// </summary>
        public bool sync { get; set; }

        /// <summary>
        ///  表示信息的内容。
        /// </summary>
        public string info { get; set; }

        /// <summary>
        /// 表示数据集合。
        /// </summary>
        public ApiSyncItem[] data { get; set; }
    }
}
