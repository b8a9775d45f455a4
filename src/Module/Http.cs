using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace DorreTor.Module
{
    /// <summary>
    /// Requests to the wallpaper service. Every request carries the login cookie, and the
    /// asynchronous calls hand the body (null on failure) back on the caller's thread context.
    /// </summary>
    public static class Http
    {
        private const int Timeout = 30000;

        private static readonly Uri host = new Uri(App.baseUrl);

        /// <summary>
        /// The service address; the login cookie is sent to this host and its subdomains.
        /// </summary>
        public static Uri Host
        {
            get { return host; }
        }

        /// <summary>
        /// GETs url and passes the body, or null on failure, to complate.
        /// </summary>
        public static void Get(string url, Action<string> complate)
        {
            Request(url, null, complate);
        }

        /// <summary>
        /// GETs url and passes the body, or null on failure, to complate together with args.
        /// </summary>
        public static void Get(string url, Action<string, object[]> complate, params object[] args)
        {
            Request(url, null, (html) =>
            {
                if (complate != null)
                    complate(html, args);
            });
        }

        /// <summary>
        /// POSTs data as a url-encoded form.
        /// </summary>
        public static void Post(string url, IDictionary<string, string> data, Action<string> complate)
        {
            Request(url, Encode(data), complate);
        }

        /// <summary>
        /// POSTs form, which is already url-encoded ("a=1&amp;b=2").
        /// </summary>
        public static void Post(string url, string form, Action<string> complate = null)
        {
            Request(url, form ?? string.Empty, complate);
        }

        /// <summary>
        /// POSTs data as a url-encoded form on the calling thread and returns the body, or null on
        /// failure.
        /// </summary>
        public static string PostSync(string url, IDictionary<string, string> data)
        {
            try
            {
                return Send(url, Encode(data));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A request for url that carries the login cookie. The caller sets range and cache and
        /// reads the response itself.
        /// </summary>
        public static HttpWebRequest Create(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = Timeout;
            request.CookieContainer = OAuth.Auth.Current.GetCookieContainer(url);
            return request;
        }

        /// <summary>
        /// A WebClient whose requests carry the login cookie. With cache, it uses the app's cache
        /// policy (App.Cache), so data fetched ahead of time is served from the cache later.
        /// </summary>
        public static WebClient Create(bool cache)
        {
            WebClient client = new CookieWebClient();
            if (cache)
            {
                client.CachePolicy = App.Cache;
            }
            return client;
        }

        /// <summary>
        /// Runs the request on a pool thread and posts the body back to the context of the calling
        /// thread; with no context (a worker thread) the callback runs on the pool thread.
        /// </summary>
        private static void Request(string url, string form, Action<string> complate)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                string html = null;
                try
                {
                    html = Send(url, form);
                }
                catch
                {
                }
                if (complate == null)
                    return;
                if (context != null)
                    context.Post((state) => complate(html), null);
                else
                    complate(html);
            });
        }

        /// <summary>
        /// GET when form is null, otherwise POST of form. gzip and deflate replies are unpacked.
        /// </summary>
        private static string Send(string url, string form)
        {
            HttpWebRequest request = Create(url);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (form != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(form);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static string Encode(IDictionary<string, string> data)
        {
            if (data == null)
                return string.Empty;
            return string.Join("&", data.Select(kv =>
                Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? string.Empty)).ToArray());
        }

        /// <summary>
        /// Adds the login cookie and the timeout to each request the WebClient makes.
        /// </summary>
        private class CookieWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                HttpWebRequest http = request as HttpWebRequest;
                if (http != null)
                {
                    http.Timeout = Timeout;
                    http.CookieContainer = OAuth.Auth.Current.GetCookieContainer(address.AbsoluteUri);
                }
                return request;
            }
        }
    }
}
