// Stand-in for the Unity engine: the value types and maths (Vector2, Vector3, Quaternion, Color, Rect, Bounds, Mathf, Random).
using System;

namespace UnityEngine {

	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float _x, float _y) {
			x = _x;
			y = _y;
		}

		public static Vector2 zero {
			get { return new Vector2(0, 0); }
		}

		public override string ToString() {
			return "(" + x.ToString("0.00") + ", " + y.ToString("0.00") + ")";
		}
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float _x, float _y, float _z) {
			x = _x;
			y = _y;
			z = _z;
		}

		public Vector3(float _x, float _y) {
			x = _x;
			y = _y;
			z = 0;
		}

		public static Vector3 zero {
			get { return new Vector3(0, 0, 0); }
		}

		public static Vector3 one {
			get { return new Vector3(1, 1, 1); }
		}

		public static implicit operator Vector2(Vector3 _v) {
			return new Vector2(_v.x, _v.y);
		}

		public static implicit operator Vector3(Vector2 _v) {
			return new Vector3(_v.x, _v.y, 0);
		}

		public static Vector3 operator -(Vector3 _a, Vector3 _b) {
			return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z);
		}

		public static Vector3 operator -(Vector3 _a) {
			return new Vector3(-_a.x, -_a.y, -_a.z);
		}

		internal static Vector3 add(Vector3 _a, Vector3 _b) {
			return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z);
		}

		internal static Vector3 mul(Vector3 _a, Vector3 _b) {
			return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z);
		}

		internal static Vector3 div(Vector3 _a, Vector3 _b) {
			return new Vector3(_b.x == 0 ? 0 : _a.x / _b.x, _b.y == 0 ? 0 : _a.y / _b.y, _b.z == 0 ? 0 : _a.z / _b.z);
		}

		internal static Vector3 abs(Vector3 _a) {
			return new Vector3(Math.Abs(_a.x), Math.Abs(_a.y), Math.Abs(_a.z));
		}

		public override string ToString() {
			return "(" + x.ToString("0.00") + ", " + y.ToString("0.00") + ", " + z.ToString("0.00") + ")";
		}
	}

	/// <summary>
	/// Rotation is held as Euler angles in this stub, while Unity's Quaternion stores x, y, z and w
	/// components, so identity here is zero angles rather than (0, 0, 0, 1).
	/// </summary>
	public struct Quaternion {
		internal Vector3 euler;

		internal Quaternion(Vector3 _euler) {
			euler = _euler;
		}

		public static Quaternion identity {
			get { return new Quaternion(Vector3.zero); }
		}
	}

	public struct Color {
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float _r, float _g, float _b, float _a) {
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}

		public Color(float _r, float _g, float _b) : this(_r, _g, _b, 1) {
		}

		public static Color black {
			get { return new Color(0, 0, 0, 1); }
		}

		public static Color white {
			get { return new Color(1, 1, 1, 1); }
		}

		public override string ToString() {
			return "RGBA(" + r.ToString("0.000") + ", " + g.ToString("0.000") + ", " + b.ToString("0.000") + ", " + a.ToString("0.000") + ")";
		}
	}

	public struct Rect {
		private float m_x;
		private float m_y;
		private float m_width;
		private float m_height;

		public Rect(float _x, float _y, float _width, float _height) {
			m_x = _x;
			m_y = _y;
			m_width = _width;
			m_height = _height;
		}

		public float x {
			get { return m_x; }
			set { m_x = value; }
		}

		public float y {
			get { return m_y; }
			set { m_y = value; }
		}

		public float width {
			get { return m_width; }
			set { m_width = value; }
		}

		public float height {
			get { return m_height; }
			set { m_height = value; }
		}
	}

	public struct Bounds {
		private Vector3 m_center;
		private Vector3 m_extents;

		/// <summary>
		/// This constructor is internal here, while Unity's Bounds(center, size) is public.
		/// </summary>
		internal Bounds(Vector3 _center, Vector3 _size) {
			m_center = _center;
			m_extents = new Vector3(_size.x / 2, _size.y / 2, _size.z / 2);
		}

		public Vector3 center {
			get { return m_center; }
		}

		public Vector3 extents {
			get { return m_extents; }
		}

		public Vector3 size {
			get { return new Vector3(m_extents.x * 2, m_extents.y * 2, m_extents.z * 2); }
		}

		public Vector3 min {
			get { return m_center - m_extents; }
		}

		public Vector3 max {
			get { return Vector3.add(m_center, m_extents); }
		}

		public void Encapsulate(Bounds _other) {
			Vector3 _min = min;
			Vector3 _max = max;
			Vector3 _omin = _other.min;
			Vector3 _omax = _other.max;
			Vector3 _nmin = new Vector3(Math.Min(_min.x, _omin.x), Math.Min(_min.y, _omin.y), Math.Min(_min.z, _omin.z));
			Vector3 _nmax = new Vector3(Math.Max(_max.x, _omax.x), Math.Max(_max.y, _omax.y), Math.Max(_max.z, _omax.z));
			m_center = new Vector3((_nmin.x + _nmax.x) / 2, (_nmin.y + _nmax.y) / 2, (_nmin.z + _nmax.z) / 2);
			m_extents = new Vector3((_nmax.x - _nmin.x) / 2, (_nmax.y - _nmin.y) / 2, (_nmax.z - _nmin.z) / 2);
		}
	}

	public struct Mathf {
		public const float PI = (float)Math.PI;

		public static float Abs(float _f) {
			return Math.Abs(_f);
		}

		public static int Abs(int _i) {
			return Math.Abs(_i);
		}

		public static float Atan2(float _y, float _x) {
			return (float)Math.Atan2(_y, _x);
		}

		public static float Cos(float _f) {
			return (float)Math.Cos(_f);
		}

		public static float Sin(float _f) {
			return (float)Math.Sin(_f);
		}

		public static float Sqrt(float _f) {
			return (float)Math.Sqrt(_f);
		}

		public static float Floor(float _f) {
			return (float)Math.Floor(_f);
		}

		public static float Round(float _f) {
			return (float)Math.Round(_f);
		}

		public static float Max(float _a, float _b) {
			return _a > _b ? _a : _b;
		}

		public static int Max(int _a, int _b) {
			return _a > _b ? _a : _b;
		}

		public static float Min(float _a, float _b) {
			return _a < _b ? _a : _b;
		}

		public static int Min(int _a, int _b) {
			return _a < _b ? _a : _b;
		}
	}

	public sealed class Random {
		/// <summary>
		/// The fixed seed 0 makes every run draw the same sequence, whereas Unity seeds its
		/// generator differently at each start.
		/// </summary>
		internal static System.Random generator = new System.Random(0);

		/// <summary>
		/// NextDouble stays below 1, so value never reaches 1 and the float Range never returns
		/// _max, unlike Unity, whose float results include both ends.
		/// </summary>
		public static float value {
			get { return (float)generator.NextDouble(); }
		}

		public static float Range(float _min, float _max) {
			return _min + (float)generator.NextDouble() * (_max - _min);
		}

		public static int Range(int _min, int _max) {
			if (_max <= _min) {
				return _min;
			}
			return generator.Next(_min, _max);
		}
	}
}
