namespace DorreTor.Api
{
    /// <summary>
    /// Pairs a published key with the address that key maps to.
    /// </summary>
    public class ApiSyncItem
    {
        /// <summary>
        /// 表示公布给消息的key值。
        /// </summary>
        /// <value>The key.</value>
        public string key { get; set; }

        /// <summary>
        /// 表示key值对应的地址。
        /// </summary>
        /// <value>The URL.</value>
        public string url { get; set; }
    }
}
