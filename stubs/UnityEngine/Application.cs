// Stand-in for the Unity engine: Application, SystemInfo, Handheld, Debug (to standard output), WWW (local files only: there is no network) and Event.
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace UnityEngine {

	public enum SystemLanguage {
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Finnish = 13,
		French = 14,
		German = 15,
		Hungarian = 18,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
		Swedish = 35,
		Turkish = 37,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42
	}

	public sealed class Application {
		internal static bool quit_requested;

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// Always English here, whereas Unity reports the device's language.
		/// </summary>
		public static SystemLanguage systemLanguage {
			get { return SystemLanguage.English; }
		}

		/// <summary>
		/// Only sets a flag that the frame loop reads; Unity's Quit closes the application.
		/// </summary>
		public static void Quit() {
			quit_requested = true;
		}

		public static void OpenURL(string _url) {
			Console.WriteLine("OpenURL: " + _url);
		}
	}

	public sealed class SystemInfo {
		public static string operatingSystem {
			get { return RuntimeInformation.OSDescription; }
		}
	}

	public enum FullScreenMovieControlMode {
		Full = 0,
		Minimal = 1,
		CancelOnInput = 2,
		Hidden = 3
	}

	public sealed class Handheld {
		public static bool PlayFullScreenMovie(string _path, Color _background, FullScreenMovieControlMode _mode) {
			Console.WriteLine("Movie: " + _path);
			return true;
		}
	}

	public sealed class Debug {
		public static void Log(object _message) {
			Console.WriteLine(_message == null ? "Null" : _message.ToString());
		}

		public static void LogWarning(object _message) {
			Console.WriteLine("Warning: " + (_message == null ? "Null" : _message.ToString()));
		}

		public static void LogError(object _message) {
			Console.WriteLine("Error: " + (_message == null ? "Null" : _message.ToString()));
		}
	}

	public sealed class WWW {
		private readonly byte[] _bytes = new byte[0];
		private readonly string _error;

		/// <summary>
		/// Reads a local file at once and gives an error for network URLs, where Unity's WWW
		/// downloads in the background.
		/// </summary>
		public WWW(string _url) {
			string _path = _url ?? "";
			if (_path.StartsWith("file://")) {
				_path = _path.Substring("file://".Length);
			} else if (_path.Contains("://")) {
				_error = "no network";
				return;
			}
			try {
				_bytes = File.ReadAllBytes(_path);
			} catch (Exception _e) {
				_error = "Couldn't open file " + _path + ": " + _e.Message;
			}
		}

		public byte[] bytes {
			get { return _bytes; }
		}

		public string error {
			get { return _error; }
		}

		public static string EscapeURL(string _s) {
			return WebUtility.UrlEncode(_s);
		}
	}

	public sealed class Event {
	}
}
