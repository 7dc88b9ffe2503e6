// Stand-in for the Unity engine: Resources reads the files copied from src/Assets/Resources/ beside the program (TextAsset from .json/.txt/.bytes; textures, sprites and sounds are blank placeholders named after their path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {

	public sealed class TextAsset : Object {
		private readonly string _text;

		internal TextAsset(string _name, string _content) {
			objectName = _name;
			_text = _content;
		}

		public string text {
			get { return _text; }
		}
	}

	public sealed class Resources {
		internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		private static readonly string[] text_extensions = { ".json", ".txt", ".bytes" };
		private static readonly string[] texture_extensions = { ".png", ".jpg", ".jpeg", ".psd", ".tga" };
		private static readonly string[] audio_extensions = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };

		internal static string folder {
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static T Load<T>(string _path) where T : Object {
			string _key = typeof(T).Name + ":" + _path;
			Object _o;
			if (loaded.TryGetValue(_key, out _o)) {
				return _o as T;
			}
			_o = load(typeof(T), _path);
			if (_o != null) {
				loaded[_key] = _o;
			}
			return _o as T;
		}

		private static Object load(Type _type, string _path) {
			if (_type == typeof(TextAsset) || _type == typeof(Object)) {
				foreach (string _ext in text_extensions) {
					string _file = Path.Combine(folder, _path + _ext);
					if (File.Exists(_file)) {
						return new TextAsset(Path.GetFileName(_path), File.ReadAllText(_file));
					}
				}
				return null;
			}
			// Other types get a blank placeholder even when no file exists, whereas Unity's Load
			// returns null for a missing path.
			return placeholder(_type, _path);
		}

		private static Object placeholder(Type _type, string _name) {
			if (_type == typeof(Texture2D) || _type == typeof(Texture)) {
				// Placeholder textures are 1024 by 1024 whatever the image's size, unlike Unity,
				// which loads the real pixels.
				Texture2D _t = new Texture2D(1024, 1024, TextureFormat.RGBA32, false);
				_t.objectName = _name;
				return _t;
			}
			if (_type == typeof(Sprite)) {
				Texture2D _t = new Texture2D(100, 100, TextureFormat.RGBA32, false);
				_t.objectName = _name;
				return Sprite.Create(_t, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100);
			}
			if (_type == typeof(AudioClip)) {
				AudioClip _a = new AudioClip();
				_a.objectName = _name;
				return _a;
			}
			return null;
		}

		public static T[] LoadAll<T>(string _path) where T : Object {
			string _dir = Path.Combine(folder, _path);
			List<T> _found = new List<T>();
			if (!Directory.Exists(_dir)) {
				return _found.ToArray();
			}
			string[] _extensions = typeof(T) == typeof(TextAsset) ? text_extensions : typeof(T) == typeof(AudioClip) ? audio_extensions : texture_extensions;
			List<string> _files = Directory.GetFiles(_dir, "*", SearchOption.AllDirectories).Where(_f => _extensions.Contains(Path.GetExtension(_f).ToLowerInvariant())).ToList();
			_files.Sort(StringComparer.Ordinal);
			foreach (string _file in _files) {
				string _relative = Path.GetRelativePath(folder, _file).Replace('\\', '/');
				_relative = _relative.Substring(0, _relative.Length - Path.GetExtension(_relative).Length);
				T _o = Load<T>(_relative);
				if (_o != null) {
					_found.Add(_o);
				}
			}
			return _found.ToArray();
		}

		public static void UnloadAsset(Object _asset) {
			foreach (string _key in loaded.Where(_kv => ReferenceEquals(_kv.Value, _asset)).Select(_kv => _kv.Key).ToList()) {
				loaded.Remove(_key);
			}
		}

		/// <summary>
		/// Nothing is freed or removed from the cache here, while Unity unloads assets no longer
		/// referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() {
			return new AsyncOperation();
		}
	}
}
