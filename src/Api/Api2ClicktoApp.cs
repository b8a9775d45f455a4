namespace DorreTor.Api
{
    /// <summary>
    /// 表示当前下载的应用。
    /// </summary>
    public class Api2ClicktoApp
    {
        /// <summary>
        /// 表示应用的名称。
        /// </summary>
        /// <value>The name.</value>
        public string name { get; set; }

        /// <summary>
        /// 表示应用在Windows Store中的ID。
        /// </summary>
        /// <value>The store.</value>
        public string windows_store { get; set; }

        /// <summary>
        /// 表示应用在Versions中的ID
        /// </summary>
        /// <value>The app.</value>
        public string windows_app { get; set; }
    }
}
