/*
 * Plays animations described by a GenericAnimationData by switching a child "frame" sprite to the
 * blank sprite of the label the current frame falls in. Part placeholders are child sprites placed
 * at the data's positions. playAnimation picks a frame range and registers onEnterFrame with Main.
 * Each tick turns elapsed time into whole frames at the game's FPS. advanceFrame then steps
 * through the range and waits delay_before_next frames between loops. loopEnded either restarts
 * the range or, once num_loops loops are done, stops and calls the done callback. stopAnimation,
 * setFrame and dispose unregister the tick.
 */
using UnityEngine;
using System.Collections.Generic;

public class GenericAnimationSprite : GFXSprite
{
	public delegate void AnimationDelegate();

	public class AnimationObject
	{
		public string name;
		public int total_frames;

		public AnimationObject(string _name, int _total_frames)
		{
			name = _name;
			total_frames = _total_frames;
		}
	}

	public string current_animation_name = null;
	public bool is_animation_done = false;
	public bool force_dont_remove_from_stage = false;

	private GenericAnimationData data;
	private GameObject frame_object;
	private SpriteRenderer frame_renderer;
	/// <summary>
	/// The label of the sprite now shown, with an empty string for none, so that showFrame only
	/// swaps the sprite when the label changes.
	/// </summary>
	private string shown_label_key;
	private string smoothing_mode;
	/// <summary>
	/// Holders are the placeholder child sprites, kept for the life of this sprite. parts maps each
	/// placeholder to the sprite currently put inside its holder.
	/// </summary>
	private Dictionary<string, GFXSprite> part_holders = new Dictionary<string, GFXSprite>();
	private Dictionary<string, GFXSprite> parts = new Dictionary<string, GFXSprite>();

	private bool playing = false;
	private bool registered = false;
	/// <summary>
	/// Raised on every playAnimation. This lets onEnterFrame stop catching up frames when a done
	/// callback starts a new animation partway through a tick.
	/// </summary>
	private int play_id = 0;
	private int current_frame = 0;
	private int anim_start = 0;
	private int anim_frames = 1;
	private int frame_in_anim = 0;
	private int num_loops = 0;
	private int loops_done = 0;
	private int delay_before_next = 0;
	private int delay_left = 0;
	/// <summary>
	/// Fraction of a frame carried over between ticks.
	/// </summary>
	private float frame_time = 0f;
	private AnimationDelegate animation_done;
	private CallbacksList.CallbackDelegate frame_callback;

	public GenericAnimationSprite(string _name) : base(_name)
	{
		GFXSprite frame_sprite = new GFXSprite("frame");
		addChild(frame_sprite, false);
		frame_object = frame_sprite.gameObject;
		frame_renderer = frame_sprite.GetRenderer();
	}

	/// <summary>
	/// first_frame counts from 1, so the frame shown is first_frame-1. Holders for every part are
	/// made here so they sit at their positions before any replacePart.
	/// </summary>
	public void setAnimationData(GenericAnimationData _data)
	{
		data = _data;
		foreach (string _placeholder in data.parts.Keys)
			getHolder(_placeholder);
		if (data.first_frame > 0)
			showFrame(data.first_frame - 1, null);
		else
			showFrame(0, null);
	}

	public override SpriteRenderer GetRenderer(bool create = true)
	{
		return frame_renderer;
	}

	/// <summary>
	/// Showing the sprite copies the current alpha back onto the frame renderer's colour.
	/// </summary>
	public override bool visible
	{
		set
		{
			base.visible = value;
			if (value && frame_renderer != null)
			{
				Color c = frame_renderer.color;
				c.a = alpha;
				frame_renderer.color = c;
			}
		}
		get
		{
			return base.visible;
		}
	}

	private int totalFrames()
	{
		return data == null ? 1 : data.total_frames;
	}

	/// <summary>
	/// Clamps the frame into range: with 15 frames, 20 becomes 14 and -3 becomes 0. Without data
	/// only the frame number changes.
	/// </summary>
	private void showFrame(int _frame, string _label)
	{
		current_frame = Mathf.Max(0, Mathf.Min(_frame, totalFrames() - 1));
		if (data == null || frame_renderer == null)
			return;
		if (_label == null)
			_label = data.labelAtFrame(current_frame);
		string key = _label == null ? string.Empty : _label;
		if (key == shown_label_key)
			return;
		shown_label_key = key;
		frame_renderer.sprite = data.getBlankSprite(_label);
	}

