/*
 * Builds a board's floor layer as a sprite holding one tile sprite per cell, covering the board
 * plus extra columns on each side when widescreen is on. The constructor walks every column and
 * row and looks up the board object at each cell. It then picks a tile name from JSON config: a
 * center tile for open cells, an edge or corner tile from a 20-entry table chosen by which
 * neighbours are playable, or, in boost rooms, a border tile chosen by column distance. isPlayable
 * and isWall decide which cells count as open, and destroy strips all children.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Floor : GFXSprite
{	
	public Floor(int _board_width, int _board_height, int _cell_width, int _cell_height, Board _board, string _game_mode, Game _game) : base("Floor")
	{
		// In widescreen the grid reaches the same number of extra columns past each side; rows are
		// never extended, so both row margins stay 0.
		int extra_columns_right = Main.useWideScreen() ? Main.wideScreenExtraColumns() : 0;
		int extra_columns_left = Main.useWideScreen() ? Main.wideScreenExtraColumns() : 0;
		int extra_rows_top = 0;
		int extra_rows_bottom = 0;

		for (int xx = -extra_columns_left; xx < _board_width + extra_columns_right; xx++)
		{
			for (int yy = -extra_rows_top; yy < _board_height + extra_rows_bottom; yy++)
			{
				DORLERIO_GameObject tmp_tile = null;

				int _x = xx;
				bool virtual_tile = false;

				// Board queries add 2 to both coordinates, so grid cell (0,0) is board cell (2,2);
				// cells outside normal limits fall through to the clamping below.
				if (!_board.outOfNormalLimits (xx + 2, yy + 2)) {
					tmp_tile = _board.getObjectAt (xx + 2, yy + 2);
				} else {
					// A column left or right of the board is marked virtual and reads the object
					// of the nearest edge column in the same row, e.g. xx = -2 on a width-10 board
					// reads column 0.
					if (_x < 0 || _x > _board_width - 1) {
						virtual_tile = true;

						if (_x < 0) {
							_x = 0;
						}
						if (_x > _board_width - 1) {
							_x = _board_width - 1;
						}
					}
					if (!_board.outOfNormalLimits(_x + 2, yy + 2)) {
						tmp_tile = _board.getObjectAt (_x + 2, yy + 2);
					} else {
						// If even the clamped cell is outside the limits, _x goes back to the real
						// column, so the range test below sends the cell to the edge branch.
						_x = xx;
					}	
				}
					
				// The override is written into _game_mode itself, so once it applies it holds for
				// every remaining cell.
				if((_game_mode == "tutorial" && _game.isStartRoom()) || _game.isHouseExterior()) {
					_game_mode = "house_exterior";
				}

				string floor_tiles_array = String.Empty;
				switch (_game_mode)
				{
				case "tutorial":
				case "normal":
				case "house_exterior":
				case "menu":
					if(_game_mode != "menu") {
						JSONObject terrain = _game.board.getTerrainObject();
						floor_tiles_array = terrain["floor_type"].str;
					} else {
						floor_tiles_array = "town";
					}
					
					JSONObject graphics = Assets.getConfig("floor_tile_graphics")[floor_tiles_array];

					// House exteriors fill every cell with center tiles; elsewhere only on-board
					// cells whose object is not a wall get them.
					if(_game_mode == "house_exterior" || (_x >= 0 && _x < _board_width && yy >= 0 && yy < _board_height && !isWall(tmp_tile))) {
						if(!graphics.HasField("center")) {
							Main.error("floor tiles array '" + floor_tiles_array + "' is missing the 'center' property");
						}

						IList<JSONObject> list = graphics["center"].list;
						// Center entries are picked by (|xx| + |yy|) mod their count, then a
						// random variant inside that entry; with two entries the cells alternate
						// like a checkerboard.
						string tile_name = Funcs.randomArrayElement(list[(Mathf.Abs(xx) + Mathf.Abs(yy)) % list.Count]).str;

						GenericAnimationSprite tileSprite = Assets.getGenericSprite(tile_name);
						// Positions are cell sizes divided by 100, and y is negated so each
						// further row sits lower.
						tileSprite.x = xx * _cell_width / 100f;
						tileSprite.y = -yy * _cell_height / 100f;
						this.addChild(tileSprite);
					} else {

						//Take edge/corner neighbors
						int cornerTile = 0;
						if(isPlayable(_x, yy - 1, _board	)) cornerTile++;
						if(isPlayable(_x + 1, yy, _board	) && !virtual_tile) cornerTile += 2;
						if(isPlayable(_x, yy + 1, _board	)) cornerTile += 4;
						if(isPlayable(_x - 1, yy, _board	) && !virtual_tile) cornerTile += 8;

						// With no playable side, diagonals give 16 top-left, 17 top-right, 18
						// bottom-right or 19 bottom-left; when several match, the later test wins.
						if(cornerTile == 0 && !virtual_tile)
						{
							if(isPlayable(_x - 1, yy - 1, _board)) cornerTile = 16;
							if(isPlayable(_x + 1, yy - 1, _board)) cornerTile = 17;
							if(isPlayable(_x + 1, yy + 1, _board)) cornerTile = 18;
							if(isPlayable(_x - 1, yy + 1, _board)) cornerTile = 19;
						}
						if(!graphics.HasField("corners")) {
							Main.error("floor tiles array '" + floor_tiles_array + "' is missing the 'corners' property");
						}
						List<JSONObject> list = graphics["corners"].list;
						// The table must cover indices 0 to 19 from the two schemes above.
						if(list.Count != 20) {
							Main.error("floor tiles array '" + floor_tiles_array + "' corners array has the wrong size (has to be 20 elements)");
						}
						string tile_name = Funcs.randomArrayElement(list[cornerTile]).str;
						// An empty or "null" name only logs a warning; the sprite is still
						// requested with that name.
						if (tile_name == null || tile_name.Length == 0 || tile_name == "null")
						{
							Main.warn("Chose null element for floor tile " + tile_name + " " + cornerTile);
						}
						GenericAnimationSprite tileSprite = Assets.getGenericSprite(tile_name);
						tileSprite.x = xx * _cell_width / 100f;
						tileSprite.y = -yy * _cell_height / 100f;
						this.addChild(tileSprite);
					}
					break;
				case "boost_room":
					// Tiles are drawn only strictly between the borders. Example, width 10 with 2
					// extra columns: borders -3 and 12 give columns -2 to 11, where -2 and 11 use
					// distance_3, -1 and 10 use distance_2, and 0 to 9 use center. room_x 0 moves
					// the left border to 0, and room_x 3 or more moves the right one to width - 1.
					int left_border = -1 - extra_columns_left;
					int right_border = _board_width + extra_columns_right;
					if(_game.room_x == 0) {
						left_border = 0;
					}
					if(_game.room_x >= 3) {
						right_border = _board_width-1;
					}
					if(xx > left_border && xx < right_border) {
						string floor_ref = string.Empty;
						if(xx <= -2 || xx >= _board_width + 1) {
							if(xx <= -2) {
								floor_ref = "left_border_distance_3";
							} else {
								floor_ref = "right_border_distance_3";
							}
						} else if(xx == -1 || xx == _board_width) {
							if(xx == -1) {
								floor_ref = "left_border_distance_2";
							} else {
								floor_ref = "right_border_distance_2";
							}
						} else {
							floor_ref = "center";
						}
						JSONObject config = Assets.getConfig("boost_room_floor");
						if(!config.HasField(floor_ref)) {
							Main.error("missing '" + floor_ref + "' at boost_room_floor");
						}
						GenericAnimationSprite tileSprite = Assets.getGenericSprite(Funcs.randomArrayElement(config[floor_ref]).str);
						tileSprite.x = xx * _cell_width / 100f;
						tileSprite.y = -yy * _cell_height / 100f;
						this.addChild(tileSprite);
					}
					break;
				default:
					Main.error ("Floor: unknown game mode: " + _game_mode);
					break;
				}

			}
		}
	}

	/// <summary>
	/// A cell is playable when it lies inside normal board limits and none of its objects counts as
	/// a wall.
	/// </summary>
	private bool isPlayable(int _cx, int _cy, Board _board)
	{
		if (_board.outOfNormalLimits (_cx + 2, _cy + 2)) {
			return false;
		}
		List<DORLERIO_GameObject> objects = _board.getTileAt (_cx + 2, _cy + 2).getObjects ();
		foreach (DORLERIO_GameObject obj in objects) {
			if (isWall(obj))
				return false;
		}

		return true;
	}

	/// <summary>
	/// Walls and doors with force_close set block; a null object, any other type, or a door without
	/// force_close does not.
	/// </summary>
	private bool isWall(DORLERIO_GameObject _gobject) {
		if(_gobject == null) {
			return false;
		}

		if(_gobject.type == "wall") {
			return true;
		} else if(_gobject.type == "door") {
			Door door = _gobject as Door;
			if(door.force_close) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Removes children one at a time from the front until none are left.
	/// </summary>
	public override void destroy()
	{
		while (numChildren > 0)
			removeChildAt (0);
	}
}
