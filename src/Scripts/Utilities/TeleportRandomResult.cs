/*
 * Plain holder for a room position, a cell position and a cell Point.
 */
using UnityEngine;

public class TeleportRandomResult
{
	public int room_x, room_y, cell_x, cell_y;
	public Point cell;
	public TeleportRandomResult()
	{
	}
}
