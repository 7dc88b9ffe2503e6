// Stand-in for the Unity engine: UnityEngine.UI Graphic and Text (a text field's content, colour and size; nothing is drawn).
namespace UnityEngine.UI {

	/// <summary>
	/// Graphic can be created here, unlike Unity, where it is abstract.
	/// </summary>
	public class Graphic : MonoBehaviour {
		public Color color { get; set; } = Color.white;
	}

	public class Text : Graphic {
		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
	}
}
