/*
 * Holds an energy amount with an id and a type that are asserted non-empty; toString reads "id of
 * amount from type".
 */
using System;
public class EnergyEvent
{
	public float amount = default(float);
	public string id = default(string);
	public string type = default(string);
	public EnergyEvent (String _id, String _type)
	{
		Funcs.assert((_id != null) && _id != "");
		Funcs.assert((_type != null) && _type != "");
		this.id = _id;
		this.type = _type;
	}
	public String toString ()
	{
		return this.id + " of " + this.amount + " from " + this.type;
	}
}
