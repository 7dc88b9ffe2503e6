/*
 * Immutable value types for the UI: DialogOption is one selectable dialog entry with its callback,
 * colours, font and a close-before flag, and Chatter pairs a game object with a text and an X/Y
 * shift.
 */
using UnityEngine;

public struct DialogOption
{
	public readonly string  text;
	public readonly Game_UI.GameUICallback func;
	public readonly uint color_unselected;
	public readonly uint color_selected;
	public readonly string font;
	public readonly bool close_before;

	public DialogOption(string _text, Game_UI.GameUICallback _func = null, int _unselected = 0, int _selected = 0, string _font = "", bool _close_before = false)
	{
		text = _text;
		func = _func;
		color_unselected = (uint) _unselected;
		color_selected = (uint) _selected;
		font = _font;
		// Casting -1 to uint gives 0xFFFFFFFF, so these lines turn -1 back into 0; a colour of 0
		// and a colour of -1 end up the same.
		if(_unselected == -1) color_unselected = 0;
		if(_selected == -1) color_selected = 0;
		close_before = _close_before;
	}
}

public struct Chatter
{
	public readonly DORLERIO_GameObject gobject;
	public readonly string text;
	public readonly int shiftX;
	public readonly int shiftY;

	public Chatter(DORLERIO_GameObject _gobject, string _text, int _shiftX, int _shiftY)
	{
		gobject = _gobject;
		text = _text;
		shiftX = _shiftX;
		shiftY = _shiftY;
	}
}
