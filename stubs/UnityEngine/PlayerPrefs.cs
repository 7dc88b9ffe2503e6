// Stand-in for the Unity engine: PlayerPrefs kept in a JSON file under the user's home folder ($HOME/.roadnottaken/playerprefs.json), written on Save() and when the run ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {

	public sealed class PlayerPrefs {
		private static Dictionary<string, string> values;

		/// <summary>
		/// Every run uses this one path. Unity instead keeps prefs in a platform store named after
		/// the company and product, such as the registry on Windows.
		/// </summary>
		internal static string file {
			get {
				string _home = Environment.GetEnvironmentVariable("HOME");
				if (string.IsNullOrEmpty(_home)) {
					_home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				}
				return Path.Combine(_home, ".roadnottaken", "playerprefs.json");
			}
		}

		private static Dictionary<string, string> data {
			get {
				if (values == null) {
					reload();
				}
				return values;
			}
		}

		internal static void reload() {
			values = new Dictionary<string, string>();
			try {
				if (File.Exists(file)) {
					values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>();
				}
			} catch (Exception _e) {
				Debug.LogError("PlayerPrefs: could not read " + file + ": " + _e.Message);
			}
		}

		public static string GetString(string _key, string _default_value = "") {
			string _v;
			return data.TryGetValue(_key, out _v) ? _v : _default_value;
		}

		public static void SetString(string _key, string _value) {
			data[_key] = _value;
		}

		public static void DeleteAll() {
			data.Clear();
		}

		public static void Save() {
			SortedDictionary<string, string> _sorted = new SortedDictionary<string, string>(data, StringComparer.Ordinal);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, JsonSerializer.Serialize(_sorted, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
		}
	}
}
