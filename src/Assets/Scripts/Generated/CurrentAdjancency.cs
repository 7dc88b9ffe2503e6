/*
 * Pairs a type name with a count and a position. The two constructors accept either int or float
 * positions, storing both as floats.
 */
using UnityEngine;

public class CurrentAdjancency 
{  
	public string type = default(string);	
	public int num = 0;	
	public float pos_x = 0f;	
	public float pos_y = 0f;	  
    
    public CurrentAdjancency (string _type, int _num, int _pos_x, int _pos_y) {
        this.type = _type;
        this.num = _num;
        this.pos_x = _pos_x;
        this.pos_y = _pos_y; 
    } 
    public CurrentAdjancency (string _type, int _num, float _pos_x, float _pos_y) {
        this.type = _type;
        this.num = _num;
        this.pos_x = _pos_x;
        this.pos_y = _pos_y; 
    }
}
