namespace DorreTor.Api
{
    /// <summary>
    /// Api2: 表示客户端更新请求。
    /// </summary>
    public class ApiVersion
    {
        /// <summary>
        /// 表示最新的版本。
        /// </summary>
        public int version_code { get; set; }
        /// <summary>
        /// 表示最神的版本名称
        /// </summary>
        public string version_name { get; set; }

        /// <summary>
        /// 表示预留平台区分
        /// </summary>
        public int client_id { get; set; }
        /// <summary>
        /// 表示更新描述。
        /// </summary>
        public string descripation { get; set; }

        /// <summary>
        /// 表示下载地址。
        /// </summary>
        public string download { get; set; }
    }
}
