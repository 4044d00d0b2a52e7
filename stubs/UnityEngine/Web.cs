// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: WWW, Caching, AssetBundle, TextAsset, NetworkReachability.
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	// A real HTTP GET run in the background from the constructor. error is null on success and
	// holds the message on a failure or a non-2xx status. While the host says there is no network
	// (Application.internetReachability), only the cache answers.
	public class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient();

		readonly string m_Url;
		volatile bool m_Done;
		string m_Error;
		byte[] m_Bytes = new byte[0];
		long m_Received, m_Total = -1;
		AssetBundle m_Bundle;

		public WWW(string url) : this(url, null) { }

		WWW(string url, string cacheFile)
		{
			m_Url = url;
			if (null != cacheFile && File.Exists(cacheFile))
			{
				m_Bytes = File.ReadAllBytes(cacheFile);
				m_Done = true;
			}
			else if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				m_Error = "No network connection";
				m_Done = true;
			}
			else
			{
				Task.Run(() => Fetch(cacheFile));
			}
		}

		// The cached copy when (url, version) is in the cache, else a download stored there on success.
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url, Caching.PathOf(url, version));
		}

		async Task Fetch(string cacheFile)
		{
			try
			{
				using (HttpResponseMessage response = await s_Client.GetAsync(m_Url, HttpCompletionOption.ResponseHeadersRead))
				{
					m_Total = response.Content.Headers.ContentLength ?? -1;
					MemoryStream data = new MemoryStream();
					using (Stream stream = await response.Content.ReadAsStreamAsync())
					{
						byte[] buffer = new byte[8192];
						int n;
						while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
						{
							data.Write(buffer, 0, n);
							m_Received += n;
						}
					}
					m_Bytes = data.ToArray();
					if (!response.IsSuccessStatusCode)
					{
						m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
					else if (null != cacheFile)
					{
						Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
						File.WriteAllBytes(cacheFile, m_Bytes);
					}
				}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
			finally
			{
				m_Done = true;
			}
		}

		public string url { get { return m_Url; } }
		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Done ? 1f : (m_Total > 0 ? (float)m_Received / m_Total : 0f); } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
		public string text { get { return m_Done ? Encoding.UTF8.GetString(m_Bytes) : ""; } }
		public AssetBundle assetBundle
		{
			get
			{
				if (!m_Done || null != m_Error) return null;
				if (null == m_Bundle) m_Bundle = new AssetBundle(m_Bytes);
				return m_Bundle;
			}
		}

		public void Dispose() { }
	}

	// Downloads kept by URL and version under CacheFolder (the host may set it; by default "Cache" in the engine's data folder).
	public static class Caching
	{
		static string s_CacheFolder;
		public static string CacheFolder
		{
			get { return s_CacheFolder ?? Path.Combine(Engine.DataFolder, "Cache"); }
			set { s_CacheFolder = value; }
		}

		internal static string PathOf(string url, int version)
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(url));
			return Path.Combine(CacheFolder, Convert.ToHexString(hash, 0, 12), version.ToString());
		}

		public static bool IsVersionCached(string url, int version) { return File.Exists(PathOf(url, version)); }

		public static bool CleanCache()
		{
			if (Directory.Exists(CacheFolder)) Directory.Delete(CacheFolder, true);
			return true;
		}
	}

	public class AssetBundle : Object
	{
		internal byte[] m_Bytes;
		internal AssetBundle(byte[] bytes) { m_Bytes = bytes; }
		public void Unload(bool unloadAllLoadedObjects) { m_Bytes = null; }
	}

	public class TextAsset : Object
	{
		readonly string m_Text;
		public TextAsset(string text) { m_Text = text ?? ""; }
		public string text { get { return m_Text; } }
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(m_Text); } }
	}
}
