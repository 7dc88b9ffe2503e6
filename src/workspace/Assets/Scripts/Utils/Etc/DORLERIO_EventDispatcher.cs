/*
 * Keeps a list of parameterless callbacks per event name and, on dispatch, calls every callback
 * registered under that name in the order they were added; a callback added twice runs twice.
 */
using System.Collections.Generic;

public class DORLERIO_EventDispatcher
{
	public delegate void Callback();
	private Dictionary<string, List<Callback>> listeners;

	public DORLERIO_EventDispatcher ()
	{
		listeners = new Dictionary<string, List<Callback>>();
	}
	
	public void addEventListener(string _evt, Callback _c)
	{
		if(!listeners.ContainsKey(_evt))
			listeners[_evt] = new List<Callback>();
		
		listeners[_evt].Add(_c);
	}
	
	public void removeEventListener(string _evt, Callback _c)
	{
		if(!listeners.ContainsKey(_evt)) return;
		listeners[_evt].Remove(_c);
	}
	
	public void dispatchEvent(string _evt)
	{
		if(listeners == null) return;
		if(!listeners.ContainsKey(_evt)) return;
		
		for(int i=0; i < listeners[_evt].Count; i++)
			listeners[_evt][i]();
	}
}
