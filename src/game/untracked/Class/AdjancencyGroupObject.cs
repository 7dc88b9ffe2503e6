/*
 * Bundles one game object with its group of objects, an adjacency count and a flag for touching
 * nothing.
 */
using System.Collections.Generic;

public class AdjancencyGroupObject
{
	public int num_adjacencies;
	public List<DORLERIO_GameObject> group;
	public DORLERIO_GameObject gobject;
	public bool not_touching_anything;

	public AdjancencyGroupObject(int _num_adjacencies, List<DORLERIO_GameObject> _group, DORLERIO_GameObject _gobject, bool _not_touching_anything)
	{
		num_adjacencies = _num_adjacencies;
		group = _group;
		gobject = _gobject;
		not_touching_anything = _not_touching_anything;
	}
}
