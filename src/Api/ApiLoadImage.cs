namespace DorreTor.Api
{
    /// <summary>
    /// Api9: 表示请求需要下载额图片。
    /// </summary>
    public class ApiLoadImage
    {
        /// <summary>
        /// 表示当前的UTC时间。
        /// </summary>
        public long stime;

        /// <summary>
        /// 表示每日新图的截至时间。
        /// </summary>
        public long etime;

        /// <summary>
        /// 表示每日新图的衍生链接。
        /// </summary>
        public string link;

        /// <summary>
        /// 表示view签名。
        /// </summary>
        public string view;

        /// <summary>
        /// 表示当前图片编号。
        /// </summary>
        public string number;

        /// <summary>
        /// 表示非WindowsPhone的图片链接。
        /// </summary>
        public LoadImage heng;

        /// <summary>
        /// 表示WindowsPhone的图片链接。
        /// </summary>
        public LoadImage shu;
    }
}
