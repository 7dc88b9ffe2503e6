/// <summary>
/// Holds a room's grid position with a count, such as a distance or a free-cell total.
/// </summary>
public class RoomCount
{
	public int room_x;
	public int room_y;
	public int count;

	public RoomCount(int _room_x, int _room_y, int _count)
	{
		room_x = _room_x;
		room_y = _room_y;
		count = _count;
	}
}
