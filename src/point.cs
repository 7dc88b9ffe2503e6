/*
 * A mutable pair of float coordinates; ToString prints, for example, "(x=1.5, y=2)".
 */
using UnityEngine;

public class Point
{
	public float x;
	public float y;

    public Point(float _x, float _y)
    {
    	x = _x;
    	y = _y;
    	
    	return;
    }

	public override string ToString()
	{
		return "(x=" + x + ", y=" + y + ")";
	}
}
