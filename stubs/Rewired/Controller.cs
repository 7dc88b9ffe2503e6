// Replacement for the Rewired input library: the keyboard controller and the element a mapped action is bound to.
namespace Rewired
{
	public enum ControllerType
	{
		Keyboard,
		Joystick
	}

	public class Controller
	{
		public ControllerType type = ControllerType.Keyboard;
	}

	public class ActionElementMap
	{
		public readonly string elementIdentifierName;

		internal ActionElementMap(string _name)
		{
			elementIdentifierName = _name;
		}
	}
}
