namespace DorreTor.Api
{
    /// <summary>
    /// One page of image entries together with the links for paging.
    /// </summary>
    public class ApiRequestImages
    {
        /// <summary>
        /// API链接集合。
        /// </summary>
        public ApiLink link { get; set; }

        /// <summary>
        /// 本次API要获取的
        /// </summary>
        public ApiRequestImage[] data { get; set; }
    }
}
