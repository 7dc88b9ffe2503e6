// Stand-in for the Unity engine: Transform, the position/scale/rotation and the parent/children links of a GameObject (world = parent's world position + parent's scale * local; rotation kept but not applied).
using System.Collections.Generic;

namespace UnityEngine {

	public class Transform : Component {
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		private Vector3 _local_position;
		private Vector3 _local_scale = Vector3.one;
		private Vector3 _local_euler;

		internal Transform() {
		}

		public Vector3 localPosition {
			get { return _local_position; }
			set { _local_position = value; }
		}

		public Vector3 localScale {
			get { return _local_scale; }
			set { _local_scale = value; }
		}

		public Vector3 localEulerAngles {
			get { return _local_euler; }
			set { _local_euler = value; }
		}

		public Quaternion localRotation {
			get { return new Quaternion(_local_euler); }
			set { _local_euler = value.euler; }
		}

		internal Vector3 lossyScale {
			get { return parentT == null ? _local_scale : Vector3.mul(parentT.lossyScale, _local_scale); }
		}

		public Vector3 position {
			// World position ignores rotation here, while Unity also rotates the local offset by
			// the parent's rotation.
			get { return parentT == null ? _local_position : Vector3.add(parentT.position, Vector3.mul(parentT.lossyScale, _local_position)); }
			set { _local_position = parentT == null ? value : Vector3.div(value - parentT.position, parentT.lossyScale); }
		}

		public Transform parent {
			get { return parentT; }
			set { SetParent(value); }
		}

		public void SetParent(Transform _parent) {
			SetParent(_parent, true);
		}

		public void SetParent(Transform _parent, bool _world_position_stays) {
			if (_parent == parentT) {
				return;
			}
			for (Transform _t = _parent; _t != null; _t = _t.parentT) {
				if (_t == this) {
					return;
				}
			}
			Vector3 _world_position = position;
			Vector3 _world_scale = lossyScale;
			siblings().Remove(this);
			parentT = _parent;
			siblings().Add(this);
			if (_world_position_stays) {
				_local_scale = parentT == null ? _world_scale : Vector3.div(_world_scale, parentT.lossyScale);
				position = _world_position;
			}
			FrameLoop.wake(go);
		}

		internal List<Transform> siblings() {
			return parentT == null ? FrameLoop.roots : parentT.children;
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild(int _index) {
			return children[_index];
		}

		public void SetSiblingIndex(int _index) {
			List<Transform> _list = siblings();
			_list.Remove(this);
			if (_index < 0) {
				_index = 0;
			}
			if (_index > _list.Count) {
				_index = _list.Count;
			}
			_list.Insert(_index, this);
		}

		public void SetAsLastSibling() {
			List<Transform> _list = siblings();
			_list.Remove(this);
			_list.Add(this);
		}

		public Vector3 InverseTransformPoint(Vector3 _point) {
			// Rotation is not undone here, unlike Unity's InverseTransformPoint, which applies the
			// inverse rotation as well.
			return Vector3.div(_point - position, lossyScale);
		}
	}
}
