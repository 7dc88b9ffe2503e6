/*
 * Holds click callbacks for one GameObject and runs them in the order added when Unity reports a
 * mouse press on it.
 */
using UnityEngine;
using System.Collections.Generic;

public class GFXMouseHandler : MonoBehaviour
{
	List<ClickEvent> events = new List<ClickEvent> ();
	void OnMouseDown ()
	{
		if ( events.Count == 0 )
		return;
		foreach ( ClickEvent ce in events )
		{
			if ( ce != null )
			{
				ce ();
			}
			else
			{
				Debug.Log ( "Tried to call a click event function that was null" );
			}
		}
	}

	public void AddClickEvent ( ClickEvent ce )
	{
		events.Add ( ce );
	}
}
