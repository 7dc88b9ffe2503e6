/*
 * Places butterfly sprites on a board during peaceful weather and pushes them sideways with
 * decaying wind. initBoard always removes the previous creatures first, then spawns new ones only
 * when the ambient creature module is on and the weather is peaceful. wind sets a speed that each
 * update call applies to every creature and then shrinks by 10%.
 */
using System.Collections.Generic;

public class AmbientObjects
{
	private Game game;
	private Board board;
	private List<GenericAnimationSprite> objects = new List<GenericAnimationSprite>();
	private float wind_speed_x = 0f;

	public AmbientObjects(Game _game, Board _board)
	{
		game = _game;
		board = _board;
	}

	public void initBoard()
	{
		removeAllObjects();
		wind_speed_x = 0f;
		if (!ModulesConfig.getState(ModulesConfig.AMBIENT_CREATURES) || game.the_weather == null || game.the_weather.current_weather != "peaceful")
		{
			return;
		}
		int num = 3;
		if (Main.boosts != null)
		{
			// Boost percentages scale the base 3 with integer division, e.g. +50 more and 0 less
			// gives 3*150/100 = 4.
			num = num * (100 + Main.boosts.getBoostsProperties("more_butterflies_percentage") - Main.boosts.getBoostsProperties("less_butterflies_percentage")) / 100;
		}
		for (int i = 0; i < num; i++)
		{
			GenericAnimationSprite creature = Assets.getGenericGfx("butterfly");
			Tile tile = board.getTileAt(Funcs.randomNumber(3, board.board_width - 4), Funcs.randomNumber(3, board.board_height - 4));
			creature.x = tile.getPosX();
			creature.y = tile.getPosY();
			board.addChild(creature, true);
			objects.Add(creature);
		}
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
		// Snapping to zero ends the decay; a speed of 1 drops under 0.01 after 44 calls.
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
