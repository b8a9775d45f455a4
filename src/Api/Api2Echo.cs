namespace DorreTor.Api {
    /// <summary>
    /// 表示客户端应智能回显的通知。
    /// </summary>
    public class Api2Echo {
        /// <summary>
        /// 表示没有任何回显类型。
        /// </summary>
        public const int TYPE_NONE = 0;

        /// <summary>
        /// 表示服务端应当以Alert回显数据。
        /// </summary>
        public const int TYPE_ALERT = 1;

        /// <summary>
        /// 表示服务端应当以Toast回显数据。
        /// </summary>
        public const int TYPE_TOAST = 2;

        /// <summary>
        /// The text to show the user; how it is shown is chosen by type.
        /// </summary>
        public string data { get; set; }

        /// <summary>
        /// 类型 = (None||Alert||Toast)
        /// </summary>
        public int type { get; set; }
    }
}
