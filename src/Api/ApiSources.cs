/*
 * Settings for three image sources, each an open flag with optional tag IDs.
 */
namespace DorreTor.Api
{
    public class ApiSources
    {
        /// <summary>
        /// 我的作品区。
        /// </summary>
        public ApiSource local { get; set; }

        /// <summary>
        /// 下载作品区。
        /// </summary>
        public ApiSource loved { get; set; }

        /// <summary>
        /// 推荐作品区。
        /// </summary>
        public ApiSource category { get; set; }

        /// <summary>
        /// Opens only local by default; category alone gets an empty ID array, so local and loved
        /// keep data null.
        /// </summary>
        public ApiSources()
        {
            local = new ApiSource() { open = true };
            loved = new ApiSource() { open = false };
            category = new ApiSource() { open = false, data = new int[] { } };
        }

    }
}
