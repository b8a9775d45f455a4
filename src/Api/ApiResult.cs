/*
 * Generic reply with state, info and count, plus the inherited echo message.
 */
namespace DorreTor.Api
{
    public class ApiResult : ApiBase
    {
        public int state { get; set; }
        public string info { get; set; }
        public int count { get; set; }
    }
}
