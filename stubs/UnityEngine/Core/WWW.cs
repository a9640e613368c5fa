// Stand-in for Unity's UnityEngine.WWW and WWWForm (see README): an HTTP GET, or a urlencoded POST, run in the background over HttpClient.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	public sealed class WWW : IDisposable
	{
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		readonly Task m_Task;
		byte[] m_Bytes = new byte[0];
		string m_Error;

		public WWW(string url) : this(url, (WWWForm)null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			// The proxy comes from http_proxy (https_proxy for https) as it is now, not from the process-wide default.
			string proxy = Environment.GetEnvironmentVariable(url.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ? "https_proxy" : "http_proxy");
			HttpClientHandler handler = new HttpClientHandler();
			handler.UseProxy = !string.IsNullOrEmpty(proxy);
			handler.Proxy = handler.UseProxy ? new WebProxy(proxy) : null;
			HttpContent content = form != null ? new FormUrlEncodedContent(form.m_Fields) : null;
			m_Task = Run(new HttpClient(handler), content);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		async Task Run(HttpClient client, HttpContent content)
		{
			try
			{
				using (client)
				using (HttpResponseMessage response = content != null
					? await client.PostAsync(url, content, m_Cancel.Token)
					: await client.GetAsync(url, m_Cancel.Token))
				{
					m_Bytes = await response.Content.ReadAsByteArrayAsync(m_Cancel.Token);
					if (!response.IsSuccessStatusCode)
						m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_Error = e is OperationCanceledException ? "Aborted" : e.Message;
			}
		}

		public string url { get; }
		public bool isDone { get { return m_Task.IsCompleted; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		// As in Unity, a disposed request can no longer be read.
		public string error { get { if (m_Cancel.IsCancellationRequested) throw new ObjectDisposedException("WWW"); return isDone ? m_Error : null; } }
		public byte[] bytes { get { return isDone ? m_Bytes : new byte[0]; } }
		public string text { get { return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'); } }

		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(0, 0, TextureFormat.RGBA32, false);
				tex.LoadImage(bytes);
				return tex;
			}
		}

		// No asset bundle can come over the wire here.
		public AssetBundle assetBundle { get { return null; } }

		public void Dispose() { m_Cancel.Cancel(); }
	}
}
