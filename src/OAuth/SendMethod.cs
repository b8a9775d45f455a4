using System.Reflection;

namespace DorreTor.OAuth
{
    /// <summary>
    /// A share menu entry built by Auth.updateMethod. method is the sender's
    /// (string image, string url, string content, Action&lt;IResult&gt;) method that source runs,
    /// and oauth_url is the account's binding page, where an expired sign-in is renewed.
    /// </summary>
    public class SendMethod
    {
        public ISend source { get; set; }
        public MethodInfo method { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string oauth_url { get; set; }
    }
}
