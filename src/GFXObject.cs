/*
 * Wraps a Unity GameObject in a display-list style tree. Each node keeps an ordered children list,
 * the transform hierarchy and the obj_parent back link, and addChildAt and removeChild keep the
 * three in step. Subclasses supply the GameObject and renderer, while the base class reads and
 * writes position, scale, layer and visibility straight on the transform. A node's layer is pushed
 * to its children when they are added. dispose kills tweens targeting the object, disposes
 * children from last to first, then destroys the GameObject and nulls both obj and children.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GFXObject
{
	/// <summary>
	/// This is the logical parent in the tree. addChildAt sets it and removeChild clears it.
	/// </summary>
	protected GFXObject obj_parent;
	protected GameObject obj;

	public float offset_x;
	public float offset_y;

	/// <summary>
	/// When true, removeChild detaches the child but skips dispose even if asked to dispose.
	/// </summary>
	public bool do_not_destroy = false;

	public GFXObject ()
	{}

	public GameObject parent
	{
		// worldPositionStays is false, so the local position, rotation and scale are kept and the
		// world placement follows the new parent.
		set
		{
			if ( obj == null )
			return;
			if ( value != null )
			obj.transform.SetParent ( value.transform, false );
			else
			obj.transform.SetParent ( null, false );
		}
		get
		{
			if ( obj == null )
			return null;
			return obj.transform.parent.gameObject;
		}
	}

	public bool stage
	{
		get
		{
			if ( obj == null )
			return false;
			// This is true only when the object and every ancestor are active.
			return obj.activeInHierarchy;
		}
	}

	protected List<GFXObject> children = new List<GFXObject>();

	public List<GFXObject> GetChildren ()
	{
		return children;
	}

	public void addChild ( GFXObject go, bool update_order=true )
	{
		addChildAt ( go, children.Count, update_order);
	}

	public Transform GetTransform ()
	{
		return obj.transform;
	}

	public void SetTransform ( Transform _t )
	{
		obj.transform.localPosition = _t.localPosition;
		obj.transform.localScale = _t.localScale;
		obj.transform.localRotation = _t.localRotation;
	}

	public virtual float x
	{
		get
		{
			return GetTransform().localPosition.x;
		}
		set
		{
			Vector3 pos = GetTransform().localPosition;
			pos.x = value;
			GetTransform().localPosition = pos;
		}
	}

	public virtual float y
	{
		get
		{
			return GetTransform().localPosition.y;
		}
		set
		{
			Vector3 pos = GetTransform().localPosition;
			pos.y = value;
			GetTransform().localPosition = pos;
		}
	}

	public virtual SpriteRenderer GetRenderer ( bool create = true )
	{
		return null;
	}

	public virtual Canvas GetCanvas ()
	{
		return null;
	}

	public virtual void dispose ()
	{
		if ( DG.Tweening.DOTween.IsTweening ( this ) )
		DG.Tweening.DOTween.Kill ( this );

		RemoveAllChildren ();
		children = null;

		if ( obj != null )
		{
			UnityEngine.Object.Destroy ( obj );
			obj = null;
		}
	}

	public string name
	{
		get
		{
			if ( obj == null )
			return "null";
			return obj.name;
		}
		set
		{
			obj.name = value;
		}
	}

	public GameObject gameObject
	{
		get
		{
			if ( obj == null )
			return null;
			return obj.gameObject;
		}
	}

	public void addClickEvent ( ClickEvent _func )
	{
		GFXMouseHandler mouse_handler = obj.GetComponent<GFXMouseHandler> ();
		if ( mouse_handler == null )
		{
			mouse_handler = obj.AddComponent<GFXMouseHandler> ();
		}
		mouse_handler.AddClickEvent ( _func );
	}

	public virtual bool visible
	{
		set
		{
			if ( obj == null )
			return;
			obj.SetActive( value );
		}
		get
		{
			if ( obj == null )
			return false;
			return obj.activeInHierarchy;

		}
	}

	/// <summary>
	/// Example: 0xFF8000 gives r = 1, g = 128/255 ≈ 0.502, b = 0; bits above the low 24 are
	/// ignored.
	/// </summary>
	protected static Color UintToColor ( uint rgb_color, float alpha = 1f )
	{
		return new Color (){ a = alpha, r = (( rgb_color >> 16 ) & 0xFF ) / 255f, g = ( ( rgb_color >> 8 ) & 0xFF ) / 255f, b = ( ( rgb_color & 0xFF ) ) / 255f };
	}

	public void clearChildList ()
	{
		children = new List<GFXObject>();
	}

	/// <summary>
	/// The transform is detached even when the child is not in this list.
	/// </summary>
	public void removeChild ( GFXObject child, bool dispose = true )
	{
		if ( child == null )
		return;
		if ( children == null )
		return;
		int index = children.IndexOf ( child );
		if ( index != -1 )
		{
			children.RemoveAt ( index );
		}
		child.parent = null;
		child.obj_parent = null;
		// Disposal happens only when do_not_destroy is false and dispose is true.
		if ( !child.do_not_destroy )
		if ( dispose )
		child.dispose ();
	}

	public int numChildren
	{
		get
		{
			if ( children == null )
			return 0;
			return children.Count;
		}
	}

	/// <summary>
	/// An out-of-range index is logged and ignored.
	/// </summary>
	public void removeChildAt ( int index, bool dispose = true)
	{
		if ( index < 0 || index >= children.Count )
		{
			Debug.Log ( "It's not a child of " + name );
			return;
		}
		removeChild ( children [ index ], dispose );
	}

	public GFXObject getChildAt ( int num )
	{
		if ( num < 0 || num >= children.Count )
		return null;
		return children [ num ];
	}

	public int getChildIndex ( GFXObject child )
	{
		return children.IndexOf ( child );
	}

	public GFXObject getChildByName ( string name )
	{
		for ( int i = 0; i < children.Count; i ++ )
		{
			if ( children [ i ].name == name )
			return children [ i ];
		}
		return null;
	}

	/// <summary>
	/// The child is first taken from any other parent without disposing. If it is already in this
	/// list, it is inserted at the new spot and the old entry is removed. Example: [A,B,C] with
	/// addChildAt(C,0) gives index 2, the insert makes [C,A,B,C], index moves to 3, and the removal
	/// leaves [C,A,B]. With addChildAt(A,3), A is appended to give [A,B,C,A] and index 0 is
	/// removed, leaving [B,C,A].
	/// </summary>
	public void addChildAt ( GFXObject _obj, int pos, bool update_order = true )
	{
		if ( _obj.obj_parent != null && _obj.obj_parent != this )
		{
			_obj.obj_parent.removeChild ( _obj, false );
		}
		int index = children.IndexOf ( _obj );
		// This overwrites FixOrder.needs_to_update with this call's flag.
		FixOrder.needs_to_update = update_order;

		_obj.parent = obj;
		_obj.obj_parent = this;
		// The child and its whole subtree take this node's layer.
		_obj.SetLayer ( obj.layer );
		// We must have the child's properties reflect the parents. Possible Optimization is to make the default order the layer order
		// so that these two functions hardly ever get used.

		// The second parameter of this function is an index which we must used when we addChild
		if ( pos >= children.Count )
		{
			children.Add ( _obj );
			_obj.GetTransform ().SetAsLastSibling ();
		}
		else
		{
			children.Insert ( pos, _obj );
			_obj.GetTransform ().SetSiblingIndex ( pos );
			if ( index != -1 && index >= pos )
			index ++;
		}
		if ( index != -1 )
		children.RemoveAt ( index );
	}

	/// <summary>
	/// Recursion stops at a node already on the requested layer, so that node's subtree is left
	/// unchanged.
	/// </summary>
	public virtual void SetLayer ( int layerID )
	{
		if ( obj == null )
		return;
		if ( obj.layer == layerID )
		return;
		obj.layer = layerID;
		for ( int i = 0; i < children.Count; i ++ )
		{
			children [ i ].SetLayer ( layerID );
		}
	}

	public void SetLayer ( string _name )
	{
		SetLayer ( LayerMask.NameToLayer ( _name ) );
	}

	public virtual float scaleX
	{
		set
		{
			Vector2 scale = gameObject.transform.localScale;
			scale.x = value;
			gameObject.transform.localScale = scale;
		}
		get
		{
			return gameObject.transform.localScale.x;
		}
	}
	public virtual float scaleY
	{
		set
		{
			Vector2 scale = gameObject.transform.localScale;
			scale.y = value;
			gameObject.transform.localScale = scale;
		}
		get
		{
			return gameObject.transform.localScale.y;
		}
	}

	public void SetActive ( bool active )
	{
		obj.SetActive ( active );
	}

	/// <summary>
	/// Children are disposed from the end. A child's dispose can already remove it from this list
	/// (GFXSprite.dispose calls removeChild), so RemoveAt runs only if the entry is still there.
	/// </summary>
	public void RemoveAllChildren ()
	{
		if ( children == null )
		return;
		while ( children.Count > 0 )
		{
			int index_to_remove = children.Count - 1;
			children[ index_to_remove ].dispose();


			if ( children.Count > index_to_remove )
			children.RemoveAt ( index_to_remove );
		}
	}
}
