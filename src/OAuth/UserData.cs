using System.Collections.Generic;

namespace DorreTor.OAuth
{
    /// <summary>
    /// The signed-in account as the service's user init reply and the login page send it, and as
    /// Auth keeps it in the "config.oauth" setting. A user_id above 0 is an account, -1 means
    /// signed out.
    /// </summary>
    public class UserData
    {
        public int user_id { get; set; }
        public bool is_vip { get; set; }
        /// <summary>
        /// The login cookie value, sent back as "lwc".
        /// </summary>
        public string cookie { get; set; }
        /// <summary>
        /// The bound share accounts, one per source ("tencent", "weibo").
        /// </summary>
        public List<UserOAuth> oauth { get; set; }
    }
}
