/*
 * Describes one animation: its frame size, its named labels laid out as consecutive frame ranges,
 * and the positions of its part placeholders. A definition is built per name. The second
 * constructor then makes a per-use copy that shares the definition's label and part collections
 * and adds a type, a frame range and a scale. getBlankSprite provides a cached blank sprite sized
 * to the frame for each label and scale.
 */
using UnityEngine;
using System.Collections.Generic;

public class GenericAnimationData
{
	public string name;
	public bool known;
	public string type;
	public float width = 65f;
	public float height = 65f;
	public int total_frames = 0;
	public int first_frame = -1;
	public int last_frame = -1;
	public float extra_scale = 1f;
	public List<string> labels = new List<string>();
	public Dictionary<string, int> label_start = new Dictionary<string, int>();
	public Dictionary<string, int> label_frames = new Dictionary<string, int>();
	public Dictionary<string, Vector2> parts = new Dictionary<string, Vector2>();

	private static Dictionary<string, Sprite> blank_sprites = new Dictionary<string, Sprite>();
	private static Texture2D blank_texture;

	public GenericAnimationData(string _name, bool _known)
	{
		name = _name;
		known = _known;
		// Unknown animations start with one frame so there is always a frame to show. Known ones
		// count up from 0 as labels are added.
		total_frames = _known ? 0 : 1;
	}

	/// <summary>
	/// The label and part collections are shared by reference, so adding a label through a copy
	/// also changes the definition and every other copy.
	/// </summary>
	public GenericAnimationData(GenericAnimationData _definition, string _type, int _first_frame, int _last_frame, float _extra_scale)
	{
		name = _definition.name;
		known = _definition.known;
		width = _definition.width;
		height = _definition.height;
		total_frames = _definition.total_frames;
		labels = _definition.labels;
		label_start = _definition.label_start;
		label_frames = _definition.label_frames;
		parts = _definition.parts;
		type = _type;
		first_frame = _first_frame;
		last_frame = _last_frame;
		extra_scale = _extra_scale > 0f ? _extra_scale : 1f;
	}

	/// <summary>
	/// Labels take consecutive ranges in the order they are added. Adding "idle" with 10 frames and
	/// then "walk" with 5 gives starts of 0 and 10 and a total of 15. A repeated label is ignored,
	/// and a count below 1 becomes 1.
	/// </summary>
	public void addLabel(string _label, int _frames)
	{
		if (label_frames.ContainsKey(_label))
			return;
		if (_frames < 1)
			_frames = 1;
		labels.Add(_label);
		label_start[_label] = total_frames;
		label_frames[_label] = _frames;
		total_frames += _frames;
	}

	/// <summary>
	/// Returns the last label whose start is at or before the frame, so with the ranges above frame
	/// 12 gives "walk". A frame before the first label gives null.
	/// </summary>
	public string labelAtFrame(int _frame)
	{
		for (int i = labels.Count - 1; i >= 0; i--)
		{
			if (_frame >= label_start[labels[i]])
				return labels[i];
		}
		return null;
	}

	public GenericAnimationSprite newSprite()
	{
		GenericAnimationSprite spr = new GenericAnimationSprite(name);
		spr.setAnimationData(this);
		return spr;
	}

	/// <summary>
	/// The key includes the scale so that each scale gets its own sprite. A cached sprite that
	/// Unity has destroyed fails the truth test and is rebuilt. The pixels-per-unit value of
	/// 100/extra_scale makes a 65-wide frame at scale 2 span 1.3 units.
	/// </summary>
	public Sprite getBlankSprite(string _label)
	{
		string sprite_name = _label == null ? name : name + ":" + _label;
		string key = sprite_name + "@" + extra_scale;
		Sprite spr;
		if (blank_sprites.TryGetValue(key, out spr) && spr)
			return spr;
		if (blank_texture == null)
		{
			blank_texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
			blank_texture.SetPixel(0, 0, Color.white);
			blank_texture.Apply();
		}
		spr = Sprite.Create(blank_texture, new Rect(0, 0, Mathf.Max(1f, width), Mathf.Max(1f, height)), new Vector2(0, 1), 100f / extra_scale);
		spr.name = sprite_name;
		blank_sprites[key] = spr;
		return spr;
	}
}
