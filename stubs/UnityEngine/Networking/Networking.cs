// Stand-in for UnityEngine.Networking: UnityWebRequest over plain paths, file:// URLs (the content server's
// stand-in) and http(s) via HttpClient; URLs fail as a network error while Host.Reachability is NotReachable.
// Requests progress in Host.TickUI, handing the body to the download handler in a few chunks over frames;
// a missing file is an HTTP 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] m_Buffer;

		public string text
		{
			get
			{
				byte[] data = GetData();
				return data != null ? Encoding.UTF8.GetString(data) : null;
			}
		}

		protected virtual bool ReceiveData(byte[] data, int dataLength) { return true; }
		protected virtual void CompleteContent() { }
		protected virtual byte[] GetData() { return null; }

		internal bool Receive(byte[] data, int dataLength) { return ReceiveData(data, dataLength); }
		internal void Complete() { CompleteContent(); }

		public virtual void Dispose()
		{
		}
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
		readonly MemoryStream m_Stream = new MemoryStream();

		protected override bool ReceiveData(byte[] data, int dataLength)
		{
			m_Stream.Write(data, 0, dataLength);
			return true;
		}

		protected override byte[] GetData() { return m_Stream.ToArray(); }
	}

	public class DownloadHandlerScript : DownloadHandler
	{
		// Each chunk is copied into this buffer before ReceiveData.
		public DownloadHandlerScript(byte[] preallocatedBuffer)
		{
			m_Buffer = preallocatedBuffer;
		}
	}

	public class UploadHandler
	{
	}

	public class UnityWebRequest : IDisposable
	{
		const int kChunks = 4;
		static readonly HttpClient s_Client = new HttpClient();
		internal static readonly List<UnityWebRequest> s_Running = new List<UnityWebRequest>();

		readonly string m_Url;
		readonly string m_Method;
		readonly DownloadHandler m_Handler;
		readonly AsyncOperation m_Operation = new AsyncOperation();
		System.Threading.Tasks.Task<HttpResponseMessage> m_Http;
		byte[] m_Body;
		int m_Sent;

		public bool isDone { get; private set; }
		public string error { get; private set; }
		public bool isHttpError { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public DownloadHandler downloadHandler { get { return m_Handler; } }

		public float downloadProgress
		{
			get { return isDone ? 1 : m_Body == null || m_Body.Length == 0 ? 0 : (float)m_Sent / m_Body.Length; }
		}

		/// <summary>
		/// The upload handler argument is ignored, so no request body is ever sent; Unity attaches
		/// it and sends its data.
		/// </summary>
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			m_Url = url;
			m_Method = method;
			m_Handler = downloadHandler;
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
		}

		public AsyncOperation SendWebRequest()
		{
			// A second send, or one after the request is done, just returns the same operation;
			// Unity throws an InvalidOperationException instead.
			if (!s_Running.Contains(this) && !isDone)
			{
				s_Running.Add(this);
				if (m_Url.StartsWith("http://") || m_Url.StartsWith("https://"))
					m_Http = s_Client.SendAsync(new HttpRequestMessage(new HttpMethod(m_Method), m_Url));
			}
			return m_Operation;
		}

		public void Abort()
		{
			if (!isDone)
				Finish(false, true, "Request aborted");
		}

		public void Dispose()
		{
			Abort();
			if (disposeDownloadHandlerOnDispose && m_Handler != null)
				m_Handler.Dispose();
		}

		// Once a frame from Host.TickUI: fetch the body, then hand one chunk to the handler (false aborts).
		internal void Tick()
		{
			if (m_Body == null && !Fetch())
				return;
			int n = Math.Min((m_Body.Length + kChunks - 1) / kChunks, m_Body.Length - m_Sent);
			if (m_Handler != null && n > 0)
			{
				byte[] chunk = m_Handler.m_Buffer ?? new byte[n];
				n = Math.Min(n, chunk.Length);
				Array.Copy(m_Body, m_Sent, chunk, 0, n);
				if (!m_Handler.Receive(chunk, n))
				{
					Abort();
					return;
				}
			}
			m_Sent += n;
			if (m_Sent < m_Body.Length)
				return;
			if (m_Handler != null)
				m_Handler.Complete();
			Finish(false, false, null);
		}

		bool Fetch()
		{
			if (m_Url.Contains("://") && Application.internetReachability == NetworkReachability.NotReachable)
				return Finish(false, true, "Cannot connect to destination host");
			if (m_Http != null)
			{
				if (!m_Http.IsCompleted)
					return false;
				if (!m_Http.IsCompletedSuccessfully)
					return Finish(false, true, "Cannot connect to destination host");
				HttpResponseMessage response = m_Http.Result;
				// A failed status ends the request without reading the body, so the handler gets
				// nothing; Unity still passes an error response's body to its download handler.
				if (!response.IsSuccessStatusCode)
					return Finish(true, false, string.Format("HTTP/1.1 {0} {1}", (int)response.StatusCode, response.ReasonPhrase));
				m_Body = response.Content.ReadAsByteArrayAsync().Result;
				return true;
			}
			string path = m_Url.StartsWith("file://") ? new Uri(m_Url).LocalPath : m_Url;
			if (!File.Exists(path))
				return Finish(true, false, "HTTP/1.1 404 Not Found");
			m_Body = File.ReadAllBytes(path);
			return true;
		}

		bool Finish(bool httpError, bool networkError, string message)
		{
			isDone = m_Operation.isDone = true;
			isHttpError = httpError;
			isNetworkError = networkError;
			error = message;
			s_Running.Remove(this);
			return false;
		}
	}
}
