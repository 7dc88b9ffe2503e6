// Stand-in for the Unity engine: cameras, screen, sprites, textures, materials, renderers and the immediate GUI. Nothing is drawn; sizes and bounds are kept so the code's layout maths works.
using System.Collections.Generic;

namespace UnityEngine {

	public sealed class Camera : Behaviour {
		public float orthographicSize = 5;

		/// <summary>
		/// Returns the first enabled, active camera. Unity instead returns the first enabled camera
		/// tagged MainCamera.
		/// </summary>
		public static Camera main {
			get {
				foreach (Camera _c in FrameLoop.cameras) {
					if (alive(_c) && _c.enabled && _c.go.activeInHierarchy) {
						return _c;
					}
				}
				return null;
			}
		}

		public float aspect {
			get { return (float)Screen.width / Screen.height; }
		}

		public Vector3 ViewportToWorldPoint(Vector3 _viewport) {
			Vector3 _p = transform.position;
			float _h = orthographicSize * 2;
			float _w = _h * aspect;
			return new Vector3(_p.x + (_viewport.x - 0.5f) * _w, _p.y + (_viewport.y - 0.5f) * _h, _p.z + _viewport.z);
		}
	}

	public struct Resolution {
		public int width { get; set; }
		public int height { get; set; }
	}

	public sealed class Screen {
		/// <summary>
		/// Fixed at 1280x720, while Unity reports the real window size.
		/// </summary>
		public static int width {
			get { return 1280; }
		}

		public static int height {
			get { return 720; }
		}

		public static Resolution[] resolutions {
			get { return new Resolution[] { new Resolution { width = 1280, height = 720 } }; }
		}
	}

	public sealed class QualitySettings {
		public static int vSyncCount { get; set; } = 1;
	}

	public struct LayerMask {
		/// <summary>
		/// Only the built-in layer names are known, so a layer named in the project settings gives
		/// -1 here, whereas Unity would give its index.
		/// </summary>
		public static int NameToLayer(string _name) {
			switch (_name) {
				case "Default": return 0;
				case "TransparentFX": return 1;
				case "Ignore Raycast": return 2;
				case "Water": return 4;
				case "UI": return 5;
				default: return -1;
			}
		}
	}

	public sealed class Shader : Object {
		internal static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

		private Shader() {
		}

		/// <summary>
		/// Always returns a shader, even for an unknown name, whereas Unity returns null.
		/// </summary>
		public static Shader Find(string _name) {
			Shader _s;
			if (!found.TryGetValue(_name, out _s)) {
				_s = new Shader();
				_s.objectName = _name;
				found[_name] = _s;
			}
			return _s;
		}
	}

	public class Material : Object {
		public Material(Shader _shader) {
			objectName = _shader == null ? "" : _shader.name;
		}
	}

	public sealed class MaterialPropertyBlock {
		internal Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public void SetColor(string _name, Color _color) {
			colors[_name] = _color;
		}
	}

	public class Texture : Object {
		internal int w;
		internal int h;

		public int height {
			get { return h; }
		}
	}

	public enum TextureFormat {
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public sealed class Texture2D : Texture {
		public Texture2D(int _width, int _height, TextureFormat _format, bool _mipmap) {
			w = _width;
			h = _height;
		}

		/// <summary>
		/// Pixels are not stored, unlike in Unity.
		/// </summary>
		public void SetPixel(int _x, int _y, Color _color) {
		}

		public void Apply() {
		}
	}

	public sealed class Sprite : Object {
		internal Texture2D texture;
		internal Rect rect;
		internal Vector2 pivot;
		internal float pixels_per_unit = 100;

		private Sprite() {
		}

		public static Sprite Create(Texture2D _texture, Rect _rect, Vector2 _pivot, float _pixels_per_unit) {
			Sprite _s = new Sprite();
			_s.texture = _texture;
			_s.rect = _rect;
			_s.pivot = _pivot;
			_s.pixels_per_unit = _pixels_per_unit == 0 ? 100 : _pixels_per_unit;
			_s.objectName = _texture == null ? "" : _texture.name;
			return _s;
		}

		public Bounds bounds {
			get {
				float _w = rect.width / pixels_per_unit;
				float _h = rect.height / pixels_per_unit;
				return new Bounds(new Vector3((0.5f - pivot.x) * _w, (0.5f - pivot.y) * _h, 0), new Vector3(_w, _h, 0));
			}
		}
	}

	public class Renderer : Component {
		private Material _shared_material;
		private Dictionary<string, Color> _property_colors = new Dictionary<string, Color>();

		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }

		public Material sharedMaterial {
			get {
				if (_shared_material == null) {
					_shared_material = new Material(Shader.Find("Sprites/Default"));
				}
				return _shared_material;
			}
			set {
				_shared_material = value;
			}
		}

		public void GetPropertyBlock(MaterialPropertyBlock _block) {
			_block.colors = new Dictionary<string, Color>(_property_colors);
		}

		public void SetPropertyBlock(MaterialPropertyBlock _block) {
			_property_colors = new Dictionary<string, Color>(_block.colors);
		}

		public virtual Bounds bounds {
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public sealed class SpriteRenderer : Renderer {
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		public override Bounds bounds {
			get {
				if (!alive(sprite)) {
					return base.bounds;
				}
				Vector3 _scale = transform.lossyScale;
				Bounds _local = sprite.bounds;
				return new Bounds(Vector3.add(transform.position, Vector3.mul(_scale, _local.center)), Vector3.mul(Vector3.abs(_scale), _local.size));
			}
		}
	}

	public sealed class Canvas : Behaviour {
	}

	public enum TextAnchor {
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public sealed class GUIStyleState {
		public Color textColor;
	}

	public sealed class GUIStyle {
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();

		public GUIStyle() {
		}
	}

	public class GUI {
		public static void Label(Rect _position, string _text, GUIStyle _style) {
		}
	}
}
