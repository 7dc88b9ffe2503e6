// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (coroutines) and the yield instructions.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine {

	public class Component : Object {
		internal GameObject go;

		public GameObject gameObject {
			get { return go; }
		}

		public Transform transform {
			get { return go == null ? null : go.transform; }
		}

		internal override string getName() {
			return go == null ? objectName : go.name;
		}

		internal override void setName(string _value) {
			if (go == null) {
				objectName = _value;
			} else {
				go.name = _value;
			}
		}

		public T GetComponent<T>() {
			return go.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>(bool _include_inactive = false) {
			return go.GetComponentsInChildren<T>(_include_inactive);
		}
	}

	public class Behaviour : Component {
		/// <summary>
		/// A plain flag: changing it sends no OnEnable or OnDisable, as Unity does.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken;
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator _routine) {
			return FrameLoop.startCoroutine(this, _routine);
		}

		/// <summary>
		/// Finds only parameterless methods, while Unity's string form can also pass an argument
		/// through StartCoroutine(string, object).
		/// </summary>
		public Coroutine StartCoroutine(string _method_name) {
			for (Type _t = GetType(); _t != null && _t != typeof(MonoBehaviour); _t = _t.BaseType) {
				MethodInfo _m = _t.GetMethod(_method_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (_m != null && typeof(IEnumerator).IsAssignableFrom(_m.ReturnType)) {
					IEnumerator _routine;
					try {
						_routine = (IEnumerator)_m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
					} catch (Exception _e) {
						FrameLoop.logException(_e);
						return null;
					}
					return StartCoroutine(_routine);
				}
			}
			Debug.LogError("Coroutine '" + _method_name + "' couldn't be started!");
			return null;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute {
		internal readonly Type required;

		public RequireComponent(Type _type) {
			required = _type;
		}
	}

	public class YieldInstruction {
	}

	public sealed class Coroutine : YieldInstruction {
		internal bool done;

		internal Coroutine() {
		}
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;

		public WaitForSeconds(float _seconds) {
			seconds = _seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {
		public WaitForEndOfFrame() {
		}
	}

	/// <summary>
	/// Has no isDone or progress, unlike Unity's AsyncOperation.
	/// </summary>
	public class AsyncOperation : YieldInstruction {
	}
}
