// Stand-in for the engine's device and platform services: Application (persistentDataPath from
// the setting GAME_DATA_DIR), Screen, Time (a fixed step), Input (the mouse, set by the host, and
// the location from the setting GAME_LOCATION="lat,lon"; unset, location is off), Debug (standard
// error) and PlayerPrefs (kept in a file in the data folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		Android,
		IPhonePlayer,
		OSXPlayer,
	}

	public static class Application
	{
		/// <summary>The last address OpenURL was asked to open.</summary>
		public static string OpenedURL;
		/// <summary>Set by Quit; the host stops.</summary>
		public static bool QuitRequested;

		/// <summary>
		/// Always Android in this stub, whatever the machine; Unity reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				return Path.GetFullPath(string.IsNullOrEmpty(dir) ? "gamedata" : dir);
			}
		}

		public static void OpenURL(string url)
		{
			OpenedURL = url;
			Debug.Log("OpenURL " + url);
		}

		public static void Quit()
		{
			QuitRequested = true;
		}

		// Nothing is drawn, so the screenshot is a blank image file in the data folder.
		public static void CaptureScreenshot(string filename)
		{
			Directory.CreateDirectory(persistentDataPath);
			File.WriteAllBytes(Path.Combine(persistentDataPath, filename), Convert.FromBase64String(
				"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="));
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 640 by 1136, where Unity reports the real screen size.
		/// </summary>
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
	}

	public static class Time
	{
		/// <summary>
		/// Unity's deltaTime is the measured length of the last frame; here it is always
		/// EngineLoop.DeltaTime.
		/// </summary>
		public static float deltaTime { get { return EngineLoop.DeltaTime; } }
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}
	}

	public enum LocationServiceStatus
	{
		Stopped,
		Initializing,
		Running,
		Failed,
	}

	public struct LocationInfo
	{
		public float latitude;
		public float longitude;
	}

	public class LocationService
	{
		bool started;

		static string Setting
		{
			get { return Environment.GetEnvironmentVariable("GAME_LOCATION"); }
		}

		public bool isEnabledByUser { get { return !string.IsNullOrEmpty(Setting); } }

		public LocationServiceStatus status
		{
			// Unity passes through Initializing before Running; here status is Running as soon as
			// Start has been called and the setting is non-empty.
			get { return started && isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Stopped; }
		}

		public void Start()
		{
			started = true;
		}

		public LocationInfo lastData
		{
			get
			{
				if (status != LocationServiceStatus.Running) return new LocationInfo();
				string[] parts = Setting.Split(',');
				return new LocationInfo {
					latitude = float.Parse(parts[0], CultureInfo.InvariantCulture),
					longitude = float.Parse(parts[1], CultureInfo.InvariantCulture)
				};
			}
		}
	}

	public static class Input
	{
		static LocationService service = new LocationService();
		static bool held;
		static int downFrame = -1, upFrame = -1;

		public static Vector3 mousePosition { get; private set; }
		public static LocationService location { get { return service; } }

		/// <summary>The host's touch: where the finger is and whether it is down.</summary>
		public static void SetTouch(Vector3 position, bool down)
		{
			mousePosition = position;
			if (down && !held) downFrame = EngineLoop.FrameCount + 1;
			if (!down && held) upFrame = EngineLoop.FrameCount + 1;
			held = down;
		}

		internal static void Reset()
		{
			service = new LocationService();
			held = false;
			downFrame = upFrame = -1;
			mousePosition = Vector3.zero;
		}

		public static bool GetMouseButton(int button)
		{
			// Only button 0 is modeled; any other button reads as not held.
			return button == 0 && held;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && downFrame == EngineLoop.FrameCount;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && upFrame == EngineLoop.FrameCount;
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
		}

		internal static void Reload()
		{
			values = null;
		}

		// One "key<TAB>value" line per entry; the file is read again when the data folder changes.
		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null || loadedFrom != FilePath)
				{
					values = new Dictionary<string, string>();
					loadedFrom = FilePath;
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0) values[line.Substring(0, tab)] = Unescape(line.Substring(tab + 1));
						}
				}
				return values;
			}
		}

		static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			var lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in Values)
				lines.Add(pair.Key + "\t" + pair.Value.Replace("\\", "\\\\").Replace("\n", "\\n"));
			File.WriteAllLines(FilePath, lines.ToArray(), Encoding.UTF8);
		}

		static string Unescape(string text)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '\\' && i + 1 < text.Length)
				{
					i++;
					sb.Append(text[i] == 'n' ? '\n' : text[i]);
				}
				else
					sb.Append(text[i]);
			}
			return sb.ToString();
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? "";
			// Unity keeps changes in memory until PlayerPrefs.Save or quit; this stub writes the
			// whole file on every set.
			Save();
		}

		public static int GetInt(string key, int defaultValue)
		{
			string value;
			int parsed;
			return Values.TryGetValue(key, out value) && int.TryParse(value, out parsed) ? parsed : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			SetString(key, value.ToString());
		}
	}
}
