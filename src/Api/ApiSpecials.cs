/*
 * Plain data holder for a named, described group of items that also carries an image and a link.
 */
using System.Collections.Generic;
namespace DorreTor.Api
{
    public class ApiSpecials
    {
        public string name { get; set; }
        public string description { get; set; }
        public ApiImage image { get; set; }
        public ApiLink link { get; set; }
        public List<ApiItem> data { get; set; }
    }
}
