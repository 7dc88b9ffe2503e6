using System.Collections.Generic;
using UnityEngine;

public static class SwipeController
{
	private class TouchButton
	{
		public SpriteRenderer renderer;
		public string action;
		public DORLERIO_MenuOption option;

		public TouchButton(SpriteRenderer _renderer, string _action, DORLERIO_MenuOption _option)
		{
			renderer = _renderer;
			action = _action;
			option = _option;
		}
	}

	private static List<TouchButton> buttons = new List<TouchButton>();

	public static void RegisterButton(SpriteRenderer _renderer, string _action, DORLERIO_MenuOption _option)
	{
		buttons.RemoveAll(delegate(TouchButton _b) { return !_b.renderer || _b.renderer == _renderer; });
		buttons.Add(new TouchButton(_renderer, _action, _option));
	}
}
