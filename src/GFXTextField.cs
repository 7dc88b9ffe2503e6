/*
 * Wraps a Unity UI Text object placed under this sprite's game object and keeps the text, colour,
 * font and box size. Because no layout is taken from Unity, measure estimates the wrapped text
 * size. It assumes each character is half the font size wide and each line is 1.2 times the font
 * size tall. Setting text or width reruns measure, and textWidth, textHeight and preferredWidth
 * report what it found. The colour is converted together with the inherited alpha at the moment it
 * is set.
 */
using UnityEngine;

public class GFXTextField : GFXSprite
{
	private const float CHAR_WIDTH = 0.5f;
	private const float LINE_HEIGHT = 1.2f;

	private UnityEngine.UI.Text ui_text;
	private int field_width;
	private int field_height;
	private string font_name;
	private int font_size;
	private string align;
	private uint text_color;
	private string current_text = string.Empty;
	private float measured_width = 0f;
	private float measured_height = 0f;
	private float measured_preferred_width = 0f;

	/// <summary>
	/// The order matters here. ui_text must exist before textColor and text are assigned, because
	/// both setters skip the Text component while it is null. font_size must also be set before
	/// text, since measure reads it.
	/// </summary>
	public GFXTextField(int _width, int _height, string _text, string _font, int _font_size, uint _color, bool _b, string _align) : base("Text")
	{
		field_width = _width;
		field_height = _height;
		font_name = _font;
		font_size = _font_size;
		align = _align;
		GameObject text_object = new GameObject("Text");
		text_object.transform.SetParent(obj.transform, false);
		ui_text = text_object.AddComponent<UnityEngine.UI.Text>();
		GetRenderer();
		ui_text.fontSize = _font_size;
		textColor = _color;
		text = _text;
	}

	public string text
	{
		get
		{
			return current_text;
		}
		set
		{
			current_text = value == null ? string.Empty : value;
			if (ui_text != null)
				ui_text.text = current_text;
			measure();
		}
	}

	public uint textColor
	{
		get
		{
			return text_color;
		}
		set
		{
			text_color = value;
			if (ui_text != null)
				ui_text.color = UintToColor(value, alpha);
		}
	}

	/// <summary>
	/// The value is truncated to an int, so setting 99.9 stores 99. Setting the width remeasures
	/// the text, but setting the height does not.
	/// </summary>
	public new float width
	{
		get { return field_width; }
		set
		{
			field_width = (int)value;
			measure();
		}
	}

	public new float height
	{
		get { return field_height; }
		set { field_height = (int)value; }
	}

	public float textWidth
	{
		get { return measured_width; }
	}

	public float textHeight
	{
		get { return measured_height; }
	}

	public float preferredWidth
	{
		get { return measured_preferred_width; }
	}

	public string getFontName()
	{
		return font_name;
	}

	/// <summary>
	/// Wraps each paragraph word by word into lines of at most max_chars characters. For example,
	/// font size 20 gives a 10-unit character, and a field width of 100 allows 10 characters.
	/// "hello world again" then wraps into three lines of 5, giving a width of 50, a height of
	/// 3*1.2*20=72 and a preferredWidth of 17*10=170. Empty text counts no lines, so every result
	/// is 0.
	/// </summary>
	private void measure()
	{
		float char_width = CHAR_WIDTH * font_size;
		// A field width or font size of zero or less turns wrapping off.
		int max_chars = (field_width > 0 && char_width > 0f) ? Mathf.Max(1, (int)(field_width / char_width)) : int.MaxValue;
		int lines = 0;
		int widest = 0;
		int longest_paragraph = 0;
		if (current_text.Length > 0)
		{
			foreach (string paragraph in current_text.Replace("\r", string.Empty).Split('\n'))
			{
				longest_paragraph = Mathf.Max(longest_paragraph, paragraph.Length);
				int line_length = 0;
				lines++;
				foreach (string word in paragraph.Split(' '))
				{
					int needed = line_length == 0 ? word.Length : line_length + 1 + word.Length;
					if (line_length > 0 && needed > max_chars)
					{
						widest = Mathf.Max(widest, line_length);
						lines++;
						line_length = word.Length;
					}
					else
						line_length = needed;
					// A word longer than a line is cut into max_chars pieces, each counting a
					// line. A 25-character word with max_chars 10 adds two lines and leaves 5
					// characters on the last one.
					while (line_length > max_chars)
					{
						widest = Mathf.Max(widest, max_chars);
						lines++;
						line_length -= max_chars;
					}
				}
				widest = Mathf.Max(widest, line_length);
			}
		}
		measured_width = widest * char_width;
		measured_height = lines * LINE_HEIGHT * font_size;
		measured_preferred_width = longest_paragraph * char_width;
	}
}
