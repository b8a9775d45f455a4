namespace DorreTor.Api
{
    /// <summary>
    /// A single download link with its size in bytes.
    /// </summary>
    public class LoadImage
    {
        /// <summary>
        /// 表示图片的链接。
        /// </summary>
        public string url;

        /// <summary>
        /// 图片的大小，单位为字节。
        /// </summary>
        public int size;
    }
}
