// Stand-in for UnityEngine.Networking (UnityWebRequest, up- and download handlers) and WWW: requests through HttpClient, file:// through the file system.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		public byte[] data { get; internal set; }
		public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
		public bool isDone { get; internal set; }
		public void Dispose() { }
	}
	public sealed class DownloadHandlerBuffer : DownloadHandler { }

	public class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
		public void Dispose() { }
	}
	public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
		internal Task task;
		internal override void Poll() { if (task == null || task.IsCompleted) Complete(); }
	}

	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly System.Collections.Generic.Dictionary<string, string> headers = new System.Collections.Generic.Dictionary<string, string>();
		UnityWebRequestAsyncOperation op;

		public UnityWebRequest() { }
		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

		public string url { get; set; }
		public string method { get; set; } = "GET";
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError => responseCode >= 400;
		public bool isDone => op != null && op.isDone;
		/// <summary>
		/// Progress jumps from 0 straight to 1 when the request finishes in this stub, unlike
		/// Unity, which reports values in between.
		/// </summary>
		public float uploadProgress => isDone ? 1f : 0f;
		public float downloadProgress => isDone ? 1f : 0f;
		public void SetRequestHeader(string name, string value) => headers[name] = value;
		public static byte[] GenerateBoundary() => System.Text.Encoding.ASCII.GetBytes(Guid.NewGuid().ToString("N"));

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			op = new UnityWebRequestAsyncOperation { webRequest = this };
			downloadHandler = downloadHandler ?? new DownloadHandlerBuffer();
			if (url != null && url.StartsWith("file://"))
			{
				try { downloadHandler.data = File.ReadAllBytes(new Uri(url).LocalPath); responseCode = 200; }
				catch (Exception e) { Fail(e); }
				downloadHandler.isDone = true;
			}
			else op.task = Send();
			return op;
		}

		async Task Send()
		{
			try
			{
				HttpRequestMessage m = new HttpRequestMessage(new HttpMethod(method), url);
				if (uploadHandler?.data != null) m.Content = new ByteArrayContent(uploadHandler.data);
				foreach (var h in headers)
					if (!m.Headers.TryAddWithoutValidation(h.Key, h.Value) && m.Content != null)
						m.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				HttpResponseMessage r = await client.SendAsync(m).ConfigureAwait(false);
				responseCode = (long)r.StatusCode;
				downloadHandler.data = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + r.ReasonPhrase;
			}
			catch (Exception e) { Fail(e); }
			downloadHandler.isDone = true;
		}

		void Fail(Exception e)
		{
			isNetworkError = true;
			error = e.InnerException?.Message ?? e.Message;
		}

		/// <summary>
		/// Abort does nothing in this stub, unlike Unity, which stops the request; the HttpClient
		/// call still runs to its end.
		/// </summary>
		public void Abort() { }
		public void Dispose() { }
	}
}

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Networking.UnityWebRequest request;
		readonly Networking.UnityWebRequestAsyncOperation op;
		public WWW(string url) { request = Networking.UnityWebRequest.Get(url); op = request.SendWebRequest(); }
		public bool isDone => op.isDone;
		public override bool keepWaiting => !isDone;
		public string error => request.error;
		public byte[] bytes => request.downloadHandler.data;
		public string text => request.downloadHandler.text;
		public string url => request.url;
		public static string EscapeURL(string s) => Uri.EscapeDataString(s);
		public void Dispose() { }
	}
}
