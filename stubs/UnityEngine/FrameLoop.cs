// Stand-in for the Unity engine: FrameLoop, the frame loop that runs the scene as Unity's player does (Awake, Start, Update, coroutines, OnMouseDown, OnGUI, Destroy at the end of the frame, OnApplicationFocus/Pause/Quit) on the typed commands; it draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine {

	public static class FrameLoop {
		internal static readonly List<Transform> roots = new List<Transform>();
		internal static readonly List<Camera> cameras = new List<Camera>();
		private static readonly List<MonoBehaviour> pending_start = new List<MonoBehaviour>();
		private static readonly List<Routine> routines = new List<Routine>();
		private static readonly List<Object> destroy_queue = new List<Object>();
		private static readonly Dictionary<Type, Hooks> hooks = new Dictionary<Type, Hooks>();
		private static int unawoken;
		private static bool in_end_of_frame;
		private static bool quit_done;

		private sealed class Hooks {
			/// <summary>
			/// Only these messages are looked up, so OnEnable, OnDisable, LateUpdate and
			/// FixedUpdate are never sent, unlike in Unity's player.
			/// </summary>
			public MethodInfo awake, start, update, on_gui, on_mouse_down, on_destroy, on_quit, on_focus, on_pause;
		}

		private enum Wait {
			NextFrame,
			Seconds,
			EndOfFrame,
			Routine
		}

		private sealed class Routine {
			public MonoBehaviour owner;
			public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
			public readonly Coroutine handle = new Coroutine();
			public Wait wait;
			public int ready_frame;
			public float resume_at;
			public Coroutine wait_for;
		}

		public static void run(TextReader _commands) {
			string _line;
			while (!Application.quit_requested && (_line = _commands.ReadLine()) != null) {
				command(_line.Trim());
			}
			quit();
		}

		private static void command(string _line) {
			if (_line.Length == 0 || _line.StartsWith("#")) {
				return;
			}
			if (_line == "quit") {
				Application.Quit();
				return;
			}
			if (_line == "screen") {
				printScreen();
				return;
			}
			if (_line == "wait" || _line.StartsWith("wait ")) {
				int _frames = 1;
				if (_line.Length > 4 && !int.TryParse(_line.Substring(4).Trim(), out _frames)) {
					Console.WriteLine("wait: not a number: " + _line.Substring(4).Trim());
					return;
				}
				for (int _i = 0; _i < _frames && !Application.quit_requested; _i++) {
					frame(null);
				}
				return;
			}
			if (_line.StartsWith("click ")) {
				click(_line.Substring(6).Trim());
				return;
			}
			KeyCode _key;
			if (char.IsLetter(_line[0]) && Enum.TryParse(_line, true, out _key) && Enum.IsDefined(typeof(KeyCode), _key)) {
				Input.keys_down.Add(_key);
				try {
					frame(null);
				} finally {
					Input.keys_down.Clear();
				}
				return;
			}
			Console.WriteLine("unknown command: " + _line);
		}

		private static void frame(Action _input) {
			Time.frame_count++;
			runStarts();
			if (Time.frame_count == 1) {
				foreach (MonoBehaviour _b in behaviours()) {
					Hooks _h = hooksOf(_b.GetType());
					if (_h.on_focus != null && runnable(_b)) {
						call(_b, _h.on_focus, true);
					}
					if (_h.on_pause != null && runnable(_b)) {
						call(_b, _h.on_pause, false);
					}
				}
			}
			if (_input != null) {
				_input();
			}
			foreach (MonoBehaviour _b in behaviours()) {
				Hooks _h = hooksOf(_b.GetType());
				if (_h.update != null && _b.started && runnable(_b)) {
					call(_b, _h.update);
				}
			}
			resume(false);
			// OnGUI runs once per frame here, whereas Unity calls it for each GUI event, at least
			// once for layout and once for repaint.
			foreach (MonoBehaviour _b in behaviours()) {
				Hooks _h = hooksOf(_b.GetType());
				if (_h.on_gui != null && _b.started && runnable(_b)) {
					call(_b, _h.on_gui);
				}
			}
			resume(true);
			flushDestroyed();
		}

		private static void quit() {
			if (quit_done) {
				return;
			}
			quit_done = true;
			foreach (MonoBehaviour _b in behaviours()) {
				Hooks _h = hooksOf(_b.GetType());
				if (_h.on_quit != null && _b.awoken && Object.alive(_b)) {
					call(_b, _h.on_quit);
				}
			}
			try {
				PlayerPrefs.Save();
			} catch (Exception _e) {
				Debug.LogError("PlayerPrefs: could not write " + PlayerPrefs.file + ": " + _e.Message);
			}
		}

		private static bool runnable(MonoBehaviour _b) {
			return Object.alive(_b) && _b.enabled && Object.alive(_b.go) && _b.go.activeInHierarchy;
		}

		private static void runStarts() {
			for (int _pass = 0; _pass < 100 && pending_start.Count > 0; _pass++) {
				List<MonoBehaviour> _now = new List<MonoBehaviour>();
				List<MonoBehaviour> _later = new List<MonoBehaviour>();
				foreach (MonoBehaviour _b in pending_start) {
					if (!Object.alive(_b)) {
						continue;
					}
					if (_b.enabled && _b.go.activeInHierarchy) {
						_now.Add(_b);
					} else {
						_later.Add(_b);
					}
				}
				pending_start.Clear();
				pending_start.AddRange(_later);
				if (_now.Count == 0) {
					return;
				}
				foreach (MonoBehaviour _b in _now) {
					if (!Object.alive(_b)) {
						continue;
					}
					awake(_b);
					_b.started = true;
					Hooks _h = hooksOf(_b.GetType());
					if (_h.start != null) {
						IEnumerator _routine = call(_b, _h.start) as IEnumerator;
						if (_routine != null) {
							startCoroutine(_b, _routine);
						}
					}
				}
			}
		}

		private static void awake(MonoBehaviour _b) {
			if (_b.awoken) {
				return;
			}
			_b.awoken = true;
			unawoken--;
			Hooks _h = hooksOf(_b.GetType());
			if (_h.awake != null) {
				call(_b, _h.awake);
			}
		}

		internal static void added(Component _c) {
			if (_c is Camera) {
				cameras.Add((Camera)_c);
			}
			MonoBehaviour _b = _c as MonoBehaviour;
			if (_b == null) {
				return;
			}
			unawoken++;
			pending_start.Add(_b);
			if (_c.go.activeInHierarchy) {
				awake(_b);
			}
		}

		internal static void wake(GameObject _go) {
			if (unawoken <= 0 || !Object.alive(_go) || !_go.activeInHierarchy) {
				return;
			}
			List<MonoBehaviour> _found = new List<MonoBehaviour>();
			collectBehaviours(_go.transform, _found);
			foreach (MonoBehaviour _b in _found) {
				if (Object.alive(_b) && _b.go.activeInHierarchy) {
					awake(_b);
				}
			}
		}

		private static List<MonoBehaviour> behaviours() {
			List<MonoBehaviour> _found = new List<MonoBehaviour>();
			foreach (Transform _root in roots.ToArray()) {
				collectBehaviours(_root, _found);
			}
			return _found;
		}

		private static void collectBehaviours(Transform _t, List<MonoBehaviour> _found) {
			if (!_t.go.activeSelf) {
				return;
			}
			foreach (Component _c in _t.go.components) {
				if (_c is MonoBehaviour) {
					_found.Add((MonoBehaviour)_c);
				}
			}
			for (int _i = 0; _i < _t.children.Count; _i++) {
				collectBehaviours(_t.children[_i], _found);
			}
		}

		internal static List<GameObject> activeObjects() {
			List<GameObject> _found = new List<GameObject>();
			foreach (Transform _root in roots.ToArray()) {
				collectObjects(_root, _found);
			}
			return _found;
		}

		private static void collectObjects(Transform _t, List<GameObject> _found) {
			if (!_t.go.activeSelf || _t.go.destroyed) {
				return;
			}
			_found.Add(_t.go);
			for (int _i = 0; _i < _t.children.Count; _i++) {
				collectObjects(_t.children[_i], _found);
			}
		}

		internal static T[] findAll<T>() where T : Object {
			List<T> _found = new List<T>();
			foreach (GameObject _go in activeObjects()) {
				if (_go is T) {
					_found.Add(_go as T);
					continue;
				}
				foreach (Component _c in _go.components) {
					if (_c is T && !_c.destroyed) {
						_found.Add(_c as T);
					}
				}
			}
			return _found.ToArray();
		}

		private static Hooks hooksOf(Type _type) {
			Hooks _h;
			if (!hooks.TryGetValue(_type, out _h)) {
				_h = new Hooks();
				_h.awake = find(_type, "Awake");
				_h.start = find(_type, "Start");
				_h.update = find(_type, "Update");
				_h.on_gui = find(_type, "OnGUI");
				_h.on_mouse_down = find(_type, "OnMouseDown");
				_h.on_destroy = find(_type, "OnDestroy");
				_h.on_quit = find(_type, "OnApplicationQuit");
				_h.on_focus = find(_type, "OnApplicationFocus", typeof(bool));
				_h.on_pause = find(_type, "OnApplicationPause", typeof(bool));
				hooks[_type] = _h;
			}
			return _h;
		}

		private static MethodInfo find(Type _type, string _name, params Type[] _parameters) {
			for (Type _t = _type; _t != null && _t != typeof(MonoBehaviour); _t = _t.BaseType) {
				MethodInfo _m = _t.GetMethod(_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, _parameters, null);
				if (_m != null) {
					return _m;
				}
			}
			return null;
		}

		private static object call(object _target, MethodInfo _method, params object[] _args) {
			try {
				return _method.Invoke(_target, BindingFlags.DoNotWrapExceptions, null, _args, null);
			} catch (Exception _e) {
				logException(_e);
				return null;
			}
		}

		internal static void logException(Exception _e) {
			while (_e is TargetInvocationException && _e.InnerException != null) {
				_e = _e.InnerException;
			}
			StringBuilder _out = new StringBuilder("Exception: " + _e.GetType().Name + ": " + _e.Message);
			if (_e.StackTrace != null) {
				string[] _lines = _e.StackTrace.Split('\n');
				for (int _i = 0; _i < _lines.Length && _i < 6; _i++) {
					if (_lines[_i].Contains("System.Reflection.") || _lines[_i].Contains("InvokeStub_") || _lines[_i].Contains("UnityEngine.FrameLoop.")) {
						break;
					}
					_out.Append('\n').Append(_lines[_i].TrimEnd());
				}
			}
			Console.WriteLine(_out.ToString());
		}

		internal static Coroutine startCoroutine(MonoBehaviour _owner, IEnumerator _enumerator) {
			if (_enumerator == null) {
				return null;
			}
			if (!Object.alive(_owner.go) || !_owner.go.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + _owner.name + "' is inactive!");
				return null;
			}
			Routine _r = new Routine();
			_r.owner = _owner;
			_r.stack.Push(_enumerator);
			routines.Add(_r);
			step(_r);
			return _r.handle;
		}

		private static void step(Routine _r) {
			while (true) {
				IEnumerator _top = _r.stack.Peek();
				bool _more;
				try {
					_more = _top.MoveNext();
				} catch (Exception _e) {
					logException(_e);
					finish(_r);
					return;
				}
				if (!_more) {
					_r.stack.Pop();
					if (_r.stack.Count == 0) {
						finish(_r);
						return;
					}
					continue;
				}
				object _yielded = _top.Current;
				if (_yielded is IEnumerator) {
					_r.stack.Push((IEnumerator)_yielded);
					continue;
				}
				_r.ready_frame = Time.frame_count + 1;
				if (_yielded is Coroutine && !((Coroutine)_yielded).done) {
					_r.wait = Wait.Routine;
					_r.wait_for = (Coroutine)_yielded;
				} else if (_yielded is WaitForSeconds) {
					_r.wait = Wait.Seconds;
					_r.resume_at = Time.time + ((WaitForSeconds)_yielded).seconds;
				} else if (_yielded is WaitForEndOfFrame) {
					_r.wait = Wait.EndOfFrame;
					_r.ready_frame = in_end_of_frame ? Time.frame_count + 1 : Math.Max(Time.frame_count, 1);
				} else {
					_r.wait = Wait.NextFrame;
				}
				return;
			}
		}

		private static void finish(Routine _r) {
			_r.handle.done = true;
			_r.stack.Clear();
		}

		private static void resume(bool _end_of_frame) {
			in_end_of_frame = _end_of_frame;
			int _frame = Time.frame_count;
			foreach (Routine _r in routines.ToArray()) {
				if (_r.handle.done) {
					continue;
				}
				// A routine ends only if its object is inactive at this check; Unity stops
				// coroutines as soon as the object is deactivated, so one deactivated and
				// reactivated within a frame keeps running here.
				if (!Object.alive(_r.owner) || !Object.alive(_r.owner.go) || !_r.owner.go.activeInHierarchy) {
					finish(_r);
					continue;
				}
				bool _ready;
				switch (_r.wait) {
					case Wait.EndOfFrame:
						_ready = _end_of_frame && _r.ready_frame <= _frame;
						break;
					case Wait.Seconds:
						_ready = !_end_of_frame && _r.ready_frame <= _frame && Time.time + 0.0001f >= _r.resume_at;
						break;
					case Wait.Routine:
						_ready = !_end_of_frame && _r.wait_for.done;
						break;
					default:
						_ready = !_end_of_frame && _r.ready_frame <= _frame;
						break;
				}
				if (_ready) {
					step(_r);
				}
			}
			routines.RemoveAll(_r => _r.handle.done);
			in_end_of_frame = false;
		}

		internal static void destroyLater(Object _obj) {
			if (Object.alive(_obj)) {
				destroy_queue.Add(_obj);
			}
		}

		private static void flushDestroyed() {
			while (destroy_queue.Count > 0) {
				Object[] _now = destroy_queue.ToArray();
				destroy_queue.Clear();
				foreach (Object _o in _now) {
					destroyNow(_o);
				}
			}
		}

		internal static void destroyNow(Object _obj) {
			if (!Object.alive(_obj)) {
				return;
			}
			if (_obj is GameObject) {
				GameObject _go = (GameObject)_obj;
				destroyTree(_go);
				_go.transform.siblings().Remove(_go.transform);
			} else if (_obj is Transform) {
				Debug.LogError("Can't destroy Transform component of '" + _obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
			} else if (_obj is Component) {
				Component _c = (Component)_obj;
				destroyComponent(_c);
				_c.go.components.Remove(_c);
			} else {
				_obj.destroyed = true;
			}
		}

		private static void destroyTree(GameObject _go) {
			foreach (Transform _child in _go.transform.children.ToArray()) {
				destroyTree(_child.go);
			}
			foreach (Component _c in _go.components.ToArray()) {
				destroyComponent(_c);
			}
			_go.destroyed = true;
		}

		private static void destroyComponent(Component _c) {
			if (_c.destroyed) {
				return;
			}
			MonoBehaviour _b = _c as MonoBehaviour;
			if (_b != null) {
				if (_b.awoken) {
					Hooks _h = hooksOf(_b.GetType());
					if (_h.on_destroy != null) {
						call(_b, _h.on_destroy);
					}
				} else {
					unawoken--;
				}
			}
			if (_c is Camera) {
				cameras.Remove((Camera)_c);
			}
			_c.destroyed = true;
		}

		internal static Object instantiate(Object _original) {
			if ((object)_original == null) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			if (_original is GameObject) {
				return cloneRoot((GameObject)_original);
			}
			if (_original is Component) {
				Component _c = (Component)_original;
				GameObject _copy = cloneRoot(_c.go);
				return _copy.components[_c.go.components.IndexOf(_c)];
			}
			Object _clone = _original.cloneShallow();
			_clone.objectName = _original.name + "(Clone)";
			_clone.destroyed = false;
			return _clone;
		}

		private static GameObject cloneRoot(GameObject _original) {
			List<Component> _made = new List<Component>();
			GameObject _copy = cloneTree(_original, null, _made);
			_copy.name = _original.name + "(Clone)";
			foreach (Component _c in _made) {
				added(_c);
			}
			return _copy;
		}

		private static GameObject cloneTree(GameObject _original, Transform _parent, List<Component> _made) {
			GameObject _copy = new GameObject(_original.name);
			_copy.activeSelf = _original.activeSelf;
			_copy.layer = _original.layer;
			if (_parent != null) {
				_copy.transform.SetParent(_parent, false);
			}
			// The root copy has no parent, so the original's local values become its world
			// position and angles; Unity's Instantiate keeps the original's world position and
			// rotation.
			_copy.transform.localPosition = _original.transform.localPosition;
			_copy.transform.localScale = _original.transform.localScale;
			_copy.transform.localEulerAngles = _original.transform.localEulerAngles;
			foreach (Component _c in _original.components) {
				if (_c is Transform) {
					continue;
				}
				Component _k = (Component)_c.cloneShallow();
				_k.go = _copy;
				_k.destroyed = false;
				if (_k is MonoBehaviour) {
					((MonoBehaviour)_k).awoken = false;
					((MonoBehaviour)_k).started = false;
				}
				_copy.components.Add(_k);
				_made.Add(_k);
			}
			foreach (Transform _child in _original.transform.children.ToArray()) {
				cloneTree(_child.go, _copy.transform, _made);
			}
			return _copy;
		}

		private static bool visible(UI.Text _t) {
			return Object.alive(_t) && _t.enabled && !string.IsNullOrEmpty(_t.text) && _t.color.a > 0;
		}

		private static bool visible(SpriteRenderer _r) {
			return Object.alive(_r) && Object.alive(_r.sprite) && _r.color.a > 0;
		}

		private static void printScreen() {
			List<string> _lines = new List<string>();
			foreach (Transform _root in roots.ToArray()) {
				screenNode(_root, 1, _lines);
			}
			Console.WriteLine(_lines.Count == 0 ? "screen: nothing shown" : "screen:");
			foreach (string _line in _lines) {
				Console.WriteLine(_line);
			}
		}

		private static void screenNode(Transform _t, int _depth, List<string> _lines) {
			GameObject _go = _t.go;
			if (!_go.activeSelf || _go.destroyed) {
				return;
			}
			int _at = _lines.Count;
			_lines.Add(null);
			StringBuilder _shown = new StringBuilder();
			foreach (Component _c in _go.components) {
				if (_c is UI.Text && visible((UI.Text)_c)) {
					_shown.Append(" \"").Append(((UI.Text)_c).text.Replace("\r", "").Replace("\n", "\\n")).Append('"');
				} else if (_c is SpriteRenderer && visible((SpriteRenderer)_c)) {
					string _sprite = ((SpriteRenderer)_c).sprite.name;
					Vector3 _p = _t.position;
					_shown.Append(" [").Append(string.IsNullOrEmpty(_sprite) ? "sprite" : _sprite).Append("] at ").Append(_p.x.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).Append(',').Append(_p.y.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			for (int _i = 0; _i < _t.children.Count; _i++) {
				screenNode(_t.children[_i], _depth + 1, _lines);
			}
			if (_shown.Length == 0 && _lines.Count == _at + 1) {
				_lines.RemoveAt(_at);
				return;
			}
			_lines[_at] = new string(' ', _depth * 2) + _go.name + _shown;
		}

		private static void click(string _text) {
			List<GameObject> _exact = new List<GameObject>();
			List<GameObject> _containing = new List<GameObject>();
			List<GameObject> _loose = new List<GameObject>();
			for (int _pass = 0; _pass < 2 && _exact.Count + _containing.Count + _loose.Count == 0; _pass++) {
				foreach (GameObject _go in activeObjects()) {
					foreach (Component _c in _go.components) {
						string _shown = shownBy(_c, _pass == 1);
						if (_shown == null) {
							continue;
						}
						if (_shown.Trim() == _text) {
							_exact.Add(_go);
						} else if (_shown.Contains(_text, StringComparison.Ordinal)) {
							_containing.Add(_go);
						} else if (_shown.Contains(_text, StringComparison.OrdinalIgnoreCase)) {
							_loose.Add(_go);
						}
					}
				}
			}
			foreach (List<GameObject> _list in new List<GameObject>[] { _exact, _containing, _loose }) {
				foreach (GameObject _go in _list) {
					// The handler is picked by shown text or sprite name, needs no collider and
					// may be an ancestor of the match, whereas Unity sends OnMouseDown to scripts
					// on the object whose collider the mouse ray hits.
					GameObject _handler = handlerOf(_go) ?? handlerUnder(_go);
					if (_handler != null) {
						frame(delegate {
							if (!Object.alive(_handler)) {
								return;
							}
							foreach (Component _c in _handler.components.ToArray()) {
								MonoBehaviour _b = _c as MonoBehaviour;
								if (Object.alive(_b) && hooksOf(_b.GetType()).on_mouse_down != null) {
									call(_b, hooksOf(_b.GetType()).on_mouse_down);
								}
							}
						});
						return;
					}
				}
			}
			if (_exact.Count + _containing.Count + _loose.Count == 0) {
				Console.WriteLine("click: no visible " + _text);
			} else {
				Console.WriteLine("click: nothing handles " + _text);
			}
			frame(null);
		}

		// what a component shows: a text first; a sprite's name when no text matches (picture buttons)
		private static string shownBy(Component _c, bool _sprites) {
			if (!_sprites) {
				return _c is UI.Text && visible((UI.Text)_c) ? ((UI.Text)_c).text : null;
			}
			return _c is SpriteRenderer && visible((SpriteRenderer)_c) ? ((SpriteRenderer)_c).sprite.name : null;
		}

		private static GameObject handlerOf(GameObject _go) {
			for (Transform _t = _go.transform; _t != null; _t = _t.parentT) {
				foreach (Component _c in _t.go.components) {
					if (_c is MonoBehaviour && hooksOf(_c.GetType()).on_mouse_down != null) {
						return _t.go;
					}
				}
			}
			return null;
		}

		// a picture without a handler of its own: the click lands on the handled sprite under its centre (as Unity's mouse ray)
		private static GameObject handlerUnder(GameObject _go) {
			SpriteRenderer _picture = _go.GetComponent<SpriteRenderer>();
			if (_picture == null) {
				return null;
			}
			Vector3 _at = _picture.bounds.center;
			GameObject _found = null;
			foreach (GameObject _other in activeObjects()) {
				SpriteRenderer _r = _other.GetComponent<SpriteRenderer>();
				if (_other == _go || _r == null || !visible(_r) || handlerOf(_other) == null) {
					continue;
				}
				Bounds _b = _r.bounds;
				if (_at.x >= _b.min.x && _at.x <= _b.max.x && _at.y >= _b.min.y && _at.y <= _b.max.y) {
					_found = handlerOf(_other);
				}
			}
			return _found;
		}
	}
}
