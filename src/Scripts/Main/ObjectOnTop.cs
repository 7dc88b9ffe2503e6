/// <summary>
/// Records an object's type and integer cell position with a reference to its game object.
/// </summary>
public class ObjectOnTop
{
	public string type;
	public int x;
	public int y;
	public DORLERIO_GameObject game_object;

	public ObjectOnTop(string _type, int _x, int _y, DORLERIO_GameObject _gobj)
	{
		type = _type;
		x = _x;
		y = _y;
		game_object = _gobj;
	}
}
