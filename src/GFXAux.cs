/// <summary>
/// Plain data holder pairing a graphic's name and type with scaling settings and a first and last
/// frame number, all set once by the constructor.
/// </summary>
public class GFXAux
{
	public string name;
	public string type;
	public bool auto_scale;
	public float extra_scale;
	public int first_frame;
	public int last_frame;

	public GFXAux(string _name, string _type, bool _auto_scale, float _extra_scale, int _first_frame, int _last_frame)
	{
		name = _name;
		type = _type;
		auto_scale = _auto_scale;
		extra_scale = _extra_scale;
		first_frame = _first_frame;
		last_frame = _last_frame;
	}
}
