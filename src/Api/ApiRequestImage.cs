/*
 * Image entry returned by image APIs, nesting related entries in tops and inheriting change
 * notification from NotifyBaseClass.
 */
using DorreTor.Data;
namespace DorreTor.Api
{
    public class ApiRequestImage : NotifyBaseClass
    {
        public int user_id { get; set; }

        public string content { get; set; }

        public string created { get; set; }

        public string posts { get; set; }

        public string top { get; set; }
        public string nick_name { get; set; }

        public string face { get; set; }
        public int top_hits { get; set; }
        public int reply_num { get; set; }
        public int is_top { get; set; }
        /// <summary>
        /// 该身份的其他推荐作品。
        /// </summary>
        public ApiRequestImage[] tops { get; set; }
        /// <summary>
        /// Passes only top_hits to NotifyPropertyChanged, so callers who change that count must
        /// call this afterwards; the other auto-properties raise nothing themselves.
        /// </summary>
        public void Notify()
        {
            this.NotifyPropertyChanged(p => p.top_hits);
        }

    }
}
