/*
 * Home page result: specials, image items and paging links added on top of ApiBase.
 */
using System.Collections.Generic;

namespace DorreTor.Api
{
    public class ApiHome : ApiBase
    {
        public List<ApiSpecial> special; //特辑列表

        public List<ApiItem> data; //图片列表

        public ApiLink link; //分页列表
    }
}
