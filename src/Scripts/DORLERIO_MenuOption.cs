/// <summary>
/// Holds one menu entry: its label, position, alignment and trigger delegate, plus the button,
/// selector and text field references, which the constructor leaves unset. Jiggle moves each text
/// field that still has a game object by jiggle_offset and then flips the offset's sign. The first
/// call shifts the fields 0.001 right, the next shifts them 0.001 left, and each pair of calls
/// returns them to where they started.
/// </summary>
public class DORLERIO_MenuOption
{
	public delegate void MenuTriggered();

	public string text;
	public float x;
	public float y;
	public MenuTriggered func;
	public int text_width;
	public string text_align;
	public GFXSprite button;
	public GFXTextField textfield_selected;
	public GFXTextField textfield_unselected;
	public GFXTextField right_textfield_selected;
	public GFXTextField right_textfield_unselected;
	public GFXSprite special_selector;
	public bool select_this = false;
	private float jiggle_offset = 0.001f;

	public DORLERIO_MenuOption(string _text, float _x, float _y, MenuTriggered _func, string _font, int _font_size, int _text_width, string _text_align)
	{
		text = _text;
		x = _x;
		y = _y;
		func = _func;
		text_width = _text_width;
		text_align = _text_align;
	}

	public void Jiggle()
	{
		GFXTextField[] fields = new GFXTextField[] { textfield_selected, textfield_unselected, right_textfield_selected, right_textfield_unselected };
		foreach (GFXTextField field in fields)
		{
			if (field != null && field.gameObject != null)
			{
				field.x += jiggle_offset;
			}
		}
		jiggle_offset = -jiggle_offset;
	}
}
