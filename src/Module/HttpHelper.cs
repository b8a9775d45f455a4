/*
 * Runs HTTP GETs on thread-pool threads and reports results through caller-supplied callbacks.
 * Request queues a work item carrying an HttpState with the url, callback and extra arguments. It
 * sends the request with a timeout, passes the request and response to the callback, then closes
 * the response. On any exception it stores the message and stack trace in that state and calls the
 * callback with a null request and response. ParseJson downloads a body, gunzips it when the
 * response header says gzip, and deserializes it into T for its callback, which gets default(T) on
 * failure.
 */
using System.IO;
using System.Net;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace DorreTor.Module {
	[System.Obsolete("使用新的http请求api")]
	public class HttpHelper {
		public class HttpState {
			public string url;
			public HttpHelper.ComplateDelegate complate;
			public object[] state;
			public string exception;
		}
		public delegate void ParseJsonDelegate<T>(T t, System.Object[] args);
		public delegate void ComplateDelegate(
			HttpWebRequest request,
			HttpWebResponse response,
			HttpState args);


		public static void Request(string url, ComplateDelegate dele, params System.Object[] args) {
			ThreadPool.QueueUserWorkItem((obj) => {
				HttpState state = obj as HttpState;
				try {
					HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
					// Timeout is in milliseconds, so 30000 is 30 seconds.
					req.Timeout = 30000;
					HttpWebResponse resp = req.GetResponse() as HttpWebResponse;
					if (state.complate != null)
						state.complate(req, resp, state);
					// The response is closed only after the callback returns, so the callback must
					// read the body synchronously.
					resp.Close();
				}
				catch (System.Exception e) {
					state.exception = e.Message + "\r\n" + e.StackTrace;
					if (state.complate != null)
						state.complate(null, null, state);
				}
			}, new HttpState {
				url = url,
				complate = dele,
				state = args
			});

		}

		/// <summary>
		/// 根据url去生成json对应的model
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="url"></param>
		/// <param name="dele"></param>
		public static void ParseJson<T>(string url, ParseJsonDelegate<T> dele, params object[] args) {
			ThreadPool.QueueUserWorkItem(obj => {
				try {
					WebClient wc = new WebClient();
					wc.Headers[HttpRequestHeader.AcceptEncoding] = "gzip";
					using (Stream stream = wc.OpenRead(url)) {
						DataContractJsonSerializer der =
							new DataContractJsonSerializer(typeof(T));
						T t = default(T);
						if (wc.ResponseHeaders[HttpResponseHeader.ContentEncoding] == "gzip") {
							using (GZipStream decompress = new GZipStream(stream,
								CompressionMode.Decompress)) {
								StreamReader reader = new StreamReader(decompress);
								t = (T)der.ReadObject(decompress);
							}
						} else {
							t = (T)der.ReadObject(stream);
						}


						if (dele != null)
							dele(t, args);
					}
				}
				catch {
					if (dele != null)
						dele(default(T), args);
				}
			});
		}
	}
}
