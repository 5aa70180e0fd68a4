// Stand-in for Unity's WWW and WWWForm: real HTTP in the background (HttpWebRequest), errors in
// Unity's words, the body kept raw (a gzip answer stays compressed), pictures as blank textures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		readonly string m_Url;
		volatile bool m_Done;
		string m_Error;
		byte[] m_Bytes = new byte[0];

		public WWW(string url) : this(url, null, null) { }

		/// <summary>Starts the request: a POST of postData when given, else a GET.</summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			Dictionary<string, string> h = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
			ThreadPool.QueueUserWorkItem(_ => Run(postData, h));
		}

		public string url { get { return m_Url; } }
		public bool isDone { get { return m_Done; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
		/// <summary>
		/// Unity's WWW decodes the downloaded JPG or PNG into this texture, but this stub ignores
		/// the body and returns a new blank 2x2 texture on every read.
		/// </summary>
		public Texture2D textureNonReadable { get { return new Texture2D(2, 2); } }

		/// <summary>Unity frees the request's native buffers here; the stand-in lets go of the body.</summary>
		public void Dispose() { m_Bytes = new byte[0]; }

		void Run(byte[] postData, Dictionary<string, string> headers)
		{
			Uri uri = null;
			try
			{
				uri = new Uri(m_Url);
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
				request.AutomaticDecompression = DecompressionMethods.None;
				if (uri.IsLoopback) request.Proxy = null;
				if (postData != null && !headers.ContainsKey("Content-Type")) headers["Content-Type"] = "application/x-www-form-urlencoded";
				foreach (KeyValuePair<string, string> header in headers)
				{
					switch (header.Key.ToLowerInvariant())
					{
						case "content-type": request.ContentType = header.Value; break;
						case "accept": request.Accept = header.Value; break;
						case "user-agent": request.UserAgent = header.Value; break;
						case "content-length": break;
						default: request.Headers[header.Key] = header.Value; break;
					}
				}
				if (postData != null)
				{
					request.Method = "POST";
					request.ContentLength = postData.Length;
					using (Stream body = request.GetRequestStream()) body.Write(postData, 0, postData.Length);
				}
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) Read(response);
			}
			catch (Exception e)
			{
				try
				{
					m_Error = Describe(e, uri);
				}
				catch (Exception inner)
				{
					m_Error = m_Error ?? inner.Message;
				}
			}
			finally
			{
				m_Done = true;
			}
		}

		/// <summary>The error in Unity's words ("404 Not Found", "Could not resolve host: NAME"...).</summary>
		string Describe(Exception e, Uri uri)
		{
			WebException web = e as WebException;
			HttpWebResponse response = web == null ? null : web.Response as HttpWebResponse;
			if (response != null)
				using (response)
				{
					string status = (int)response.StatusCode + " " + response.StatusDescription;
					Read(response);
					return status;
				}
			if (web != null && web.Status == WebExceptionStatus.NameResolutionFailure)
				return "Could not resolve host: " + uri.Host;
			if (web != null && web.Status == WebExceptionStatus.ConnectFailure)
				return "Failed to connect to " + uri.Host + " port " + uri.Port + ": Connection refused";
			if (web != null && web.Status == WebExceptionStatus.Timeout)
				return "Failed to connect to " + uri.Host + " port " + uri.Port + ": (Connection timed out)";
			return e.Message;
		}

		void Read(HttpWebResponse response)
		{
			using (Stream stream = response.GetResponseStream())
			using (MemoryStream memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				m_Bytes = memory.ToArray();
			}
		}
	}

	/// <summary>Form fields, sent as application/x-www-form-urlencoded.</summary>
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int value) { AddField(fieldName, value.ToString()); }

		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)).ToArray())); }
		}

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
	}
}
