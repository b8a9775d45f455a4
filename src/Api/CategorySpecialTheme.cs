/*
 * Three containers: a titled group of ApiCategory entries, a named special collection with its
 * address and ApiSpecial items, and an album theme with its addresses, thumbnail and size.
 */
using System.Collections.Generic;

namespace DorreTor.Api
{
    public class Category
    {
        public string name { get; set; }            //分类标题

        public List<ApiCategory> api { get; set; }    //内容
    }

    public class Special
    {
        public string name { get; set; }
        public string api { get; set; }
        public List<ApiSpecial> data { get; set; }
    }

    public class Theme
    {
        public string name { get; set; }        //专辑名称
        public string api { get; set; }         //手机接口数据
        public string pic { get; set; }         //缩略图
        public string url { get; set; }         //网页数据
        public int size { get; set; }           //专辑大小
    }
}
