// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): key/value settings kept in a file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> _values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		/// <summary>One "type key value" a line; key and value base64 so that any text fits.</summary>
		static Dictionary<string, string> Values
		{
			get
			{
				if (_values != null) return _values;
				_values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] parts = line.Split(' ');
						if (parts.Length != 2) continue;
						_values[Decode(parts[0])] = Decode(parts[1]);
					}
				return _values;
			}
		}
		static string Encode(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }
		static string Decode(string s) { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }

		/// <summary>
		/// Every change rewrites the whole file at once, unlike Unity, which keeps changes in
		/// memory until Save is called or the application quits.
		/// </summary>
		static void Set(string key, string value) { lock (typeof(PlayerPrefs)) { Values[key] = value; Save(); } }
		static string Get(string key) { lock (typeof(PlayerPrefs)) { string v; return Values.TryGetValue(key, out v) ? v : null; } }

		public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			int r; string v = Get(key);
			return v != null && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
		}
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			float r; string v = Get(key);
			return v != null && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
		}
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key) ?? defaultValue; }
		public static bool HasKey(string key) { return Get(key) != null; }
		public static void DeleteKey(string key) { lock (typeof(PlayerPrefs)) { if (Values.Remove(key)) Save(); } }
		public static void DeleteAll() { lock (typeof(PlayerPrefs)) { Values.Clear(); Save(); } }

		public static void Save()
		{
			lock (typeof(PlayerPrefs))
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> kv in Values) sb.Append(Encode(kv.Key)).Append(' ').Append(Encode(kv.Value)).Append('\n');
				File.WriteAllText(FilePath, sb.ToString());
			}
		}
	}
}
