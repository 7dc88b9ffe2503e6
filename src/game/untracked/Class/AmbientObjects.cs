using System.Collections.Generic;

public class AmbientObjects
{
	private Board board;
	private List<GenericAnimationSprite> objects = new List<GenericAnimationSprite>();
	private float wind_speed_x = 0f;

	public AmbientObjects(Game _game, Board _board)
	{
		board = _board;
	}

	public void initBoard()
	{
		removeAllObjects();
		wind_speed_x = 0f;
	}

	public void wind(float _speed_x)
	{
		wind_speed_x = _speed_x;
	}

	public void update()
	{
		if (wind_speed_x == 0f)
		{
			return;
		}
		foreach (GenericAnimationSprite creature in objects)
		{
			creature.x += wind_speed_x / 100.0f;
		}
		wind_speed_x *= 0.9f;
		if (wind_speed_x > -0.01f && wind_speed_x < 0.01f)
		{
			wind_speed_x = 0f;
		}
	}

	public void removeAllObjects()
	{
		foreach (GenericAnimationSprite creature in objects)
		{
			board.removeChild(creature);
		}
		objects = new List<GenericAnimationSprite>();
	}
}
