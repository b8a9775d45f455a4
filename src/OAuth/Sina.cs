using System;
using System.Collections.Generic;
using DorreTor.Module;

namespace DorreTor.OAuth
{
    /// <summary>
    /// Weibo's reply: the new status on success, error and error_code otherwise.
    /// </summary>
    public class SinaResult : IResult
    {
        public long id;
        public int error_code;
        public string error;

        public bool isSucceeded()
        {
            return error_code == 0 && id != 0;
        }
        public string message()
        {
            return error;
        }

        public bool isTokenExpire()
        {
            // Weibo's codes for a token that was used up, expired, revoked, rejected or is not
            // valid; the user has to bind the account again.
            return error_code == 21314 || error_code == 21315 || error_code == 21316
                || error_code == 21317 || error_code == 21327 || error_code == 21332;
        }
    }
    public class Sina : ISend
    {
        private const string postUrl = "https://api.weibo.com/2/statuses/share.json";
        public const string key = "weibo";

        /// <summary>
        /// Posts content followed by url as a status. Weibo takes a picture only as an uploaded
        /// file, which a form post cannot carry, so image is not sent; Weibo shows the url's page
        /// instead.
        /// </summary>
        public void add_share(string image, string url, string content, Action<IResult> action)
        {
            IDictionary<string, string> postData = new Dictionary<string, string>();

            // Reads mAuth without a check, so call available() first or a null auth throws here.
            postData.Add("access_token", mAuth.access_token);
            postData.Add("status", string.Format("{0} {1}", content, url));
            Http.Post(postUrl, postData, r =>
            {
                if (action != null) { action(JsonParser.Parse<SinaResult>(r)); }
            });
        }

        public override int SumMaxWordWithUrl(string url)
        {
            // A status holds 140 words, and Weibo counts two half-width characters as one word.
            // The url and the space before it are added by add_share, so they come off the limit.
            return 140 - (url.Length + 2) / 2;
        }

        public override string getIcon()
        {
            if (available())
            {
                return "/image/oauth_sina.png";
            }
            else
            {
                return "/image/oauth_sina_off.png";
            }
        }

        public override string getKey()
        {
            return key;
        }
    }
}
