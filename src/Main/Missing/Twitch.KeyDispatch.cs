public partial class Twitch
{
	/// <summary>
	/// Key codes that dispatchKey turns into control events.
	/// </summary>
	private const uint KEYCODE_SPACE = 32;
	private const uint KEYCODE_LEFT = 37;
	private const uint KEYCODE_UP = 38;
	private const uint KEYCODE_RIGHT = 39;
	private const uint KEYCODE_DOWN = 40;

	/// <summary>
	/// Records every key as down or up in keysDownNow. Only a press of space or an arrow then fires
	/// the matching controls event. Releases and other codes fire nothing.
	/// </summary>
	private void dispatchKey(string _kind, uint _code)
	{
		// Any kind other than KEY_DOWN marks the key as up.
		keysDownNow[_code] = (_kind == KEY_DOWN);
		if (_kind != KEY_DOWN || controls == null)
		{
			return;
		}
		ControlDispatcher.EventDispatcher evt = null;
		switch (_code)
		{
			case KEYCODE_SPACE:
				evt = controls.spaceEvent;
				break;
			case KEYCODE_LEFT:
				evt = controls.leftEvent;
				break;
			case KEYCODE_UP:
				evt = controls.upEvent;
				break;
			case KEYCODE_RIGHT:
				evt = controls.rightEvent;
				break;
			case KEYCODE_DOWN:
				evt = controls.downEvent;
				break;
		}
		if (evt != null)
		{
			evt();
		}
	}
}
