/// <summary>
/// Immutable pair of a game object and an integer distance.
/// </summary>
public struct DistanceObject
{
	public readonly DORLERIO_GameObject gobj;
	public readonly int dist;

	public DistanceObject(DORLERIO_GameObject _gobj, int _dist)
	{
		gobj = _gobj;
		dist = _dist;
	}
}
