/// <summary>
/// Plain record of one object event: its name, mode, game id, call stack text, year and career
/// numbers, cell position and a time value.
/// </summary>
public class ObjectTrace
{
	public string name;
	public string mode;
	public int game_id;
	public string call_stack;
	public int year;
	public int career;
	public int x;
	public int y;
	public int time;

	public ObjectTrace(string _name, string _mode, int _game_id, string _call_stack, int _year, int _career, int _x, int _y, int _time)
	{
		name = _name;
		mode = _mode;
		game_id = _game_id;
		call_stack = _call_stack;
		year = _year;
		career = _career;
		x = _x;
		y = _y;
		time = _time;
	}
}
