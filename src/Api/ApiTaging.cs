namespace DorreTor.Api
{
    /// <summary>
    /// Api7: 表示标签请求。
    /// </summary>
    public class ApiTaging
    {
        /// <summary>
        /// 用户标签。
        /// </summary>
        public ApiTag[] user { get; set; }

        /// <summary>
        /// 作品标签。
        /// </summary>
        public ApiTag[] image { get; set; }
    }
}
