// Stand-in for Unity's WWW and WWWForm: real HTTP (GET, or POST of a form, url-encoded). The
// setting GAME_SERVER (e.g. http://127.0.0.1:8080) replaces the scheme and host of every address,
// so all the game's server hosts reach the game server stand-in on this machine. The request is
// made when the WWW is created, so it is done when the game first looks at it and runs repeat.
// Asset bundles and textures are blank assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		internal byte[] Encode()
		{
			var sb = new StringBuilder();
			foreach (KeyValuePair<string, string> field in fields)
			{
				if (sb.Length > 0) sb.Append('&');
				sb.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value ?? ""));
			}
			return Encoding.UTF8.GetBytes(sb.ToString());
		}
	}

	public class WWW : IDisposable
	{
		byte[] body = new byte[0];
		string failure;
		AssetBundle bundle;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			url = Redirect(url);
			try
			{
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.Timeout = 30000;
				request.Method = form == null ? "GET" : "POST";
				if (form != null)
				{
					byte[] data = form.Encode();
					request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = data.Length;
					using (Stream s = request.GetRequestStream()) s.Write(data, 0, data.Length);
				}
				using (var response = (HttpWebResponse)request.GetResponse())
					body = Read(response);
			}
			catch (WebException e)
			{
				var response = e.Response as HttpWebResponse;
				failure = response != null ? (int)response.StatusCode + " " + response.StatusDescription : e.Message;
				if (response != null) response.Close();
			}
		}

		WWW()
		{
		}

		internal static string Redirect(string url)
		{
			string server = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrEmpty(server)) return url;
			var uri = new Uri(url);
			return server.TrimEnd('/') + uri.PathAndQuery;
		}

		static byte[] Read(WebResponse response)
		{
			using (Stream s = response.GetResponseStream())
			using (var m = new MemoryStream())
			{
				s.CopyTo(m);
				return m.ToArray();
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
		{
			return new WWW();
		}

		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string error { get { return failure; } }
		public int size { get { return body.Length; } }
		public string text { get { return Encoding.UTF8.GetString(body); } }
		public Texture2D texture { get { return new Texture2D(); } }

		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null) bundle = new AssetBundle();
				return bundle;
			}
		}

		public void Dispose()
		{
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>At the end of the frame every object but the DontDestroyOnLoad ones goes, and
		/// the host builds the scene again.</summary>
		public static void LoadScene(string sceneName)
		{
			EngineLoop.RequestScene(sceneName);
		}
	}
}
