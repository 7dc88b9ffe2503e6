/*
 * Bundles a game object with integer x and y, its JSON data and a type string.
 */
using UnityEngine;

public class NeedyKidsObject
{
	public DORLERIO_GameObject obj;
	public int x;
	public int y;
	public JSONObject data;
	public string type;
	
	public NeedyKidsObject(DORLERIO_GameObject _obj, int _x, int _y, JSONObject _data, string _type)
	{
		obj = _obj;
		x = _x;
		y = _y;
		data = _data;
		type = _type;
	}
}
