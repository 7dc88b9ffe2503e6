/*
 * Pairs a GFXObject child with an index, both fixed at construction.
 */
using UnityEngine;

public class StableSortChild
{
	public readonly int original_idx;
	public readonly GFXObject child;

	public StableSortChild(int _original_idx, GFXObject _child)
	{
		this.original_idx = _original_idx;
		this.child = _child;
	}
}
