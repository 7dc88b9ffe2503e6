/*
 * Holds callbacks paired with sprites and runs them all on request. add ignores null callbacks and
 * any sprite-and-callback pair already listed, so remove only has to drop the first match.
 * processAll walks a snapshot and checks membership before each call, so a callback may add or
 * remove entries: removed ones are skipped on this pass, and added ones first run on the next
 * call.
 */
using System.Collections.Generic;

public class CallbacksList
{
	public delegate void CallbackDelegate();

	private class Entry
	{
		public GFXSprite sprite;
		public CallbackDelegate callback;

		public Entry(GFXSprite _spr, CallbackDelegate _callback)
		{
			sprite = _spr;
			callback = _callback;
		}
	}

	private List<Entry> entries = new List<Entry>();

	public CallbacksList()
	{
	}

	public void add(GFXSprite _spr, CallbackDelegate _callback)
	{
		if (_callback == null || entries.Exists(_e => _e.sprite == _spr && _e.callback == _callback))
		{
			return;
		}
		entries.Add(new Entry(_spr, _callback));
	}

	public void remove(GFXSprite _spr, CallbackDelegate _callback)
	{
		for (int i = 0; i < entries.Count; i++)
		{
			if (entries[i].sprite == _spr && entries[i].callback == _callback)
			{
				entries.RemoveAt(i);
				return;
			}
		}
	}

	public void processAll()
	{
		List<Entry> current = new List<Entry>(entries);
		foreach (Entry entry in current)
		{
			if (entries.Contains(entry))
			{
				entry.callback();
			}
		}
	}
}