	/// <summary>
	/// A null name plays every frame from 0. A name that is not a label is reported once (for known
	/// data or when there is no data) and plays one frame from frame 0, shown under that name. The
	/// offset is clamped into the range, so 7 on a 5-frame label starts at frame 4. register adds
	/// the tick only once.
	/// </summary>
	public void playAnimation(string _name = null, int _num_loops = 0, int _offset = 0, int _delay_before_next = 0, AnimationDelegate _animation_done = null)
	{
		if (obj == null)
			return;
		int start = 0;
		int frames = totalFrames();
		string shown = _name;
		if (_name != null)
		{
			if (data != null && data.label_frames.ContainsKey(_name))
			{
				start = data.label_start[_name];
				frames = data.label_frames[_name];
			}
			else
			{
				string anim_name = data == null ? name : data.name;
				if (data == null || data.known)
					ScaleformAnimationCommon.reportOnce(anim_name + ":" + _name, "playAnimation(): missing animation '" + _name + "' in '" + anim_name + "'");
				frames = 1;
			}
		}
		current_animation_name = _name;
		is_animation_done = false;
		playing = true;
		play_id++;
		frame_time = 0f;
		num_loops = _num_loops;
		loops_done = 0;
		delay_before_next = Mathf.Max(0, _delay_before_next);
		delay_left = 0;
		animation_done = _animation_done;
		anim_start = start;
		anim_frames = Mathf.Max(1, frames);
		frame_in_anim = Mathf.Max(0, Mathf.Min(_offset, anim_frames - 1));
		showFrame(anim_start + frame_in_anim, shown);
		register();
	}

	/// <summary>
	/// Picks one of the variations through Funcs.randomNumber. With none, it plays the name as
	/// given, which is reported as missing.
	/// </summary>
	public void playVariations(string _name, int _num_loops = 0, int _offset = 0, int _delay_before_next = 0, AnimationDelegate _animation_done = null)
	{
		List<string> variations = getVariations(_name);
		if (variations.Count > 0)
			_name = variations[Funcs.randomNumber(0, variations.Count - 1)];
		playAnimation(_name, _num_loops, _offset, _delay_before_next, _animation_done);
	}

	/// <summary>
	/// Collects the exact label and every label that is the name followed only by digits. For
	/// "idle" with the labels idle, idle1, idle2 and idleA, this returns idle, idle1 and idle2.
	/// </summary>
	public List<string> getVariations(string _name)
	{
		List<string> result = new List<string>();
		if (data == null || _name == null)
			return result;
		if (data.label_frames.ContainsKey(_name))
			result.Add(_name);
		foreach (string label in data.labels)
		{
			if (label.Length > _name.Length && label.StartsWith(_name) && isNumber(label.Substring(_name.Length)))
				result.Add(label);
		}
		return result;
	}

	private static bool isNumber(string _s)
	{
		foreach (char c in _s)
		{
			if (c < '0' || c > '9')
				return false;
		}
		return true;
	}

	public bool hasVariation(string _name)
	{
		return getVariations(_name).Count > 0;
	}

	public bool isAnimation(string _name)
	{
		return data != null && _name != null && data.label_frames.ContainsKey(_name);
	}

	public string getCurrentAnimation()
	{
		return current_animation_name;
	}

	/// <summary>
	/// An unknown or null name gives 0 frames.
	/// </summary>
	public AnimationObject getAnimationObject(string _name)
	{
		int frames = 0;
		if (data != null && _name != null)
			data.label_frames.TryGetValue(_name, out frames);
		return new AnimationObject(_name, frames);
	}

	public void stopAnimation()
	{
		playing = false;
		animation_done = null;
		unregister();
	}

	/// <summary>
	/// The frame counts from 1, and setting one stops any playback.
	/// </summary>
	public void setFrame(int _frame)
	{
		stopAnimation();
		showFrame(_frame - 1, null);
	}

	/// <summary>
	/// The old part is disposed only when it differs from the new one and is still a child of the
	/// holder. A null part hides the holder.
	/// </summary>
	public void replacePart(string _placeholder, GFXSprite _part)
	{
		GFXSprite holder = getHolder(_placeholder);
		if (holder == null)
			return;
		GFXSprite old;
		if (parts.TryGetValue(_placeholder, out old) && old != null && old != _part && holder.getChildIndex(old) != -1)
			old.dispose();
		parts.Remove(_placeholder);
		if (_part == null)
		{
			holder.visible = false;
			return;
		}
		holder.visible = true;
		holder.addChild(_part);
		parts[_placeholder] = _part;
	}

