/*
 * Base for API responses, carrying the server's echo notification for display.
 */
namespace DorreTor.Api
{
    public class ApiBase
    {
        /// <summary>
        /// 服务器回显消息，用于客户端消息的反馈通知。
        /// </summary>
        public Api2Echo echo_message { get; set; }
    }
}
