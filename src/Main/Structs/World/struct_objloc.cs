/// <summary>
/// Read-only record of an object type, its count, its room coordinates, a distance array with a
/// current distance, and a flag for counting move distance from the start; dist keeps the caller's
/// array reference.
/// </summary>
struct ObjectLocation {
	public readonly string type;
	public readonly int num_objects;
	public readonly int room_x;
	public readonly int room_y;

	public readonly int[] dist;
	public readonly int current_dist;
	public readonly bool count_move_dist_from_start;

	public ObjectLocation(string _type, int _num_objects, int _room_x, int _room_y, int[] _dist, int _current_dist, bool _count_from_start) {
		type = _type;
		num_objects = _num_objects;
		room_x = _room_x;
		room_y = _room_y;
		dist = _dist;
		current_dist = _current_dist;
		count_move_dist_from_start = _count_from_start;
	}
}
