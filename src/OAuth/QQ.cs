/*
 * Shares a link to QQ. add_share builds form fields from the credentials stored through setOAuth,
 * posts them, and passes the parsed QQResult to the callback. The icon path depends on whether
 * those credentials are available.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using DorreTor.Module;

namespace DorreTor.OAuth
{
    public class QQResult : IResult
    {
        public int ret;
        public string msg;

        public bool isSucceeded() { 
            return ret == 0;
        }
        public string message() { 
            return msg;
        }

        /// <summary>
        /// Any of these three return codes counts as an expired token; any other nonzero code only
        /// fails isSucceeded.
        /// </summary>
        public bool isTokenExpire() {
            return ret == 100014 || ret == 100015 || ret ==100007;
        }
    }
    public class QQ : ISend
    {
        private const string postUrl = "https://graph.qq.com/share/add_share";
        public const string key = "tencent";		

        /// <summary>
        /// Requires setOAuth to have been called with a non-null UserOAuth beforehand.
        /// </summary>
        public void add_share(string image, string url, string content, Action<IResult> action)
        {
            IDictionary<string,string> postData = new Dictionary<string, string>();

            postData.Add("access_token", mAuth.access_token);
            postData.Add("oauth_consumer_key", "YOUR_QQ_APP_ID");
            postData.Add("openid", mAuth.openid);
            postData.Add("title", content);
			postData.Add("url", url);
            postData.Add("images", image);
            // The callback is optional; when it is null, the response is ignored.
            Http.Post(postUrl, postData, r =>
            {
                if (action != null) { action(JsonParser.Parse<QQResult>(r)); }
            });
        }

        /// <summary>
        /// Fixed limit that does not depend on url.
        /// </summary>
        public override int SumMaxWordWithUrl(string url)
        {
            return 140;
        }

        public override string getIcon()
        {
			if(available())
			{
				return "/image/oauth_tencent.png";
			}
			else
			{
				return "/image/oauth_tencent_off.png";
			}
        }

        public override string getKey()
        {
            return key;
        }
    }
}
