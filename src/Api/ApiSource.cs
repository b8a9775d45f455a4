namespace DorreTor.Api
{
    /// <summary>
    /// One picture source: whether it is on and which tag IDs it uses.
    /// </summary>
    public class ApiSource
    {
        /// <summary>
        /// 是否打开？
        /// </summary>
        public bool open { get; set; }

        /// <summary>
        /// 标签IDs。
        /// </summary>
        public int[] data { get; set; }
    }
}
