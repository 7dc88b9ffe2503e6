/*
 * Tracks the game objects sitting on one board cell and keeps each object's tile back-reference in
 * step with the list. It also turns cell indices into positions using the board's cell size and
 * offset. Objects enter through addObject or moveObject and leave through removeObject, which
 * clears the back-reference. Lookups scan the list in insertion order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Tile
{
	public int cell_x, cell_y;
	private Board board;
	private List<DORLERIO_GameObject> objects = new List<DORLERIO_GameObject>();
	public Tile(Board _board, int _cell_x, int _cell_y)
	{
		board = _board;
		cell_x = _cell_x;
		cell_y = _cell_y;
	}
	/// <summary>
	/// Each object's tile is cleared before its destroy call. removeAllObjects then drops whatever
	/// is still listed, and a fresh list replaces the old one.
	/// </summary>
	public void destroy()
	{
		for (int i = 0; i < objects.Count; i++)
		{
			objects[i].tile = null;
			objects[i].destroy();
		}
		removeAllObjects();
		objects = new List<DORLERIO_GameObject>();
	}
	/// <summary>
	/// There is no duplicate check here and no removal from a previous tile; moveObject handles the
	/// removal.
	/// </summary>
	public void addObject(DORLERIO_GameObject _gobject)
	{
		objects.Add(_gobject);
		_gobject.tile = this;
	}
	public void removeObject(DORLERIO_GameObject _gobject)
	{
		// Objects not on this tile are ignored, so another tile's back-reference is left
		// untouched.
		if (objects.IndexOf(_gobject) != -1) {
			objects.RemoveAt(objects.IndexOf(_gobject));
			_gobject.tile = null;
		}
	}
	public void removeAllObjects()
	{
		while (objects.Count > 0) { 
			removeObject(objects[0]);
		}
	}
	/// <summary>
	/// Returns the live list, so edits made through it skip the back-reference updates.
	/// </summary>
	public List<DORLERIO_GameObject> getObjects()
	{
		return objects;
	}
	public DORLERIO_GameObject getFirstObject()
	{
		if (objects.Count > 0) {
			return objects[0];
		}
		return null;
	}
	public DORLERIO_GameObject getObjectAtPos(int _pos)
	{
		// Only the upper bound is checked; a negative _pos throws.
		if (_pos >= objects.Count) { return null; }
		return objects[_pos];
	}
	/// <summary>
	/// The lowest priority value wins. On ties the earliest-added object is kept, because the
	/// comparison is strict.
	/// </summary>
	public DORLERIO_GameObject getBestPriorityObject()
	{
		if (objects.Count == 0) { return null; }
		DORLERIO_GameObject _return_object = objects[0];
		int _return_priority = _return_object.priority;
		foreach (DORLERIO_GameObject _iter_gobject in objects) {
			if (_iter_gobject.priority < _return_priority) {
				_return_priority = _iter_gobject.priority;
				_return_object = _iter_gobject;
			}
		}
		return _return_object;
	}
	public DORLERIO_GameObject getFirstObjectOfType(string _type)
	{
		foreach (DORLERIO_GameObject _iter_gobject in objects) {
			if (_iter_gobject.type == _type) {
				return _iter_gobject;
			}
		}
		return null;
	}
	public DORLERIO_GameObject getFirstObjectNotOfType(string _type)
	{
		foreach (DORLERIO_GameObject _iter_gobject in objects) {
			if (_iter_gobject.type != _type) {
				return _iter_gobject;
			}
		}
		return null;
	}
	public DORLERIO_GameObject getFirstObjectOfTheseTypes(List<string> _types)
	{
		foreach (DORLERIO_GameObject _iter_gobject in objects) {
			if (_types.IndexOf(_iter_gobject.type) != -1) {
				return _iter_gobject;
			}
		}
		return null;
	}
	public void moveObject(DORLERIO_GameObject _gobject, Tile _new_tile)
	{
		// Removes the object from whichever tile it is on, which need not be this one.
		if (_gobject.tile != null) {
			_gobject.tile.removeObject(_gobject);
		}
		_new_tile.addObject(_gobject);
	}
	public float getPosX()
	{
		return getPosXCell(cell_x);
	}
	public float getPosY()
	{
		return getPosYCell(cell_y);
	}
	public float getScreenPosX()
	{
		return board.x + getPosX();
	}
	public float getScreenPosY()
	{
		return board.y + getPosY();
	}
	public float getPosXCell(int _cell_x)
	{
		// Gives the cell centre. For example, with cell_width 64, cell 3 yields 1.92 + 0.32 =
		// 2.24.
		return ((_cell_x / 100f) * board.cell_width) + ((board.cell_width / 100f) / 2);
	}
	public float getPosYCell(int _cell_y)
	{
		// Negated so higher rows go downward. With cell_height 100 and board.y 0, row 1 gives 0
		// and row 2 gives -1.
		return -((_cell_y ) * (board.cell_height / 100f) - (board.cell_height / 100f) + board.y);
	}
	public void setObjectPos(DORLERIO_GameObject _gobject)
	{
		_gobject.x = getPosX();
		_gobject.y = getPosY();
	}
	public int numObjectsOfType(string _type)
	{
		int _ret = 0;
		foreach (DORLERIO_GameObject _iter_gobject in objects) {
			// Objects with a parent are not counted.
			if (_iter_gobject.type == _type && _iter_gobject.the_parent == null) {
				_ret++;
			}
		}
		return _ret;
	}
	public override string ToString()
	{
		return "Tile(" + cell_x + ", " + cell_y + ", " + board + " " +objects.Count + ")";
	}
}
