/*
 * A rectangle of integer x, y, width and height, where -9999999 marks an unset value, readable and
 * writable by field name.
 */
using UnityEngine;

public class Coords 
{
	public int x = -9999999; 
	public int y = -9999999; 
	public int width = -9999999; 
	public int height = -9999999; 
	public int GetProperty (string name) {
		switch (name) {
			case "x": return this.x;
			case "y": return this.y;
			case "width": return this.width;
			case "height": return this.height;
			// Unknown names return the unset marker, and SetProperty ignores them.
			default: return -9999999;
		}
	}
	public void SetProperty (string name, int val) {
		switch (name) {
			case "x": 
				this.x = val;
				break;
			case "y": 
				this.y = val;
				break;
			case "width": 
				this.width = val;
				break;
			case "height": 
				this.height = val;
				break;
			default: break;
		}
	}
}
