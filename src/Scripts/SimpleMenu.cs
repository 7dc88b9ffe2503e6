/*
 * Runs a vertical menu drawn on a GFX layer. For each entry, addOption builds a button sprite
 * holding a touch hit area plus a selected and an unselected text field, and sends clicks and
 * swipe input to the option's callback. current_option indexes options; moveUp, moveDown and
 * selectOption change it and then call positionSelector to place the shared selector sprite. Moves
 * and select are throttled by canMove and Moved against Main.menu_throttle. Escape, or select on
 * an empty menu, calls the escape_func given at construction; destroy destroys the layer and drops
 * the references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class SimpleMenu
{
	public GFXSprite layer;
	public GFXSprite selector;
	public List<DORLERIO_MenuOption> options = new List<DORLERIO_MenuOption>();
	public float selector_offset_x = 0;
	public float selector_offset_y = 0;
	public int current_option;
	/// <summary>
	/// Timer value of the last accepted move or select, compared with Main.menu_throttle.
	/// </summary>
	int last_move_time = 0;
	bool move_allowd = true;
	public bool ignore_esc_key = false;
	/// <summary>
	/// Callbacks keyed by KeyCode. addSpecialKey uses Dictionary.Add, so registering the same key
	/// twice throws.
	/// </summary>
	public Dictionary<KeyCode, DORLERIO_MenuOption.MenuTriggered> special_keys = new Dictionary<KeyCode, DORLERIO_MenuOption.MenuTriggered>();

	public SimpleMenu(GFXSprite _layer, GFXSprite _selector, EscapeFunction _escape_func, float _selector_offset_x = 0, float _selector_offset_y = 0)
	{
		layer = _layer;

		// selector
		AddSelector(_selector);

		escape_func = _escape_func;
		selector_offset_x = _selector_offset_x;
		selector_offset_y = _selector_offset_y;
	}
	public void AddSelector(GFXSprite _selector)
	{
		selector = _selector;
		if (selector != null)
		{
			selector.visible = false;
			// The selector goes in just above the "White Backings" child, or above "Boost Sprite
			// Holder" when that exists, since it is checked second and overrides. With neither
			// child present it goes at index 0.
			int sel_child_idx = 0;
			GFXObject white_backings_obj = layer.getChildByName("White Backings");
			if (white_backings_obj != null)
			{
				sel_child_idx = layer.getChildIndex(white_backings_obj) + 1;
			}
			GFXObject boost_sprite_holder_obj = layer.getChildByName("Boost Sprite Holder");
			if (boost_sprite_holder_obj != null)
			{
				sel_child_idx = layer.getChildIndex(boost_sprite_holder_obj) + 1;
			}
			layer.addChildAt(selector, sel_child_idx, true);
		}
	}
	public int numOptions()
	{
		return options.Count;
	}
	public void JiggleOptions()
	{
		foreach (DORLERIO_MenuOption option in options)
		{
			option.Jiggle();
		}
	}
	public DORLERIO_MenuOption addOption(string _text, float _x, float _y, DORLERIO_MenuOption.MenuTriggered _func, string _font, int _font_size, int _text_width, string _text_align = "center", uint _color_selected = 0xffffff, uint _color_unselected = 0x000000, GenericAnimationSprite _special_selector = null, bool _non_button = false, string _right_text = "")
	{
		DORLERIO_MenuOption _option = new DORLERIO_MenuOption(_text, _x, _y, _func, _font, _font_size, _text_width, _text_align);
		if (_non_button)
		{
			// Shrinks the size to 80% only for the text fields built below, because the option
			// object was already given the original size; e.g. 30 becomes 24.
			_font_size = (int)(_font_size * 0.8f);
		}
		options.Add(_option);
		GFXSprite _button = GFXSprite.GetGFXSprite("Option Button");

		GFXSprite _touch_button = GFXSprite.GetGFXSprite("Touch button");
		_touch_button.SetSprite(SpriteLoader.GetSprite("sc_touch_sprite"));

		_button.addChild(_touch_button, true);

		int font_size = _font_size + 7;
		// Two overlapping copies of the label in the selected and unselected colours, both stored
		// on the option.
		GFXTextField _text_selected = Funcs.createQuickText(_option.text as string, _option.x, 0, _option.text_width, font_size, _color_selected, _font_size, _font, _option.text_align);
		_text_selected.height = _text_selected.textHeight;
		_button.addChild(_text_selected, true);

		GFXTextField _text_unselected = Funcs.createQuickText(_option.text as string, _option.x, 0, _option.text_width, font_size, _color_unselected, _font_size, _font, _option.text_align);
		_text_unselected.height = _text_unselected.textHeight;
		_button.addChild(_text_unselected, true);

		layer.addChild(_button, true);

		if (_right_text != string.Empty)
		{
			GFXTextField _right_text_selected = Funcs.createQuickText(_right_text, _option.x, 0, _option.text_width, font_size, _color_selected, _font_size, _font, "right");
			_button.addChild(_right_text_selected, true);
			GFXTextField _right_text_unselected = Funcs.createQuickText(_right_text, _option.x, 0, _option.text_width, font_size, _color_unselected, _font_size, _font, "right");
			_button.addChild(_right_text_unselected, true);
			_option.right_textfield_selected = _right_text_selected as GFXTextField;
			_option.right_textfield_unselected = _right_text_unselected as GFXTextField;
		}

		// The touch area spans the text width in world units (pixels / 100), or a fixed 1 unit for
		// an empty label; e.g. text_width 300 gives width 3.
		if (_text != string.Empty)
		{
			_touch_button.width = _option.text_width / 100f;
		} else {
			_touch_button.width= 1;
		}
		_touch_button.height = 0.5f;

		// Moves right by the text's x plus half the area's width; with text x 0 and width 3 it
		// moves 1.5.
		_touch_button.x += _text_selected.x + _touch_button.width / 2;
		if (_text != string.Empty)
		{
			_touch_button.y = _text_selected.y - _touch_button.height / 2;
		} else {
			// An empty label gets a 1 by 1 area, and the height is set before y so that the
			// half-height offset uses it.
			_touch_button.height = 1;
			_touch_button.y = _text_selected.y - _touch_button.height / 2;
		}

		// Touch input reaches this option through SwipeController under the "switch_and_select"
		// action.
		SwipeController.RegisterButton(_touch_button.gameObject.GetComponent<SpriteRenderer>(), "switch_and_select", _option);

		_button.y = _option.y;
		_option.button = _button;
		_option.textfield_selected = _text_selected as GFXTextField;
		_option.textfield_unselected = _text_unselected as GFXTextField;
		_option.special_selector = _special_selector;

		// Non-button options get no click handler, so clicking them plays no sound and runs no
		// callback.
		if (!_non_button) {
			ClickEvent _click_event = delegate() {
				Sounds.play("Click");
				_option.func();
			};
			_button.addClickEvent(_click_event);
		}

		positionSelector();

		return _option;
	}
	public void positionSelector()
	{
		if (selector == null || selector.gameObject == null)
		{
			return;
		}
		if (options.Count <= 0)
		{
			return;
		}

		for (int i = 0; i < options.Count; i++)
		{
			if (options[i].special_selector != null)
			{
				options[i].special_selector.visible = false;
			}
		}

		// An option with its own special selector hides the shared selector; otherwise the shared
		// selector moves to the option's position plus the offsets.
		if (options[current_option].special_selector != null)
		{
			if (selector != null)
			{
				selector.visible = false;
			}
		}
		else if (selector != null && options[current_option] != null)
		{
			selector.x = options[current_option].x + selector_offset_x;
			selector.y = options[current_option].y + selector_offset_y;
		}


		// Puts every text field that is currently visible back to full opacity.
		for (int i = 0; i < options.Count; i++)
		{
			DORLERIO_MenuOption option = options[i];
			if (option.textfield_unselected.visible)
			{
				option.textfield_unselected.alpha = 1;
			}
			if (option.textfield_selected.visible)
			{
				option.textfield_selected.alpha = 1;
			}
		}
	}
	public bool canMove()
	{
		// A move is allowed only after more than menu_throttle timer units; with throttle 150 and
		// the last move at 1000, a call at 1150 is refused and one at 1151 is accepted.
		if (Funcs.getTimer() - last_move_time > Main.menu_throttle)
		{
			return true;
		}

		return false;
	}
	public void Moved()
	{
		last_move_time = Funcs.getTimer();
	}
	public void selectOption(int _num)
	{
		// Options without a callback can't be selected, so the call is ignored.
		if (options[_num].func == null)
		{
			return;
		}
		current_option = _num;
		positionSelector();
	}
	public void addSpecialKey(KeyCode _key, DORLERIO_MenuOption.MenuTriggered _func)
	{
		special_keys.Add(_key, _func);
	}
	public void destroy()
	{
		options = new List<DORLERIO_MenuOption>();
		layer.destroy();
		layer = null;
		selector = null;
		escape_func = null;
		special_keys = new Dictionary<KeyCode, DORLERIO_MenuOption.MenuTriggered>();
	}

	public void moveUp()
	{
		if (canMove())
		{
			Moved();
		}
		else
		{
			return;
		}
		current_option--;
		if (current_option < 0)
		{
			current_option = 0;
		}
		else
		{
			Sounds.play("Scroll");
		}
		positionSelector();
	}

	public void moveDown()
	{
		if (canMove())
		{
			Moved();
		}
		else
		{
			return;
		}
		// Stops at the last option and won't move onto an option with no callback. The throttle is
		// still used up, because Moved has already run.
		if (current_option + 1 >= options.Count || options[current_option + 1].func == null)
		{
			return;
		}
		current_option++;
		if (current_option >= options.Count)
		{
			current_option = options.Count - 1;
		}
		else
		{
			Sounds.play("Scroll");
		}
		positionSelector();
	}

	public void select()
	{
		if (canMove())
		{
			Moved();
		}
		else
		{
			return;
		}
		Sounds.play("Click");
		// With no options, select behaves like escape.
		if (options.Count <= 0)
		{
			close();
		}
		else
		{
			int _index = -1;
			// Selection follows the option flagged select_this, not current_option. If several are
			// flagged the last one wins; if none is flagged, only the click sound plays.
			for (int i = 0; i < options.Count; i++)
			{
				if (options[i].select_this)
				{
					_index = i;
				}
			}
			if (_index != -1 && options[_index].func != null)
			{
				current_option = _index;
				positionSelector();
				options[current_option].func();
			}
		}
	}

	public delegate void EscapeFunction();
	public EscapeFunction escape_func;

	public void close()
	{
		escape_func();
	}
	public void escapePressed()
	{
		// ignore_esc_key blocks only this path; select on an empty menu still closes.
		if (!ignore_esc_key)
		{
			close();
		}
	}

	public bool processSpecialKeys(Player _pushed_key)
	{
		return false;
	}
}
