/*
 * One recommended collection with its name, image, detail and description.
 */
namespace DorreTor.Api
{
    //推荐收藏对像
    public class ApiSpecial
    {
        public string name { get; set; }
        public string image { get; set; }
        public string detail { get; set; }
        public string description { get; set; }
    }
}
