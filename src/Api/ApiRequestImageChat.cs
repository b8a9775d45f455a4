namespace DorreTor.Api
{
    /// <summary>
    /// Same paging shape as ApiRequestImages, with an extra hot list and the name of the catalog it
    /// serves.
    /// </summary>
    public class ApiRequestImageChat
    {
        /// <summary>
        /// 表示当前API是为哪个目录服务的。
        /// </summary>
        public string api { get; set; }
        /// <summary>
        /// 表示最热图片列表
        /// </summary>
        public ApiRequestImage[] tops { get; set; }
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
