/*
 * A sprite node of the GFXObject tree. Its SpriteRenderer is added lazily on the first
 * GetRenderer(true) and picks up the sorting layer, order and alpha recorded earlier, so values
 * set before the renderer exists are kept. It measures size from child renderer bounds and pushes
 * alpha, color transforms and stencil masks down the subtree. setGlowFilter walks the tree
 * breadth-first and gives each sprite a glow particle taken from a static pool, and removeFilters
 * hands those particles back. dispose returns glows, disposes children, detaches from the parent,
 * resets the transform and renderer, and then runs GFXObject.dispose.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class GFXSprite : GFXObject
{
	/// <summary>
	/// One material is created on first use and shared by every sprite that calls
	/// setColorTransform.
	/// </summary>
	static UnityEngine.Material _color_transform_material;


	protected GFXSprite _mask;
	private SpriteRenderer _renderer;
	/** Matrix Ref Position **/
	/** Position of the instructions when animation frame was generated
	 * Allows us to check params to see if sprite has changed during a new frame **/
	public uint matrix_refs_position = 0;
	private string _blendMode;
	private string
		_sorting_name;
	protected int 
		_sorting_order;
	public uint last_mat_pos = 0xFFFFFFFF;
	/// <summary>
	/// These are the glow particles created by setGlowFilter on this sprite for itself and its
	/// descendants; removeFilters empties the list.
	/// </summary>
	private List<SpriteRenderer> glow_objects;
	private static GameObject particle_container;
	private static GameObject sprite_container;
	private Color base_color = Color.white;

	List<ProceduralAnimation.ProceduralAnimationDoneDelegate> removeActions = new List<ProceduralAnimation.ProceduralAnimationDoneDelegate>();

	/// <summary>
	/// Alpha is cached so a renderer created later starts with it, and so the getter works without
	/// a renderer.
	/// </summary>
	private float _alpha = 1f;

	public GFXSprite ( string _sprite_name = "Sprite" )
	{
		obj = new GameObject ( _sprite_name );
	}

	static List<SpriteRenderer> pooled_glow_particles = new List<SpriteRenderer> ();
	static List<GFXSprite> sprite_pool = new List<GFXSprite>();

	public static GFXSprite CreateSprite ( Sprite spr )
	{
		GFXSprite gfxsprite = GetGFXSprite("Created Sprite");
		gfxsprite.SetSprite ( spr );
		return gfxsprite;
	}

	/// <summary>
	/// A reused instance is renamed to "name - cached (old name)" and unparented; otherwise a new
	/// GameObject is made.
	/// </summary>
	public static GFXSprite GetGFXSprite ( string name )
	{
		GFXSprite spr;
		if ( sprite_pool.Count > 0 )
		{
			spr = sprite_pool[sprite_pool.Count - 1];
			sprite_pool.RemoveAt ( sprite_pool.Count - 1 );
			spr.name = name + " - cached (" + spr.name + ")";
			spr.transform.SetParent ( null, false );
		}
		else
		{
			spr = new GFXSprite ( name );
		}
		return spr;
	}

	public void SetSprite ( Sprite spr )
	{
		GetRenderer ( ).sprite = spr;
	}

	/// <summary>
	/// When there is no renderer yet, create defaults to true and one is added with the stored
	/// sorting values and alpha.
	/// </summary>
	public override SpriteRenderer GetRenderer ( bool create = true )
	{
		if(_renderer == null)
        {
            if ( !create )
            return null;
            _renderer = obj.AddComponent<SpriteRenderer>();
			_renderer.sortingLayerName = _sorting_name;
			_renderer.sortingOrder = _sorting_order;
			Color c = _renderer.color;
			c.a = _alpha;
			_renderer.color = c;
        }
        return _renderer;
	}

	/// <summary>
	/// Existing glow particles are moved to the new sorting layer too. SetSortingOrder below does
	/// not touch them.
	/// </summary>
	public void SetSortingLayerName ( string n )
	{
		_sorting_name = n;
		if ( _renderer )
		_renderer.sortingLayerName = n;
		if ( glow_objects == null )
		return;
		for ( int i = 0; i < glow_objects.Count; i ++ )
		{
			glow_objects[i].sortingLayerName = _sorting_name;
		}
	}

	public void SetSortingOrder ( int o )
	{
		_sorting_order = o;
		if ( _renderer )
		_renderer.sortingOrder = o;
	}

	/// <summary>
	/// The removed callbacks run only here; calling dispose directly skips them.
	/// </summary>
	public virtual void destroy ()
	{
		foreach ( ProceduralAnimation.ProceduralAnimationDoneDelegate action in removeActions )
		{
			if ( action != null )
				action ();
		}
		dispose ();
	}

	public Transform transform
	{
		get{ return obj.transform; }
	}

	/// <summary>
	/// The box includes inactive children. Renderers without a sprite, and those whose name
	/// contains "Glow", are skipped. If none qualify, the result is a zero-size box at the world
	/// position.
	/// </summary>
	protected Bounds GetBoundingBox ()
	{
		SpriteRenderer[] childrensRenderers = transform.GetComponentsInChildren<SpriteRenderer>(true);
		Bounds bounds = new Bounds ( transform.position, Vector3.zero );
		bool found = false;
		for ( int i = 0; i < childrensRenderers.Length; i ++ )
		{
			SpriteRenderer r = childrensRenderers [ i ];
			if ( r.sprite == null || r.name.Contains ( "Glow" ) )
			continue;
			if ( !found )
			{
				bounds = r.bounds;
				found = true;
			}
			else
			bounds.Encapsulate(r.bounds);
		}
		return bounds;
	}

	public float height
	{
		get
		{
			float a = GetBoundingBox().size.y;
			// A zero size is reported as 1 so the setters never divide by zero.
			if ( a == 0f )
				a = 1f;
			return a;
		}
		set
		{
			
			// Example: bounds 2 units tall at y scale 1, set to 4, gives 4 / 2 * 1 = 2.
			float y_scale = value / height * obj.transform.localScale.y;
			Vector3 scale = obj.transform.localScale;

			scale.y = y_scale;
			obj.transform.localScale = scale;
		}
	}

	public float width
	{
		get
		{
			float a = GetBoundingBox().size.x;
			if ( a == 0f )
				a = 1f;
			return a;

		}
		set
		{
			float x_scale = value / width * obj.transform.localScale.x;
			Vector3 scale = obj.transform.localScale;
			scale.x = x_scale;
			obj.transform.localScale = scale;

		}
	}

	public float alpha
	{
		get
		{
			if ( !_renderer )
				return _alpha;
			SpriteRenderer renderer = GetRenderer();
			return renderer.color.a;
		}
		set
		{
			// The setter does nothing when the value equals the cached alpha.
			// GetComponentsInChildren without true skips inactive objects, so hidden children keep
			// their old alpha. Glow particles keep their own alpha.
			if ( _alpha != value )
			{
				_alpha = value;
				SpriteRenderer[] rends = gameObject.GetComponentsInChildren<SpriteRenderer>( );
				for ( int i = 0; i < rends.Length; i ++ )
				{
					SpriteRenderer r = rends [ i ];
					if ( r && ! r.name.StartsWith ( "Glow Particle" ) )
					{
						Color c = r.color;
						c.a = value;
						r.color = c;
					}
				}
				UnityEngine.UI.Text[] texts = gameObject.GetComponentsInChildren<UnityEngine.UI.Text>( );
				for ( int i = 0; i < texts.Length; i ++ )
				{
					UnityEngine.UI.Text t = texts [ i ];
					if ( t )
					{
						Color c = t.color;
						c.a = value;
						t.color = c;
					}
				}
				// Without a renderer only the cache and children change, and no renderer is
				// created.
				if ( !_renderer )
				return;
				SpriteRenderer renderer = GetRenderer();
				Color col = renderer.color;
				col.a = value;
				renderer.color = col;

			}
		}
	}

	public float rotation
	{
		get
		{
			return obj.transform.localEulerAngles.z;
		}
		set
		{
			Vector3 rot = obj.transform.localEulerAngles;
			rot.z = value;
			obj.transform.localEulerAngles = rot;
		}
	}

	public GFXSprite mask
	{
		set
		{
			// The mask sprite gets the stencil-mask material. This sprite and every GFXSprite
			// child (recursively) get the masked material, and a new Material instance is made on
			// each assignment.
			_mask = value;
			_mask.GetRenderer (true).sharedMaterial = new Material ( Shader.Find("Sprites/Stencil Mask") );
			SetMask ( _mask );
			for ( int i = 0; i < children.Count; i ++ )
			{
				if ( children [ i ] is GFXSprite )
				{
					((GFXSprite) children [ i ]).mask = _mask;
				}
			}
		}
	}

	public void SetMask ( GFXSprite _mask )
	{
		// Only the material is swapped, and only when a renderer already exists.
		if ( _renderer )
		_renderer.sharedMaterial = new Material ( Shader.Find("Sprites/Masked Shader") );
	}

	public string blendMode
	{
		set
		{
			// The value is only stored here.
			_blendMode = value;
		}
		get
		{
			return _blendMode;
		}
	}

	/// <summary>
	/// The multipliers go into the renderer color, and the offsets go into the _ColorOffset
	/// property scaled from 0–255 to 0–1 (for example _r = 255 gives 1.0). The same transform is
	/// then applied recursively to every GFXSprite child.
	/// </summary>
	public void setColorTransform ( int _r, int _g, int _b, float _rm, float _gm, float _bm )
	{
		if ( GetRenderer(true).sharedMaterial != _color_transform_material || _color_transform_material == null )
		{
			if ( _color_transform_material == null )
			{
				_color_transform_material = new Material ( Shader.Find("Sprites/Color Transform") );
			}
			GetRenderer(true).sharedMaterial = _color_transform_material;
		}
		Color c = new Color ( _rm, _gm, _bm );
		GetRenderer(true).color = c;
		c = new Color ( _r / 255f, _g / 255f, _b / 255f, 0 );
		SetColorOffset ( c );
		for ( int i = 0; i < children.Count; i ++ )
		{
			GFXObject child = children [ i ];
			if ( child is GFXSprite )
				((GFXSprite)child).setColorTransform ( _r, _g, _b, _rm, _gm, _bm );
		}
	}

	private void SetColorOffset ( Color c )
	{
		// The current block is read first so other per-renderer properties survive the change.
		MaterialPropertyBlock block = new MaterialPropertyBlock ();
		GetRenderer(true).GetPropertyBlock ( block );
		block.SetColor ( "_ColorOffset", c );
		GetRenderer(true).SetPropertyBlock ( block );
	}

	public void removeColorTransform ()
	{
		// This restores base_color and a zero offset. The color-transform material stays assigned.
		GetRenderer(true).color = base_color;
		SetColorOffset ( new Color ( 0, 0, 0, 0 ) );
		for ( int i = 0; i < children.Count; i ++ )
		{
			GFXObject child = children [ i ];
			if ( child is GFXSprite )
				((GFXSprite)child).removeColorTransform ();
		}
	}

	public Rect getBounds ( GFXObject obj  )
	{
		Rect r;
		r = new Rect ();
		// Starts from this sprite's renderer (creating it if missing) and grows over all active
		// child renderers, glow particles included. x and y are the world-space minimum corner.
		Bounds bounds = GetRenderer(true).bounds;
		foreach ( SpriteRenderer sprite in GetTransform ().GetComponentsInChildren <SpriteRenderer> () )
		{
			bounds.Encapsulate ( sprite.bounds );
		}
		Vector2 dimensions = new Vector2 ( bounds.size.x, bounds.size.y );
		r.x = bounds.center.x - dimensions.x / 2f;
		r.y = bounds.center.y - dimensions.y / 2f;
		r.width = dimensions.x;
		r.height = dimensions.y;
		return r;
	}

	/// <summary>
	/// Particles go under a shared inactive container, are deactivated and are pushed onto the
	/// static pool. Null entries are logged and skipped.
	/// </summary>
	public void removeFilters ()
	{
		if ( glow_objects == null || glow_objects.Count == 0 )
		return;
		for ( int i = 0; i < glow_objects.Count; i ++ )
		{
			if ( particle_container == null )
			{
				particle_container = new GameObject ( "Particle Pool Container" );
				particle_container.SetActive ( false );
			}
			if ( glow_objects [ i ] == null )
			{
				Debug.Log ( "There's a null glow!" );
				continue;
			}
			glow_objects [ i ].transform.SetParent ( particle_container.transform );
			glow_objects [ i ].gameObject.SetActive ( false );
			pooled_glow_particles.Add ( glow_objects [ i ] );
		}
		glow_objects.Clear ();
	}

	/// <summary>
	/// A pooled particle is reactivated but stays under the pool container until the caller
	/// reparents it. If the pool is empty, the prefab is instantiated.
	/// </summary>
	protected static SpriteRenderer GetGlowParticle ()
	{
		if ( pooled_glow_particles.Count > 0 )
		{
			SpriteRenderer renderer = pooled_glow_particles [ pooled_glow_particles.Count - 1 ];
			pooled_glow_particles.RemoveAt ( pooled_glow_particles.Count - 1 );
			renderer.gameObject.SetActive(true);

			return renderer;
		}
		SpriteRenderer r = GameObject.Instantiate ( GlowManager.particlePrefab ).GetComponent<SpriteRenderer> ();

		return r;
	}

	public List<SpriteRenderer> CreateGlow ( Color c, float _alpha, float _blur, string sorting_name, int sorting_order = -1 )
	{
		// Returns null when there is no renderer, sprite or particle prefab. Otherwise it returns
		// a single particle centred on the sprite bounds.
		if ( _renderer == null || _renderer.sprite == null ||
		GlowManager.particlePrefab == null )
		{
			return null;
		}

		if ( name == "instance10153" || name == "instance10380" )
		return null;

		// An empty sorting name falls back to this sprite's own sorting layer.
		if ( string.IsNullOrEmpty ( sorting_name ) )
			sorting_name = _renderer.sortingLayerName;

		c.a = _alpha;
		List<SpriteRenderer> results = new List<SpriteRenderer> ();
		SpriteRenderer particle = GetGlowParticle ();
		particle.transform.SetParent ( transform ,false );
		particle.color = c;
		particle.sortingLayerName = sorting_name;
		particle.sortingOrder = sorting_order;
		particle.transform.localPosition = GetRenderer().sprite.bounds.center;

		Vector3 extents = GetRenderer().sprite.bounds.extents;
		// Each extent grows by 1 plus a blur-scaled share. Example: extent 0.5 with blur 10 gives
		// 0.5 + 1 + 0.5 = 2.
		extents.x += 1f + extents.x * _blur / 10f;
		extents.y += 1f + extents.y * _blur / 10f;
		extents.z += 1f + extents.z * _blur / 10f;
		particle.transform.localScale = extents;

		results.Add ( particle );
		return results;
	}
	public virtual void setGlowFilter ( int _color, float _alpha, float _blur )
	{
		if ( glow_objects == null )
		glow_objects = new List<SpriteRenderer> ();
		// Existing glows are kept and only a warning is logged, so the new particles are added
		// alongside them.
		if ( glow_objects.Count > 0 )
		{
			Debug.LogWarning ( "Creating a new glow without getting rid of the old one" );
		}
		List<GFXObject> objects_to_process = new List<GFXObject> ();
		objects_to_process.Add ( this );
		int i_offset = 170;
		// The list grows while it is read, giving a breadth-first walk of the whole subtree. All
		// particles use sorting order 170 and are stored on this root, so removeFilters here
		// returns them all.
		for ( int i = 0; i < objects_to_process.Count; i ++ )
		{
			objects_to_process.AddRange ( objects_to_process [ i ].GetChildren() );

			GFXSprite glow_sprite = objects_to_process [ i ] as GFXSprite;
			if ( glow_sprite == null )
			continue;
			List<SpriteRenderer> gs = glow_sprite.CreateGlow ( GlowManager.GetColorFromNumber ( _color ), _alpha, _blur,_sorting_name, i_offset  );
			if ( gs != null )
			glow_objects.AddRange ( gs );
		}
	}

	public void removeFiltersChildren ( bool _also_remove_from_self = false )
	{
		if ( _also_remove_from_self )
		removeFilters ();
		if ( obj == null || gameObject == null )
		return;
		// Sprite children are collected first, then each one clears its own glows and recurses.
		// This sprite's glows are removed only when the flag is set.
		List<GFXSprite> children_to_remove = new List<GFXSprite>();
		for ( int i = 0; i < numChildren; i ++ )
		{
			GFXObject child = getChildAt ( i );
			if ( child is GFXSprite )
			{
				children_to_remove.Add ( child as GFXSprite );
			}
		}

		foreach ( GFXSprite child in children_to_remove )
		{
			if(child != null)
            	child.removeFiltersChildren(true);
		}
	}

	public void addRemovedEvent ( ProceduralAnimation.ProceduralAnimationDoneDelegate remove_delegate )
	{
		removeActions.Add ( remove_delegate );
	}

	public override void dispose ()
	{
		// Glows are returned to the pool and children are disposed first. Then the sprite is
		// detached from its tree parent without a second dispose, its sprite is deregistered, and
		// its transform and renderer are reset before the base class destroys the GameObject.
		removeFilters ();

		RemoveAllChildren ();


		if ( sprite_container == null )
		{
			sprite_container = new GameObject ( "GFXSprite Pool" );
			sprite_container.SetActive ( false );
		}
		DOTween.Kill ( this );
		if ( obj_parent != null )
		{
			obj_parent.removeChild ( this, false );
			obj_parent = null;
		}
		if ( _renderer != null && _renderer.sprite != null )
		{
			SpriteLoader.DeregisterSprite ( _renderer.sprite );
		}
		if ( obj != null && obj.transform != null )
		{
			Transform t = obj.transform;
			t.SetParent ( sprite_container.transform, false );
			t.localScale = Vector3.one;
			t.localPosition = Vector3.zero;
			t.localEulerAngles = Vector3.zero;

		}
		if ( _renderer != null )
		{
			_renderer.color = Color.white;
			_renderer.sprite = null;
		}
		base.dispose ();
	}
}
