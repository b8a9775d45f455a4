/*
 * Plain data classes describing one wallpaper: name, key, images in three sizes, tags, share
 * addresses, the user's favourite actions and activity counts. ApiDetail ties the others together
 * by holding one of each plus a tag list, and none of these classes has any behaviour of its own.
 */
using System.Collections.Generic;

namespace DorreTor.Api
{
    public class ApiDetail
    {
        public string name { get; set; }
        
        public string key { get; set; }

        public string number { get; set; }
        
        public string dlview { get; set; }

        public int love_count { get; set; }

        public int group_id { get; set; }

        public ApiImage image { get; set; }

        public List<ApiTag> tags { get; set; }

        public ApiShare share { get; set; }

        public ApiItemUser user { get; set; }

        public ApiCounts counts { get; set; }
    }

    public class ApiImage
    {
        public string big { get; set; }
        public string original { get; set; }
        public string small { get; set; }
    }

    /// <summary>
    /// Integer settings, including a wallpaper width and height pair.
    /// </summary>
    public class ApiInit
    {
        public int rotate { get; set; }

        public int expires { get; set; }

        public int model_id { get; set; }

        public int bizhi_width { get; set; }

        public int bizhi_height { get; set; }
    }

    public class ApiShare
    {
        public string url { get; set; } //该壁纸的详_细情表述_页面地址

        public string pic { get; set; } //该壁纸的分享图地址

        public string api { get; set; } //分享api地址
    }

    /// <summary>
    /// status holds the current state, while create and remove are kept as separate strings for the
    /// two opposite actions.
    /// </summary>
    public class ApiLove
    {
        public bool status { get; set; }

        public string create { get; set; }

        public string remove { get; set; }
    }

    public class ApiItemUser //添加与删除信息
    {
        public ApiLove love { get; set; }

        public string addtag { get; set; }
    }

    /// <summary>
    /// These counts are strings, unlike the integer love_count on ApiDetail, so parse them before
    /// doing arithmetic.
    /// </summary>
    public class ApiCounts
    {
        public string loved { get; set; } //收藏总数

        public string share { get; set; } //分享次数
        
        public string down { get; set; }  //下载次数
        
        public string puzzle { get; set; } //拼图次数
    }
}
