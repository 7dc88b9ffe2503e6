/// <summary>
/// Lists the five control actions: four directions and interact.
/// </summary>
public enum ControlAction
{
	up,
	down,
	left,
	right,
	interact
}
