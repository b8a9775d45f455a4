/*
 * ApiTags wraps a list of ApiTag entries, each carrying a name, url, image and integer total.
 */
using System.Collections.Generic;

namespace DorreTor.Api
{
    public class ApiTags
    {
        public List<ApiTag> data { get; set; }
    }
    public class ApiTag
    {
        public string name { get; set; }
        public string url { get; set; }
        public int total { get; set; }
        public string image { get; set; }
    }
}