	/// <summary>
	/// Falls back to the holder itself, creating it when needed.
	/// </summary>
	public GFXSprite getPart(string _name)
	{
		GFXSprite part;
		if (parts.TryGetValue(_name, out part) && part != null)
			return part;
		return getHolder(_name);
	}

	/// <summary>
	/// Data positions are divided by 100, scaled, and have y negated. (50, 20) at scale 2 puts the
	/// holder at x 1, y -0.4. An unknown placeholder is reported once for known data, then placed
	/// at the origin and cached like any other.
	/// </summary>
	private GFXSprite getHolder(string _placeholder)
	{
		if (obj == null || _placeholder == null)
			return null;
		GFXSprite holder;
		if (part_holders.TryGetValue(_placeholder, out holder))
			return holder;
		Vector2 pos = Vector2.zero;
		if (data == null || !data.parts.TryGetValue(_placeholder, out pos))
		{
			if (data != null && data.known)
				ScaleformAnimationCommon.reportOnce(data.name + "#" + _placeholder, "replacePart(): missing placeholder '" + _placeholder + "' in '" + data.name + "'");
			pos = Vector2.zero;
		}
		float scale = data == null ? 1f : data.extra_scale;
		holder = new GFXSprite(_placeholder);
		holder.GetRenderer();
		addChild(holder);
		holder.x = pos.x * scale / 100f;
		holder.y = -pos.y * scale / 100f;
		part_holders[_placeholder] = holder;
		return holder;
	}

	public float getRegisteringX()
	{
		return frame_object == null ? 0f : frame_object.transform.localPosition.x;
	}

	public float getRegisteringY()
	{
		return frame_object == null ? 0f : frame_object.transform.localPosition.y;
	}

	public void resetRegistering()
	{
		if (frame_object != null)
			frame_object.transform.localPosition = Vector3.zero;
	}

	public void setSmoothing(string _mode)
	{
		smoothing_mode = _mode;
	}

	private void register()
	{
		if (registered)
			return;
		if (frame_callback == null)
			frame_callback = onEnterFrame;
		Main.addEnterFrameEvent(this, frame_callback);
		registered = true;
	}

	private void unregister()
	{
		if (!registered)
			return;
		Main.removeEnterFrameEvent(this, frame_callback);
		registered = false;
	}

	/// <summary>
	/// The "!obj" check catches a game object that Unity has destroyed. With an FPS of 30 and a 0.1
	/// s frame, frame_time gains 3 and three frames advance.
	/// </summary>
	private void onEnterFrame()
	{
		if (!playing || obj == null || !obj)
		{
			playing = false;
			unregister();
			return;
		}
		float fps = (Main.main_instance != null && Main.main_instance.FPS > 0f) ? Main.main_instance.FPS : 24f;
		frame_time += fps * Time.deltaTime;
		int id = play_id;
		while (frame_time >= 1f && playing && id == play_id)
		{
			frame_time -= 1f;
			advanceFrame();
		}
	}

	/// <summary>
	/// Once the last frame is reached with delay_before_next 2, that frame stays for two more ticks
	/// before loopEnded runs. With no delay, loopEnded runs on the same tick.
	/// </summary>
	private void advanceFrame()
	{
		if (delay_left > 0)
		{
			delay_left--;
			if (delay_left == 0)
				loopEnded();
			return;
		}
		if (frame_in_anim + 1 < anim_frames)
		{
			frame_in_anim++;
			showFrame(anim_start + frame_in_anim, current_animation_name);
			return;
		}
		loops_done++;
		if (delay_before_next > 0)
		{
			delay_left = delay_before_next;
			return;
		}
		loopEnded();
	}

	/// <summary>
	/// A num_loops of 0 or less loops forever. The callback is cleared before it is called, so a
	/// callback that starts a new animation keeps its own callback.
	/// </summary>
	private void loopEnded()
	{
		if (num_loops > 0 && loops_done >= num_loops)
		{
			playing = false;
			is_animation_done = true;
			unregister();
			AnimationDelegate done = animation_done;
			animation_done = null;
			if (done != null)
				done();
			return;
		}
		frame_in_anim = 0;
		showFrame(anim_start, current_animation_name);
	}

	/// <summary>
	/// Stopping first removes the tick before the children and renderer are dropped.
	/// </summary>
	public override void dispose()
	{
		stopAnimation();
		part_holders.Clear();
		parts.Clear();
		frame_renderer = null;
		frame_object = null;
		base.dispose();
	}
}
