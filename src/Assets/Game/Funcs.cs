/*
 * Collects static helpers used across the game: random choice (weighted, inclusive ranges, array
 * picks and non-repeating picks), conversions between JSONObject values and lists, points or
 * colors, merging of JSON objects, and display helpers that build text fields and nine-grid panels
 * or keep a container's children ordered by y. Most methods work only on their arguments and
 * Unity's global Random. The shared state is a lazily created singleton component and the
 * counted_calls table that countCalls fills. The array pickers rely on the int randomNumber
 * overload, whose upper bound is inclusive.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

public class Funcs : MonoBehaviour
{
	/// <summary>
	/// Backing field for Instance; it stays null until the first Instance access.
	/// </summary>
	private static Funcs mInstance;
	/// <summary>
	/// Maps each key passed to countCalls to the number of times it was seen.
	/// </summary>
	public static Dictionary<string, int> counted_calls = new Dictionary<string, int>();
	public static int trace_counted_calls = 0;

	/// <summary>
	/// The first access creates a GameObject named FuncsContainer with a new Funcs component; later
	/// accesses return that same component while it exists.
	/// </summary>
	public static Funcs Instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new GameObject("FuncsContainer").AddComponent<Funcs>();
			}
			return mInstance;
		}
	}

	public static void removeAllChildren(GFXObject parent)
	{
		parent.RemoveAllChildren ();
	}

	/// <summary>
	/// Picks a key with probability proportional to its weight: the weights are summed,
	/// Random.value scales the sum, and keys are walked with a running total until the roll is
	/// below it. Example: A weighs 1 and B 3, so the sum is 4; a roll of 2.5 is not below 1 but is
	/// below 4, so B is returned, and B wins three times in four.
	/// </summary>
	public static JSONObject weightedRandomJSON(Dictionary<JSONObject, float> _choices)
	{
		float sum = 0;
		foreach (JSONObject v in _choices.Keys) {
			sum += _choices[v];
		}
		float rand = sum * UnityEngine.Random.value;

		float tempSum = 0;
		foreach (JSONObject v in _choices.Keys) {
			tempSum += _choices[v];
			if (rand < tempSum)
				return v;
		}

		// Reached when no running total exceeds the roll, e.g. when all weights are 0 or
		// Random.value returns exactly 1; the error is reported and null returned.
		Main.error ("Weighted Random JSON failed", true);
		return null;
	}

	/// <summary>
	/// Same weighted pick as weightedRandomJSON, over string keys, with the same null result when
	/// nothing exceeds the roll.
	/// </summary>
	public static string weightedRandomString(Dictionary<string, float> _choices)
	{
		float sum = 0f;
		foreach (string v in _choices.Keys) {
			sum += _choices[v];
		}
		float rand = sum * UnityEngine.Random.value;

		float tempSum = 0;
		foreach (string v in _choices.Keys) {
			tempSum += _choices[v];
			if (rand < tempSum)
				return v;
		}

		Main.error ("Weighted Random string failed", true);
		return null;
	}

	public static string getCallStack (int _depth = 1, string _separator = "\n")
	{
		return string.Empty;
	}

	public static void safeRemoveChild(GFXObject _parent, GFXObject _child)
	{
		// Does nothing unless all three exist and the child's parent is the given parent's
		// gameObject; a match is removed and then disposed.
		if (_child == null || _child.parent == null || _parent == null || _child.parent != _parent.gameObject) {
			return;
		}
		_parent.removeChild (_child);
		_child.dispose ();
	}

	public static GFXTextField createQuickText(string _str, float _x, float _y, float _width, float _height, uint _text_color, float _font_size, string _font, string _align)
	{
		// Truncates the font size, so 12.7 becomes 12, before using the int overload.
		return createQuickText(_str, _x, _y, _width, _height, _text_color, (int)_font_size, _font, _align);
	}

	public static GFXTextField createQuickText(string _str, float _x, float _y, float _width, float _height, uint _text_color, int _font_size, string _font, string _align)
	{
		// The scaled size is truncated: 20 becomes 18 and 15 becomes 13.
		if (Assets.getCurrentLanguageName () == "ja") {
			// Japanese needs lower font size
			_font_size = (int)((float)(_font_size) * 0.9f);
		}

		GFXTextField _tf = new GFXTextField((int)_width, (int)_height, _str, _font, _font_size, _text_color, false, _align);
		_tf.x = _x;
		_tf.y = _y;

		return _tf;
	}

	/// <summary>
	/// Gives x = orthographicSize * aspect / 4 and y = -orthographicSize / 2 from the main camera;
	/// e.g. size 5 and aspect 2 give (2.5, -2.5).
	/// </summary>
	public static Point centerScreenPos()
	{
		Point aux = new Point(0f, 0f);
		aux.y = -(Camera.main.orthographicSize) / 2f;
		aux.x = -(aux.y * Camera.main.aspect) / 2f;

		return aux;
	}

	public static float randomNumber(float _low = 0, float _high = 1)
	{
		return UnityEngine.Random.Range(_low, _high);
	}
	
	public static int randomNumber(int _low = 0, int _high = 1)
	{
		// Unity's int Random.Range excludes its upper bound, so adding 1 makes both bounds
		// inclusive: randomNumber(0, 3) returns 0, 1, 2 or 3.
		return UnityEngine.Random.Range(_low, _high + 1);
	}

	public static void assert(bool truth, string _message = "")
	{
	}

	/// <summary>
	/// Joins names from the object up through the_parent to the root with " - ", e.g. "icon - panel
	/// - root"; null gives "null".
	/// </summary>
	public static string getSpriteHierarcy(DORLERIO_GameObject _spr)
	{
		if (_spr == null) {
			return "null";
		}
		string aux = _spr.name;
		while (_spr.the_parent != null) {
			_spr = _spr.the_parent;
			aux += " - " + _spr.name;
		}
		return aux;
	}

	/// <summary>
	/// Every index from 0 to Count - 1 is equally likely through the inclusive int randomNumber;
	/// with an empty list the range collapses to 0, and indexing then throws.
	/// </summary>
	public static string randomArrayElement(List<string> _array)
	{
		return _array[randomNumber(0, _array.Count - 1)];
	}

	public static int randomArrayElement(int[] _array)
	{
		return _array[randomNumber(0, _array.Length - 1)];
	}

	public static RoomCount randomArrayElement(List<RoomCount> _array)
	{
		return _array[randomNumber(0, _array.Count - 1)];
	}

	public static JSONObject randomArrayElement(List<JSONObject> _array)
	{
		return _array[randomNumber(0, _array.Count - 1)];
	}

	/// <summary>
	/// Accepts only a JSON array and throws ArgumentException otherwise, then picks uniformly from
	/// its list.
	/// </summary>
	public static JSONObject randomArrayElement(JSONObject _array)
	{
		if(!_array.IsArray) {
			throw new System.ArgumentException();
		}
		return _array.list[randomNumber(0, _array.list.Count - 1)];
	}

	public string numberFormat (int number, int maxDecimals = 2, bool forceDecimals = false, bool siStyle = false)
	{
		return number.ToString ();
	}
	public string numberFormat (float number, int maxDecimals = 2, bool forceDecimals = false, bool siStyle = false)
	{
		return number.ToString ();
	}
	
	/// <summary>
	/// Builds a nine-slice panel from sprites named _name plus _tl, _t, _tr, _l, _r, _bl, _b and
	/// _br, with _name alone as the center; corners keep their natural size while edges and center
	/// stretch to fill the rest.
	/// </summary>
	public static GFXSprite nineGridSprite(float _width, float _height, string _name)
	{
		float overlap_hor = 0;
		float overlap_ver = 0;

		// Sizes arrive in pixels and are converted to units at 100 per unit, matching the sprites'
		// sizes and positions.
		_width   /= 100f;
		_height  /= 100f;
		GFXSprite _container = GFXSprite.GetGFXSprite("Nine Grid");

		GenericAnimationSprite _sprTL = Assets.getGenericSprite(_name + "_tl");
		_sprTL.x = 0;
		_sprTL.y = 0;
		_container.addChild(_sprTL);

		GenericAnimationSprite _sprTR = Assets.getGenericSprite(_name + "_tr");
		// Middle width is what the two top corners leave, floored at 0; e.g. a 300-pixel panel is
		// 3 units, and 0.5-unit corners leave 2 for the top edge and center.
		float _middle_width = _width - _sprTL.width - _sprTR.width;
		if(_middle_width < 0) {
			_middle_width = 0;
		}
		GenericAnimationSprite _sprT = Assets.getGenericSprite(_name + "_t");
		_sprT.x = _sprTL.x + _sprTL.width - overlap_hor;
		_sprT.y = _sprTL.y;
		_sprT.width = _middle_width + overlap_ver;
		_sprT.height = _sprTL.height;
		_container.addChild(_sprT);

		_sprTR.x = _sprTL.x + _sprTL.width + _middle_width;
		_sprTR.y = _sprTL.y;
		_container.addChild(_sprTR);

		GenericAnimationSprite _sprBL = Assets.getGenericSprite(_name + "_bl");
		float _middle_height = _height - _sprTL.height - _sprBL.height;
		if(_middle_height < 0) {
			_middle_height = 0;
		}
		GenericAnimationSprite _sprL = Assets.getGenericSprite(_name + "_l");
		_sprL.x = _sprTL.x;
		// Rows go downward by subtracting heights, so the left edge starts just below the top-left
		// corner.
		_sprL.y = _sprTL.y - _sprTL.height - overlap_hor;
		_sprL.width = _sprTL.width;
		_sprL.height = _middle_height + overlap_ver;
		_container.addChild(_sprL);

		GenericAnimationSprite _sprC = Assets.getGenericSprite(_name);
		_sprC.width = _sprT.width;
		_sprC.height = _middle_height + overlap_ver;
		_sprC.x = _sprT.x;
		_sprC.y = _sprL.y;
		_container.addChild(_sprC);

		_sprBL.x = _sprTL.x;
		// When the panel is shorter than both corners together, the middle height is 0 and the
		// bottom corners sit directly under the top ones.
		_sprBL.y = _sprTL.y - _sprTL.height - _middle_height;
		_container.addChild(_sprBL);

		GenericAnimationSprite _sprR = Assets.getGenericSprite(_name + "_r");
		_sprR.x = _sprTR.x;
		_sprR.y = _sprL.y;
		_sprR.width = _sprTR.width;
		_sprR.height = _middle_height + overlap_ver;
		_container.addChild(_sprR);

		GenericAnimationSprite _sprB = Assets.getGenericSprite(_name + "_b");
		_sprB.x = _sprT.x;
		_sprB.y = _sprBL.y;
		_sprB.width = _sprT.width;
		_sprB.height = _sprBL.height;
		_container.addChild(_sprB);

		GenericAnimationSprite _sprBR = Assets.getGenericSprite(_name + "_br");
		_sprBR.x = _sprTR.x;
		_sprBR.y = _sprBL.y;
		_container.addChild(_sprBR);

		_sprL.setSmoothing("NONE");
		_sprR.setSmoothing("NONE");
		_sprT.setSmoothing("NONE");
		_sprB.setSmoothing("NONE");
		_sprTL.setSmoothing("NONE");
		_sprBL.setSmoothing("NONE");
		_sprTR.setSmoothing("NONE");
		_sprBR.setSmoothing("NONE");
		_sprC.setSmoothing("NONE");

		return _container;
	}
	
	public static void addBorderText(GFXTextField _textField, int _border_size, string _border_color = "0x000000", float _border_alpha = 1f)
	{
	}
	
	/// <summary>
	/// Steps _v1 toward _v2 by _speed without passing it; e.g. from 0 toward 1 at 0.3 per call it
	/// goes 0.3, 0.6, 0.9 and then clamps to 1. Equal values come back unchanged.
	/// </summary>
	public static float moveValueTo(float _v1, float _v2, float _speed)
	{
		if(_v1 != _v2) {
			if(_v1 > _v2) {
				_v1 -= _speed;
				if(_v1 < _v2) {
					_v1 = _v2;
				}
			} else {
				_v1 += _speed;
				if(_v1 > _v2) {
					_v1 = _v2;
				}
			}
		}
		return _v1;
	}
	/**
       * Sorts children of the given GFXSprite by their X/Y position.
       * NOTE: This function assumes the children that it is passed were already mostly sorted, and does a very inefficient
       * insertion sort on them feeling the resulting array.  It's perfect for situations where you want to sort the display
       * list, but it won't work if the given objects are in an unsorted state from the beginning.
       */
	public static void sortChildrenByY(GFXSprite _container)
	{
		// The expected order is descending y, with ties in their current order; containers with 0
		// or 1 child are left alone.
		int num_children = _container.numChildren;
		if(num_children <= 1) {
			return;
		}
		
		bool needs_a_sort = false;
		// Leading children whose gameObject is gone are removed until a live one or a single child
		// remains, so the scan starts from a real object.
		GFXObject previous_child = _container.getChildAt(0);
		
		//  Clean up children, removing bad elements without gameobject!
		while(previous_child.gameObject == null && _container.numChildren > 1) {
			_container.removeChildAt(0);
			previous_child = _container.getChildAt(0);
			num_children--;
		}
		
		// Stops at the first child whose y is greater than the one before it; dead children met on
		// the way are removed and the index stepped back so the next child is not skipped.
		for(int i = 1; i < num_children; i++) {
			GFXObject the_child = _container.getChildAt(i);
			if(the_child.gameObject == null) {
				//Asset has been destroyed but GFXSprite has not.  This is bad data and can happen when
				//a GFXSprite is keeping track of another object that has been destroyed and does not automatically
				//remove itself from the list of children.  Can happen when two GFXSprites are used to display
				//the same GenericAnimationSprite (for instance, if it was passed as an argument)
				
				_container.removeChildAt(i);
				i--;
				num_children--;
			} else {
				if(previous_child.y < the_child.y) {
					needs_a_sort = true;
					break;
				}
				previous_child = the_child;
			}
		}
		
		//Sorting is a very expensive operation, so avoid it unless ABSOLUTELY NECESSARY.
		
		if(needs_a_sort) {
			//Create intermediate array, sort into that and then re-add to the gobject in the new order
			List<StableSortChild> intermediate = new List<StableSortChild>();
			// Insertion sort: each child goes before the first entry with a lower y, and because
			// children are visited in index order, equal y values keep their original order.
			// Example: ys 1, 3, 2 become 3, 2, 1.
			for(int i = 0; i < num_children; i++) {
				GFXObject the_child = _container.getChildAt(i);
				
				// Dead children after the point where the scan stopped were never removed; they
				// are skipped here and not re-added.
				if(the_child.gameObject == null) {
					//  Cannot sort! The child was removed, is not a valid object...
					continue;
				}
				
				StableSortChild the_sort = new StableSortChild(i, the_child);
				int j;
				for(j = 0;j < intermediate.Count;j++) {
					if(the_sort.child.y > intermediate[j].child.y) {
						break;
					}
					if(the_sort.child.y == intermediate[j].child.y && the_sort.original_idx < intermediate[j].original_idx) {
						break;
					}
				}
				if(j >= intermediate.Count) {
					intermediate.Add(the_sort);
				} else {
					intermediate.Insert(j, the_sort);
				}
			}
			
			// Each child is passed to addChild again, in sorted order.
			for(int i = 0;i < intermediate.Count;i++) {
				_container.addChild(intermediate[i].child);
			}
		}
	}
	
	/// <summary>
	/// Returns the angle that it would take to face one object at one point to another (angle between 2 points)
	/// </summary>
	public static float angleBetweenPoints(float _x1, float _y1, float _x2, float _y2)
	{
		// Result is in radians from Atan2, between -π and π; e.g. from (0,0) to (0,1) it is π/2.
		return Mathf.Atan2(_y2 - _y1, _x2 - _x1);
	}

	public static JSONObject mergeObjects(JSONObject _obj1, JSONObject _obj2)
	{
		return mergeObjectsHelper (_obj1, _obj2);
	}

	/// <summary>
	/// Builds a new object with all of _obj1's fields and then applies _obj2: new keys are added,
	/// keys whose _obj2 value has keys of its own are merged recursively, and any other conflicting
	/// value is replaced by _obj2's. Example: {a:1, b:{c:1}} merged with {a:3, b:{d:2}} gives {a:3,
	/// b:{c:1, d:2}}.
	/// </summary>
	private static JSONObject mergeObjectsHelper(JSONObject _obj1, JSONObject _obj2)
	{
		JSONObject _ret = new JSONObject ();
		if(_obj1.keys != null) {
			foreach(string key in _obj1.keys) {
				_ret.SetField(key, _obj1[key]);
			}
		}
		if(_obj2.keys != null) {
			foreach(string key in _obj2.keys) {
				if(!_ret.HasField(key)) {
					_ret.SetField(key, _obj2[key]);
				} else {
					if(_obj2[key].keys != null) {
						_ret[key] = mergeObjectsHelper(_ret[key], _obj2[key]);
					} else {
						_ret.SetField(key, _obj2[key]);
					}
				}
			}
		}
		return _ret;
		
	}

	public static string trimWhitespace(string _string)
	{
		// Null becomes an empty string; otherwise leading and trailing whitespace is removed.
		if (_string == null) {
			return string.Empty;
		}
		return _string.Trim ();
	}

	public static string trimSpace(string _string)
	{
		// Behaves exactly like trimWhitespace.
		if (_string == null) {
			return string.Empty;
		}
		return _string.Trim ();
	}

	public static bool objectContainsValue(JSONObject _container, string _find)
	{
		if (_container.keys != null) {
			foreach (string key in _container.keys) {
				// Compares only the str of each field value with _find; the keys themselves are
				// never matched.
				if (_container.GetField (key).str == _find) {
					return true;
				}
			}
		}
		return false;
	}

	public static bool objectContainsValue(List<JSONObject> _container, string _find)
	{
		foreach (JSONObject _key in _container) {
			if (_key.str == _find) {
				return true;
			}
		}
		return false;
	}
	
	public static void assert_fail(string _message = "")
	{
		Main.error ("Reached unreachable code:" + _message, true);
	}

	public static List<string> getKeys(JSONObject _obj)
	{
		return _obj.keys;
	}

	public static List<string> getValues(JSONObject _obj)
	{
		List<string> _ret = new List<string>();
		foreach (string key in _obj.keys) {
			_ret.Add(_obj.GetField(key).str);
		}

		return _ret;
	}

	public static bool objectContainsKey(JSONObject _obj, string _targetKey)
	{
		// Null objects and objects without keys report false.
		if (_obj == null || _obj.keys == null) {
			return false;
		}
		return !(_obj.keys.IndexOf (_targetKey) == -1);
	}

	public static Point randomPositionBetweenInclusive(Point _pt1, Point _pt2 )
	{
		// Each coordinate is the smaller input plus floor(Random.value * (delta + 1)); e.g. with a
		// roll of 0.5, (2,5) and (4,1) give x = 2 + floor(1.5) = 3 and y = 1 + floor(2.5) = 3.
		int _deltaX = Convert.ToInt32 (Math.Abs (_pt1.x - _pt2.x));
		int _deltaY = Convert.ToInt32 (Math.Abs (_pt1.y - _pt2.y));
		int pos_x = Convert.ToInt32 (Math.Min (_pt1.x, _pt2.x) + Math.Floor (UnityEngine.Random.value * (_deltaX + 1)));
		int pos_y = Convert.ToInt32 (Math.Min (_pt1.y, _pt2.y) + Math.Floor (UnityEngine.Random.value * (_deltaY + 1)));

		return new Point (pos_x, pos_y);
	}

	public static Point stringToPoint(string _str)
	{
		// Expects text like "(x=3, y=-4)": ", " is collapsed, the halves are split on ',', x is
		// the text after '=' in the first half and must be a bare integer, and y takes the first
		// signed integer after '=', so the trailing ')' is dropped, giving (3, -4).
		_str = _str.Replace (", ", ",");
		string[] array = _str.Split(new char[]{','});
		int _x = Convert.ToInt32 (array [0].Split (new char[]{ '=' })[1]);
		int _y = Convert.ToInt32(Regex.Match(array[1].Split(new char[]{ '=' })[1], @"-?\d+").Value);
		return new Point (_x, _y);
	}

	public static bool equalOrAdjacentOrDiagonal(Point _pt1, Point _pt2)
	{
		// True when the points are the same, side by side or diagonal, i.e. both coordinate
		// differences are at most 1.
		return ((System.Math.Abs (_pt1.x - _pt2.x) <= 1) && (System.Math.Abs (_pt1.y - _pt2.y) <= 1));
	}

	public static DORLERIO_GameObject findObjectInArrayByType(List<DORLERIO_GameObject> _arr, string _type)
	{
		foreach (DORLERIO_GameObject _obj in _arr) {
			if (_obj.type == _type) {
				return _obj;
			}
		}
		return null;
	}

	public static bool areSameSign(float a, float b)
	{
		// Zero counts as non-negative, so areSameSign(0, 5) is true and areSameSign(0, -5) is
		// false.
		return ((a >= 0 && b >= 0) || (a < 0 && b < 0));
	}

	/// <summary>
	/// Returns an index into _pool that is not yet in _history and records it there, so repeated
	/// calls cycle through the pool. An empty pool returns 0 and leaves the history alone.
	/// </summary>
	public static int pickRandomNonRepeating<T>(List<T> _pool, ref List<int> _history)
	{
		if (_pool.Count == 0) {
			return 0;
		}

		// When every index has been used, all but the last pick are forgotten, so a new cycle
		// never starts with the item just returned. Example: a pool of 3 with history [0, 2, 1]
		// shrinks to [1], and the next pick is 0 or 2.
		if (_history.Count == _pool.Count && _history.Count > 0) {
			_history.RemoveRange (0, _history.Count - 1);
		}

		// Still full only for a single-item pool, whose history [0] is cleared so index 0 can be
		// picked again.
		if (_history.Count == _pool.Count) {
			_history.Clear ();
		}

		List<T> _pool_copy = new List<T>(_pool);
		List<int> _history_copy = new List<int>(_history);
		_history_copy.Sort ();
		_history_copy.Reverse ();
		// Used indices are removed highest first, so each removal leaves the lower indices
		// pointing at the same items.
		foreach (int used_idx in _history_copy) {
			_pool_copy.RemoveAt (used_idx);
		}

		// Convert.ToInt32 rounds, so a roll near 1 can equal Count; that case is pulled back to
		// the last index.
		int random_idx = Convert.ToInt32(UnityEngine.Random.value * _pool_copy.Count);
		if (random_idx == _pool_copy.Count) {
			random_idx--;
		}

		// Maps the chosen item back to its index in the full pool; with equal items, IndexOf gives
		// the first one.
		int original_idx = _pool.IndexOf (_pool_copy[random_idx]);
		_history.Add (original_idx);

		return original_idx;
	}

	public static void fadeOutSound(SoundObject _snd, float _time = 0.25f, Scenes.CallbackDelegate _callback = null)
	{
		if (_snd != null) {
			// Stops the sound at once and then runs the callback, both before returning.
			_snd.stop ();
		}
		if (_callback != null) {
			_callback ();
		}
	}

	public static string zeroPad(int number, int width)
	{
		var result = number.ToString();
		// Left-pads with zeros up to width; e.g. zeroPad(7, 3) gives "007", and numbers already
		// that long are unchanged.
		while (result.Length < width) {
			result = "0" + result;
		}
		return result;
	}

	public static int countObjectsInArrayByField(JSONObject _array, string _field, string _value)
	{
		int _count = 0;
		if (_array.list != null) {
			foreach (JSONObject _obj in _array.list) {
				// Counts elements whose _field has the string value _value; a JSON value without a
				// list counts 0.
				if (_obj [_field].str == _value) {
					_count++;
				}
			}
		}
		return _count;
	}

	public static void myColorTransform(GFXSprite _the_spr, int _red, int _green, int _blue)
	{
		_the_spr.setColorTransform (_red, _green, _blue, 1, 1, 1);
	}

	public static void countCalls (string _key, bool _add_stacktrace = true)
	{
		// getCallStack returns an empty string, so with the default flag each key is stored with
		// ": " appended, and the two flag settings count under different keys.
		if (_add_stacktrace) {
			_key += ": " + getCallStack (8, " - ");
		}
		if (counted_calls.ContainsKey (_key)) {
			counted_calls [_key]++;
		} else {
			counted_calls [_key] = 1;
		}
	}

	public static string pointString (int _x, int _y)
	{
		return new Point (_x, _y).ToString ();
	}

	public static int JSONToInt(JSONObject _obj)
	{
		if (_obj == null) {
			return 0;
		}
		// Null gives 0; otherwise the integer value i is converted to int.
		return Convert.ToInt32(_obj.i);
	}

	//NOTE: Does not work on a nested list. For that, use JSONTo2DList below
	public static List<T> JSONToList<T>(JSONObject _obj)
	{
		// Any T other than string, int, float or bool throws ArgumentException before an element
		// is read; a value without a list gives an empty list.
		if (!(typeof(T) == typeof(string) || typeof(T) == typeof(int) || typeof(T) == typeof(float) || typeof(T) == typeof(bool))) {
			throw new ArgumentException("Invalid conversion type: " + typeof(T));
		}

		List<T> t_list = new List<T> ();

		if (_obj.list != null) {
			foreach (JSONObject item in _obj.list) {
				if(typeof(T) == typeof(string)) {
					// Casting through object lets each branch hand back the value as T once the
					// typeof test has fixed what T is.
					t_list.Add((T)(object)item.str);
				}
				else if (typeof(T) == typeof(int)) {
					t_list.Add((T)(object)JSONToInt(item));
				}
				else if (typeof(T) == typeof(float)) {
					t_list.Add((T)(object)item.f);	
				}
				else if (typeof(T) == typeof(bool)) {
					t_list.Add((T)(object)item.b);	
				}
			}
		}

		return t_list;
	}

	public static List<List<T>> JSONTo2DList<T>(JSONObject _obj)
	{
		if (!(typeof(T) == typeof(string) || typeof(T) == typeof(int) || typeof(T) == typeof(float) || typeof(T) == typeof(bool))) {
			throw new ArgumentException("Invalid conversion type: " + typeof(T));
		}

		List<List<T>> t_list = new List<List<T>>();

		if (_obj.list != null) {
			foreach (JSONObject item in _obj.list) {
				// Each inner element goes through JSONToList, so inner values follow the same
				// four-type rule.
				t_list.Add (JSONToList<T> (item));
			}
		}
 
		return t_list;
	}

	public static Color uintToColor (uint color)
	{
		// Values above 0xFFFFFF only log a message; the byte casts below then drop the top byte.
		if (color > 0xffffff) {
			UnityEngine.Debug.Log ("You included an alpha value but this function doesn't do alpha.");
		}

		// Extract the RGB values
		byte r = (byte)(color >> 16);
		// Each byte cast keeps the low 8 bits of the shifted value; e.g. 0xFF8000 gives r 255, g
		// 128, b 0, so Color(1, 0.502, 0, 1).
		byte g = (byte)(color >> 8);
		byte b = (byte)(color >> 0);

		// Convert to float
		return new Color(r / 255f, g / 255f, b / 255f, 1);
	}

	public static int getTimer ()
	{
		// Milliseconds of real time since startup, truncated to int; Time.timeScale does not
		// affect it.
		return (int)(Time.realtimeSinceStartup * 1000);
	}

	public static JSONObject JSONFromList<T> (List<T> _vals)
	{
		if (!(typeof(T) == typeof(string) || typeof(T) == typeof(int) || typeof(T) == typeof(float) || typeof(T) == typeof(bool))) {
			throw new ArgumentException("Invalid conversion type: " + typeof(T));
		}

		JSONObject _obj = new JSONObject ();

		// Each value becomes a new JSONObject of matching type and is appended with Add, giving a
		// JSON array in list order.
		foreach (T _val in _vals) {
			JSONObject _push = null;
			if (typeof(T) == typeof(string)) {
				_push = JSONObject.CreateStringObject((string)(object)_val);
			} else if (typeof(T) == typeof(int)) {
			  _push = new JSONObject ((int)(object)_val);
		    } else if (typeof(T) == typeof(float)) {
			  _push = new JSONObject ((float)(object)_val);
	    	} else if (typeof(T) == typeof(bool)) {
		      _push = new JSONObject ((bool)(object)_val);
		    }
			_obj.Add (_push);
		}
		return _obj;
	}

	public static JSONObject JSONFromList2D<T> (List<List<T>> _vals)
	{
		if (!(typeof(T) == typeof(string) || typeof(T) == typeof(int) || typeof(T) == typeof(float) || typeof(T) == typeof(bool))) {
			throw new ArgumentException("Invalid conversion type: " + typeof(T));
		}
		
		JSONObject _obj = new JSONObject ();
		
		foreach (List<T> first_list in _vals) {
			// Each inner list becomes its own JSON array appended to the outer one, the same
			// nesting JSONTo2DList reads.
			JSONObject _push_first = new JSONObject();
			foreach(T _val in first_list) {
				JSONObject _push = null;
				if (typeof(T) == typeof(string)) {
					_push = JSONObject.CreateStringObject((string)(object)_val);
				} else if (typeof(T) == typeof(int)) {
					_push = new JSONObject ((int)(object)_val);
				} else if (typeof(T) == typeof(float)) {
					_push = new JSONObject ((float)(object)_val);
				} else if (typeof(T) == typeof(bool)) {
					_push = new JSONObject ((bool)(object)_val);
				}
				_push_first.Add (_push);
			}
			_obj.Add (_push_first);
		}

		return _obj;
	}
}
