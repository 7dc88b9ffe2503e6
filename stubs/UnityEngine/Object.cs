// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object (name, the "destroyed is null" test, Destroy, Instantiate, FindObjectsOfType).
using System;

namespace UnityEngine {

	public class Object {
		internal string objectName = "";
		internal bool destroyed;

		public string name {
			get { return getName(); }
			set { setName(value); }
		}

		internal virtual string getName() {
			return objectName;
		}

		internal virtual void setName(string _value) {
			objectName = _value;
		}

		internal static bool alive(Object _o) {
			return (object)_o != null && !_o.destroyed;
		}

		internal Object cloneShallow() {
			return (Object)MemberwiseClone();
		}

		public static implicit operator bool(Object _o) {
			return alive(_o);
		}

		public static bool operator ==(Object _a, Object _b) {
			if ((object)_a == null && (object)_b == null) {
				return true;
			}
			if ((object)_b == null) {
				return !alive(_a);
			}
			if ((object)_a == null) {
				return !alive(_b);
			}
			return ReferenceEquals(_a, _b);
		}

		public static bool operator !=(Object _a, Object _b) {
			return !(_a == _b);
		}

		/// <summary>
		/// Only references are compared, so a destroyed object does not equal null here, unlike
		/// Unity's Equals.
		/// </summary>
		public override bool Equals(object _other) {
			return ReferenceEquals(this, _other);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override string ToString() {
			return name + " (" + GetType().FullName + ")";
		}

		public static void Destroy(Object _obj) {
			FrameLoop.destroyLater(_obj);
		}

		/// <summary>
		/// The asset flag is ignored here; Unity refuses to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object _obj, bool _allow_destroying_assets = false) {
			FrameLoop.destroyNow(_obj);
		}

		public static T Instantiate<T>(T _original) where T : Object {
			return (T)FrameLoop.instantiate(_original);
		}

		public static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation) where T : Object {
			T _copy = (T)FrameLoop.instantiate(_original);
			Transform _t = _copy is GameObject ? (_copy as GameObject).transform : _copy is Component ? (_copy as Component).transform : null;
			if (_t != null) {
				_t.position = _position;
				_t.localRotation = _rotation;
			}
			return _copy;
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			return FrameLoop.findAll<T>();
		}
	}
}
