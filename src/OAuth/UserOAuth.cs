using System.Collections.Generic;

namespace DorreTor.OAuth
{
    /// <summary>
    /// One bound share account. source names the ISend in Auth.Senders, oauth_url is the page
    /// that binds the account again, and share lists what it can send.
    /// </summary>
    public class UserOAuth
    {
        public string source { get; set; }
        public string access_token { get; set; }
        public string openid { get; set; }
        public string oauth_url { get; set; }
        public List<UserOAuthShare> share { get; set; }
    }

    /// <summary>
    /// One way to share: call is the name of the ISend method that sends it, name is the menu
    /// text.
    /// </summary>
    public class UserOAuthShare
    {
        public string call { get; set; }
        public string id { get; set; }
        public string name { get; set; }
    }
}
