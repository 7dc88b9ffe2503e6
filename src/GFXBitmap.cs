/*
 * Draws a solid-color rectangle from a generated 1x1 texture and reuses instances through a static
 * pool. dispose parks the object inactive and unparented instead of destroying it. GetGFXBitmap
 * pops the last parked instance and resets its color, tint, layer, sorting order, scale and
 * position. Width and height are changed by rescaling the transform against the current rendered
 * bounds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GFXBitmap : GFXObject
{
	private Sprite sprite;
	private SpriteRenderer renderer;
	private Color _color;

	public GFXBitmap ( uint color )
	{
		obj = new GameObject ( "Bitmap" );
		renderer = obj.AddComponent<SpriteRenderer> ();
		Color c = Funcs.uintToColor ( color );
		// Alpha is forced to 1 whatever the packed value holds; the alpha property is the way to
		// fade.
		c.a = 1;
		CreatePixel ( c );
	}

	protected static List<GFXBitmap> pooled_bitmaps = new List<GFXBitmap> ();
	public static GFXBitmap GetGFXBitmap ( uint color )
	{
		if ( pooled_bitmaps.Count == 0 )
		{
			return new GFXBitmap ( color );
		}
		GFXBitmap g = pooled_bitmaps [ pooled_bitmaps.Count - 1 ];
		pooled_bitmaps.RemoveAt ( pooled_bitmaps.Count - 1 );
		Color c = Funcs.uintToColor ( color );
		c.a = 1;
		// The tint is reset to white because the renderer color multiplies the texture color set
		// by CreatePixel.
		g.GetRenderer ( true ).color = Color.white;
		g.CreatePixel ( c );
		g.SetLayer ( 0 );
		g.GetRenderer ().sortingOrder = 1;
		g.SetActive ( true );
		g.GetTransform ().localScale = Vector3.one;
		g.GetTransform ().localPosition = Vector3.zero;
		return g;
	}

    public float height {
        get{
            return renderer.bounds.max.y - renderer.bounds.min.y;
        }
        set{
            float y_scale = 0;
            if(height != 0f)
                y_scale = value / height * obj.transform.localScale.y;
			Vector3 scale = obj.transform.localScale;
            scale.y = y_scale;
            obj.transform.localScale = scale;
        }
    }

    public float width {
        get{
            return renderer.bounds.max.x - renderer.bounds.min.x;
        }
        set
		{
			// Example: at scale 1 the sprite is 0.01 wide (1 pixel at 100 pixels per unit), so
			// width = 2 gives 2 / 0.01 * 1 = 200. A zero x scale takes the value as the scale
			// directly.
			float x_scale = 0;
			if(width != 0f)
				x_scale = value/width * obj.transform.localScale.x;
			if(obj.transform.localScale.x == 0)
				x_scale = value;

			Vector3 scale = obj.transform.localScale;
			scale.x = x_scale;
			obj.transform.localScale = scale;
		}
    }

    public override SpriteRenderer GetRenderer (bool create = false)
    {
        return renderer;
	}

    public override void dispose ()
	{
		if ( obj_parent != null )
		{
			obj_parent.removeChild ( this, true );
			obj_parent = null;
		}
		// The guard is needed because removeChild with dispose true calls dispose on this object
		// again before the outer call finishes.
		if ( ! pooled_bitmaps.Contains ( this ) )
		pooled_bitmaps.Add ( this );

		obj.SetActive ( false );
		obj.transform.SetParent ( null );
	}

	private void CreatePixel ( Color c )
	{
		_color = c;
		if ( renderer.sprite != null )
		{
			GameObject.Destroy ( renderer.sprite.texture );
			GameObject.Destroy ( renderer.sprite );
		}
		Texture2D texture = new Texture2D ( 1, 1, TextureFormat.RGBA32, false );
		texture.SetPixel ( 0, 0, c );
		texture.Apply ();
		Rect rect = new Rect ( 0, 0, 1, 1 );
		renderer.sprite = Sprite.Create ( texture, rect, Vector2.zero, 100 );
	}

	public float alpha
	{
		set
		{
			_color.a = value;
			CreatePixel ( _color );
		}
	}
}
