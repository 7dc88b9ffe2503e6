// Stand-in for the Unity engine: GameObject, a node of the scene tree holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		private readonly Transform _transform;

		public int layer;

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string _name) {
			objectName = _name;
			_transform = new Transform();
			_transform.go = this;
			components.Add(_transform);
			FrameLoop.roots.Add(_transform);
		}

		public Transform transform {
			get { return _transform; }
		}

		public GameObject gameObject {
			get { return this; }
		}

		public bool activeInHierarchy {
			get {
				for (Transform _t = _transform; _t != null; _t = _t.parentT) {
					if (!_t.go.activeSelf) {
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Turning an object off only clears the flag in this stub, while Unity also calls
		/// OnDisable on its enabled scripts.
		/// </summary>
		public void SetActive(bool _value) {
			if (activeSelf == _value) {
				return;
			}
			activeSelf = _value;
			if (_value) {
				FrameLoop.wake(this);
			}
		}

		public T AddComponent<T>() where T : Component {
			return (T)addComponent(typeof(T));
		}

		internal Component addComponent(Type _type) {
			foreach (RequireComponent _r in _type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (_r.required != null && getComponent(_r.required) == null) {
					addComponent(_r.required);
				}
			}
			Component _c = (Component)Activator.CreateInstance(_type, true);
			_c.go = this;
			components.Add(_c);
			FrameLoop.added(_c);
			return _c;
		}

		internal Component getComponent(Type _type) {
			foreach (Component _c in components) {
				if (_type.IsInstanceOfType(_c) && !_c.destroyed) {
					return _c;
				}
			}
			return null;
		}

		public T GetComponent<T>() {
			foreach (Component _c in components) {
				if (_c is T && !_c.destroyed) {
					return (T)(object)_c;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool _include_inactive = false) {
			List<T> _found = new List<T>();
			collect(_transform, _include_inactive, _found);
			return _found.ToArray();
		}

		private static void collect<T>(Transform _t, bool _include_inactive, List<T> _found) {
			if (!_include_inactive && !_t.go.activeInHierarchy) {
				return;
			}
			foreach (Component _c in _t.go.components) {
				if (_c is T && !_c.destroyed) {
					_found.Add((T)(object)_c);
				}
			}
			for (int _i = 0; _i < _t.children.Count; _i++) {
				collect(_t.children[_i], _include_inactive, _found);
			}
		}

		/// <summary>
		/// A name holding '/' is compared whole here, while Unity reads it as a path down the
		/// hierarchy.
		/// </summary>
		public static GameObject Find(string _name) {
			foreach (GameObject _go in FrameLoop.activeObjects()) {
				if (_go.name == _name) {
					return _go;
				}
			}
			return null;
		}
	}
}
