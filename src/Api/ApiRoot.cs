using System.Collections.Generic;
using System.Linq;

namespace DorreTor.Api
{
    /// <summary>
    /// Holds the service addresses the client reads at startup, grouped by area; nested objects may
    /// be null when absent.
    /// </summary>
    public class ApiRoot : ApiBase
    {
        /// <summary>
        /// One browsing category; id is the key GetBrowse matches against.
        /// </summary>
        public class ApiBrowse
        {
            public string id { get; set; }
            public string name { get; set; }
            public string image { get; set; }
            /// <summary>
            /// Address used to load this category's listing.
            /// </summary>
            public string api { get; set; }
            public string description { get; set; }
        }
        /// <summary>
        /// 首页按钮分类
        /// </summary>
        public string home { get; set; }
        /// <summary>
        /// 首页摇奖按钮
        /// </summary>
        public string tryluck { get; set; }
        /// <summary>
        /// 浏览分类
        /// </summary>
        public List<ApiBrowse> browse { get; set; }
        /// <summary>
        /// 按编号获取分类
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public ApiBrowse GetBrowse(string key)
        {
            // Returns null when no entry matches or key is null, and throws if browse itself is
            // null. Ids compare by exact, case-sensitive string equality, and on duplicate ids the
            // first entry wins.
            return browse.FirstOrDefault(o => o.id == key);
        }
        /// <summary>
        /// 推荐分类
        /// </summary>
        public ApiBrowse imagehelp;
        /// <summary>
        /// 标签
        /// </summary>
        public class ApiTag
        {
            /// <summary>
            /// 标签云
            /// </summary>
            public string cloud { get; set; }
            /// <summary>
            /// 标签搜索 
            /// </summary>
            public string search { get; set; }
        }
        /// <summary>
        /// 标签
        /// </summary>
        public ApiTag tag { get; set; }
        /// <summary>
        /// 用户
        /// </summary>
        public class ApiUser
        {
            /// <summary>
            /// 登录
            /// </summary>
            public string login { get; set; }
            /// <summary>
            /// 注册
            /// </summary>
            public string register { get; set; }
            /// <summary>
            /// 添加喜欢
            /// </summary>
            public string love { get; set; }
            /// <summary>
            /// 用户初始化
            /// </summary>
            public string init { get; set; }
            /// <summary>
            /// 账户信息
            /// </summary>
            public string account { get; set; }
            /// <summary>
            /// 登录设备间同步
            /// </summary>
            public string sync { get; set; }
            /// <summary>
            /// 同步状态
            /// </summary>
            public string sync_state { get; set; }
            /// <summary>
            /// 自动壁纸
            /// </summary>
            public string auto_wallpaper_options { get; set; }
            /// <summary>
            /// 商品
            /// </summary>
            public string goods { get; set; }
        }
        /// <summary>
        /// 用户
        /// </summary>
        public ApiUser user { get; set; }
        /// <summary>
        /// 游戏相关
        /// </summary>
        public class ApiGame
        {
            /// <summary>
            /// 积木游戏
            /// </summary>
            public class ApiPuzzle
            {
                /// <summary>
                /// 获取得分
                /// </summary>
                public string get_score { get; set; }
                /// <summary>
                /// 设置得分
                /// </summary>
                public string set_score { get; set; }
            }
            /// <summary>
            /// 拼图游戏
            /// </summary>
            public ApiPuzzle puzzle { get; set; }
        }
        /// <summary>
        /// 游戏相关
        /// </summary>
        public ApiGame game { get; set; }
        /// <summary>
        /// 更多信息
        /// </summary>
        public class MoreInfo
        {
            /// <summary>
            /// Each member holds one service address for a miscellaneous feature; null when the
            /// service omits it.
            /// </summary>
            public string showinfo { get; set; }
            public string loadimage { get; set; }
            public string feedback { get; set; }
            public string exception { get; set; }
            public string version { get; set; }
            public string recommend { get; set; }
            public string number_download { get; set; }
            public string auto_wallpaper { get; set; }
            public string artist_history { get; set; }
            public string artist_upload { get; set; }
            public string advert_welcome { get; set; }
            public string exchange_apps { get; set; }
            /// <summary>
            /// Separate from the root imagehelp field, which is a whole category object rather than
            /// an address.
            /// </summary>
            public string imagehelp { get; set; }
        }
        /// <summary>
        /// 更多
        /// </summary>
        public MoreInfo more { get; set; }
        /// <summary>
        /// 过虑
        /// </summary>
        public bool filter { get; set; }
        /// <summary>
        /// 主题
        /// </summary>
        public List<Theme> theme { get; set; }
    }
}
