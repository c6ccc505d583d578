// Stand-in for the Unity engine: Time, Debug, Application, Screen, SystemInfo, Input (with the
// location service as a device set by settings), Random and JsonUtility.
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; } = FrameLoop.FrameTime;
		public static float time { get; private set; }
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return time; } }
		public static float timeSinceLevelLoad { get { return time; } }

		internal static void Advance(float dt) { time += dt; frameCount++; }
		internal static void Reset() { time = 0; frameCount = 0; }
	}

	public static class Debug
	{
		/// <summary>A development build of the player: the setting DEVELOPMENT_BUILD=1.</summary>
		public static bool isDebugBuild { get { return Environment.GetEnvironmentVariable("DEVELOPMENT_BUILD") == "1"; } }
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
	}

	public enum SystemLanguage { Japanese = 22, English = 10, Unknown = 42 }

	public static class Application
	{
		/// <summary>
		/// Always Japanese here; Unity reports the device's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.Japanese; } }
		public static string version { get { return "1.0.0"; } }

		/// <summary>The setting GAME_DATA_DIR, or the folder "save" beside the program.</summary>
		public static string persistentDataPath
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(AppContext.BaseDirectory, "save");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed here; Unity reports the real screen width and height.
		/// </summary>
		public static int width { get { return 1200; } }
		public static int height { get { return 800; } }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}

	public static class Input
	{
		public static LocationService location { get; } = new LocationService();
		public static Vector3 mousePosition { get; set; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
	}

	public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

	public struct LocationInfo
	{
		public float latitude, longitude;
	}

	/// <summary>The device's location service: on and running at LOCATION_LAT / LOCATION_LON (default 0,0).</summary>
	public class LocationService
	{
		public bool isEnabledByUser { get { return true; } }
		public LocationServiceStatus status { get; private set; } = LocationServiceStatus.Stopped;

		public LocationInfo lastData
		{
			get { return new LocationInfo { latitude = Setting("LOCATION_LAT"), longitude = Setting("LOCATION_LON") }; }
		}

		/// <summary>
		/// Goes straight to Running, ignoring both arguments; Unity passes through Initializing and
		/// can reach Failed.
		/// </summary>
		public void Start(float desiredAccuracyInMeters = 10f, float updateDistanceInMeters = 10f) { status = LocationServiceStatus.Running; }
		public void Stop() { status = LocationServiceStatus.Stopped; }

		static float Setting(string name)
		{
			float.TryParse(Environment.GetEnvironmentVariable(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var v);
			return v;
		}
	}

	public static class Random
	{
		static readonly System.Random sRandom = new System.Random();
		public static int Range(int min, int max) { return min >= max ? min : sRandom.Next(min, max); }
	}

	/// <summary>JSON of an object's public and [SerializeField] fields, as the engine writes it.</summary>
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		/// <summary>
		/// Writes public fields and public properties and skips private [SerializeField] fields;
		/// Unity's JsonUtility writes public and [SerializeField] fields and no properties.
		/// </summary>
		public static string ToJson(object obj) { return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options); }

		public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
	}
}
