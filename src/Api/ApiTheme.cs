using System.Collections.Generic;

namespace DorreTor.Api
{
    /// <summary>
    /// Api8: 表示主题请求。
    /// </summary>
    public class ApiTheme
    {
        /// <summary>
        /// 本月主题。
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 所有主题。
        /// </summary>
        public List<Theme> data { get; set; }
    }
}
