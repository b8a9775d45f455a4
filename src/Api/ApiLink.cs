/*
 * Paging links to the previous, current and next page of a list.
 */
namespace DorreTor.Api
{
    public class ApiLink
    {
        public string prev { get; set; }
        public string self { get; set; }
        public string next { get; set; }
    }
}
