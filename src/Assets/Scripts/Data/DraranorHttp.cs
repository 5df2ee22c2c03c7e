/*
 * Runs HTTP requests in the background and reports each result on Unity's main loop. The Request
 * overloads turn a method and URI, a header dictionary, or a URI string or dictionary description
 * into an HttpWebRequest. The last overload then attaches headers and starts either the upload
 * chain (RequestStreamCallback, then ResponseCallback) or ResponseCallback alone. These callbacks
 * run off the main thread; they fill response, text or bytes and errorMessage, then set
 * completeEvent. The WaitForCompletion coroutine polls that event each frame, aborts the request
 * after timeout seconds, then calls onResponse and closes the response.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class DraranorHttp {
	private HttpWebRequest request;
	private byte[] data;
	public HttpWebResponse response;

	public WebExceptionStatus webException;
	public string errorMessage;

	public byte[] bytes;
	public string text;

	private EventWaitHandle completeEvent;
	/// <summary>
	/// In seconds of unscaled time, and read again on every frame, so a change made after the
	/// request starts still applies.
	/// </summary>
	public int timeout = DEFAULT_TIMEOUT;

	public Action<DraranorHttp> onResponse;

	private const int DEFAULT_TIMEOUT = 20;
	/// <summary>
	/// Built on first use and reused by every later request.
	/// </summary>
	private static string userAgent_ = null;

	/// <summary>
	/// For example, product "My Game", version "1.2" on an iPhone gives "MyGame/1.2 (iOS)".
	/// </summary>
	private static string GenerateUserAgentString() {
		var productName = UnityEngine.Application.productName.Replace(" ", string.Empty);
		var platformString = UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ? "iOS" : UnityEngine.Application.platform.ToString();
		return string.Format("{0}/{1} ({2})", productName, UnityEngine.Application.version, platformString);
	}
	private static string userAgent {
		get {
			if (string.IsNullOrEmpty(userAgent_)) {
				userAgent_ = GenerateUserAgentString();
			}

			return userAgent_;
		}
	}

	/// <summary>
	/// Local times are converted to UTC before the "r" format, which always prints GMT. Utc and
	/// Unspecified values are printed as they are.
	/// </summary>
	public static string DateString(DateTime dateTime) {
		if (dateTime.Kind == DateTimeKind.Local) {
			dateTime = dateTime.ToUniversalTime();
		}
		
		return dateTime.ToString("r");
	}

	public static bool TryParseDate(string dateString, out DateTime result) {
		var provider = CultureInfo.InvariantCulture;
		// Only text that matches the "r" pattern exactly parses; any other format returns false.
		return DateTime.TryParseExact(dateString, "r", provider, DateTimeStyles.AdjustToUniversal, out result);
	}

	private static void AttachHeaders(HttpWebRequest request) {
		request.UserAgent = userAgent;
		request.Headers.Add("Accept-Language", Translation.Language);
	}

	public static DraranorHttp Request(string method, string uri, string content, string contentType = null) {
		// Strings are sent as UTF-8 and labelled text/plain unless a content type is given.
		return Request(method, uri, Encoding.UTF8.GetBytes(content), contentType != null ? contentType : "text/plain");
	}

	public static DraranorHttp Request(string method, string uri, byte[] content = null, string contentType = null) {
		var request = WebRequest.Create(uri) as HttpWebRequest;
		request.Method = method;
		return Request(request, content, contentType);
	}

	/// <summary>
	/// These requests send no body and use the default timeout.
	/// </summary>
	public static DraranorHttp Request(string method, string uri, Dictionary<string, string> headers) {
		var request = WebRequest.Create(uri) as HttpWebRequest;
		request.Method = method;

		foreach (var header in headers) {
			request.Headers.Add(header.Key, header.Value);
		}

		return Request(request);
	}

	/// <summary>
	/// The exact runtime type is compared, so a subclass of Dictionary&lt;string, object&gt;
	/// reaches the InvalidOperationException.
	/// </summary>
	public static DraranorHttp Request(object json, byte[] content = null, string contentType = null) {
		HttpWebRequest request = null;
		int timeout = DEFAULT_TIMEOUT;

		// The param can be just a URI
		if (json.GetType() == typeof(string)) {
			request = WebRequest.Create(json as string) as HttpWebRequest;
			request.Method = content == null ? "GET" : "POST";
		}
		// Or a dictionary that defines every aspect of the request
		else if (json.GetType() == typeof(Dictionary<string, object>)) {
			var data = json as Dictionary<string, object>;

			request = WebRequest.Create(data["uri"] as string) as HttpWebRequest;

			object val;

			// Headers
			if (data.TryGetValue("headers", out val)) {
				foreach (var header in (val as Dictionary<string, object>)) {
					request.Headers.Add(header.Key, header.Value.ToString());
				}
			}

			// Referer
			if (data.TryGetValue("referer", out val)) {
				request.Referer = val as string;
			}

			// Range
			if (data.TryGetValue("range", out val)) {
				// Unboxing needs a boxed int; a boxed long or double here throws
				// InvalidCastException.
				var fromPos = (int)val;
				
				if (data.TryGetValue("rangeEnd", out val)) {
					var toPos = (int)val;
					request.AddRange(fromPos, toPos);
				}
				else {
					request.AddRange(fromPos);
				}
			}

			// Content's type
			if (data.TryGetValue("contentType", out val)) {
				contentType = val as string;
			}

			// Content's own serialization
			if (data.TryGetValue("body", out val)) {
				// A string body is sent as is. Any other value is serialized as JSON. An explicit
				// contentType entry wins in both cases.
				if (val.GetType() == typeof(string)) {
					content = Encoding.UTF8.GetBytes(val as string);
					if (string.IsNullOrEmpty(contentType)) { contentType = "text/plain"; }
				}
				else {
					// Anything else is sent as JSON
					content = Encoding.UTF8.GetBytes(MiniJSON.Json.Serialize(val));
					if (string.IsNullOrEmpty(contentType)) { contentType = "application/json"; }
				}
			}

			// Method
			if (data.TryGetValue("method", out val)) {
				request.Method = val as string;

				// An explicit GET drops any body, so the request takes the response-only path.
				if (request.Method == "GET") {
					content = null;
				}
			}
			else {
				request.Method = content == null ? "GET" : "POST";
			}

			if (data.TryGetValue("timeout", out val)) {
				timeout = (int)val;
			}
		}
		else {
			throw new InvalidOperationException();
		}

		// timeout is assigned after the request has started; this works because the coroutine
		// reads the field each frame.
		var obj = Request(request, content, contentType);
		obj.timeout = timeout;
		return obj;
	}

	public static DraranorHttp Request(HttpWebRequest request, byte[] data = null, string contentType = null) {
		// Initialize HTTPS support if not done yet
		DraranorHttpCert.Init();

		// Define headers
		AttachHeaders(request);

		var obj = new DraranorHttp();
		obj.request = request;

		// A manual-reset event stays signalled, so every later WaitOne(0) poll sees completion.
		obj.completeEvent = new ManualResetEvent(false);

		if (data != null) {
			// Upload some content
			obj.data = data;
			request.ContentLength = data.Length;
			request.ContentType = (contentType != null ? contentType : "application/binary");
			// The body is written only once the request stream is ready; ResponseCallback is
			// chained from there.
			request.BeginGetRequestStream(new AsyncCallback(RequestStreamCallback), obj);
		}
		else {
			// Or not
			request.BeginGetResponse(new AsyncCallback(ResponseCallback), obj);
		}

		Global.instance.StartCoroutine(obj.WaitForCompletion());
		return obj;
	}

	private IEnumerator WaitForCompletion() {
		// Force timeout
		var startTime = UnityEngine.Time.unscaledTime;

		// WaitOne(0) checks without blocking, so the main thread never stalls.
		while (!completeEvent.WaitOne(0)) {
			if (UnityEngine.Time.unscaledTime - startTime > timeout) {
				// Abort makes the pending End call throw a WebException with status
				// RequestCanceled. Its callback then sets the event, which ends this loop. Until
				// then Abort is called again on each frame.
				request.Abort();
			}

			yield return null;
		}

		// Close event
		completeEvent.Close();
		completeEvent = null;

		// Execute response callback (before closing the response stream!)
		if (onResponse != null) {
			try {
				onResponse(this);
			}
			catch (Exception e) {
				// Callback error
				UnityEngine.Debug.LogException(e);
			}
		}

		// Close response if it still exists
		if (response != null) {
			response.Close();
		}
	}

	/// <summary>
	/// Runs on a background thread. The event is set only on failure, because on success
	/// ResponseCallback sets it.
	/// </summary>
	private static void RequestStreamCallback(IAsyncResult asyncResult) {
		var obj = asyncResult.AsyncState as DraranorHttp;

		try {
			using (var stream = obj.request.EndGetRequestStream(asyncResult)) {
				stream.Write(obj.data, 0, obj.data.Length);
				stream.Close();

				// Drops the uploaded payload, which is no longer needed.
				obj.data = null;
			}

			obj.request.BeginGetResponse(new AsyncCallback(ResponseCallback), obj);
		}
		catch (Exception e) {
			// Unable to get request stream
			obj.errorMessage = e.Message;
			obj.completeEvent.Set();			
		}
	}

	private static void ResponseCallback(IAsyncResult asyncResult) {
		var obj = asyncResult.AsyncState as DraranorHttp;
		HttpWebResponse response = null;

		try {
			response = obj.request.EndGetResponse(asyncResult) as HttpWebResponse;
			obj.response = response;
		}
		catch (WebException e) {
			// Assign exception details
			obj.errorMessage = e.Message;
			obj.webException = e.Status;

			// Keep the error response so its content can be read
			if (e.Status == WebExceptionStatus.ProtocolError) {
				obj.response = e.Response as HttpWebResponse;
			}
		}
		catch (Exception e) {
			// Unknown exception
			obj.errorMessage = e.Message;
		}

		if (response != null) {			
			// Read the body and signal at the end
			Stream stream = null;

			try {
				stream = response.GetResponseStream();

				// Text bodies are decoded as UTF-8 into text. All other bodies go into bytes.
				if (response.ContentType.StartsWith("text/") || response.ContentType == "application/json") {
					using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8)) {
						obj.text = reader.ReadToEnd();
					}
				}
				else {
					// Example: with ContentLength 10, a first Read of 4 leaves remainingData 6, so
					// the next Read writes at offset 4.
					if (response.ContentLength > 0) {
						var data = new byte[response.ContentLength];

						// Data may be chunked during download, so keep on going
						// until we have the advertised length
						int remainingData = data.Length;
						while (remainingData > 0) {
							int readBytes = stream.Read(data, data.Length - remainingData, remainingData);

							// A zero-byte read means the stream ended before the advertised
							// length.
							if (readBytes == 0) {
								throw new Exception("stream too short");
							}

							remainingData -= readBytes;
						}

						obj.bytes = data;
					}
					else if (response.ContentLength < 0) {
						var data = new MemoryStream();
						stream.CopyTo(data);
						obj.bytes = data.ToArray();
					}
				}
			}
			catch (Exception e) {
				obj.errorMessage = e.Message;
			}
			finally {
				if (stream != null) {
					stream.Dispose();
				}
			}
		}

		// Reached on success and on every handled failure, so the coroutine always finishes.
		obj.completeEvent.Set();
	}
}
