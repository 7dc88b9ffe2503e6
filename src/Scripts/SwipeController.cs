/*
 * RegisterButton has an empty body, so calling it has no effect.
 */
using UnityEngine;

public static class SwipeController
{
	public static void RegisterButton(SpriteRenderer _renderer, string _action, DORLERIO_MenuOption _option)
	{
	}
}
