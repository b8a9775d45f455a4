namespace DorreTor.Api
{
    /// <summary>
    ///  Api5: 表示返回和上传ip对应的clickto。
    /// </summary>
    public class ApiClickto
    {
        /// <summary>
        /// 表示根据IP查询的结果的国家。
        /// </summary>
        public string analyze { get; set; }

        /// <summary>
        /// 表示国家对应的应用。
        /// </summary>
        public Api2ClicktoApp apps { get; set; }

        /// <summary>
        /// 表示国家对应的推广列表。
        /// </summary>
        public ApiClicktoUrl[] urls { get; set; }

    }
}
