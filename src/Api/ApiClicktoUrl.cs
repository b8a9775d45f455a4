namespace DorreTor.Api
{
    /// <summary>
    /// One promotion entry for a region, placed by its key.
    /// </summary>
    public class ApiClicktoUrl
    {
        /// <summary>
        /// 表示URL的名称。
        /// </summary>
        /// <value>The name.</value>
        public string name { get; set; }

        /// <summary>
        /// 表示URL的链接。
        /// </summary>
        /// <value>The link.</value>
        public string link { get; set; }

        /// <summary>
        /// 表示推广位置的key值。
        /// </summary>
        /// <value>The key.</value>
        public string key { get; set; }
    }
}
