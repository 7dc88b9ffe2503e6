/*
 * Builds Unity sprites on demand from atlas textures whose frames are listed in text assets under
 * the Resources folder "Atlas Text", caching textures and sprites by name. init parses those lists
 * once, and GetSprite loads an atlas texture on first use, cuts the frame out and caches the
 * sprite. RegisterSprite and DeregisterSprite keep a reference count per sprite. The last
 * deregistration destroys the sprite and removes it from the name cache, so the next GetSprite
 * creates it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct AtlasObject
{
	public readonly Rect frame;
	public readonly string atlas_name;

	public AtlasObject(string _atlas_name, Rect _frame)
	{
		frame = _frame;
		atlas_name = _atlas_name;
	}
}

public class SpriteLoader {
	private static Dictionary<string, AtlasObject> sprite_atlases = null;
	private static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Counts GetSprite requests per atlas name, including cached hits.
	/// </summary>
	private static Dictionary<string, int> count = new Dictionary<string, int>();
	private static Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
	private static Dictionary<Sprite, int> registered_sprites = new Dictionary<Sprite, int>();
	private static Sprite pixel_sprite = null;

	public static void init()
	{
		// Parse every Unity sprite atlas
		if (sprite_atlases != null)
			return;

		sprite_atlases = new Dictionary<string, AtlasObject>();

		var atlases = Resources.LoadAll<TextAsset>("Atlas Text");
		// Rect is a value type, so each AtlasObject gets its own copy of this reused frame.
		Rect frame = new Rect();
		for (int i = 0; i < atlases.Length; ++i)
		{
			string[] exported_atlas = atlases[i].text.Split('\n');

			// Each record is five lines: the sprite name, then x, y, width and height in pixels.
			// The Length - 1 bound allows for a trailing piece after the final newline.
			for (int j = 0; j < exported_atlas.Length - 1; j += 5)
			{
				frame.x = Convert.ToInt32(exported_atlas[j + 1]);
				frame.y = Convert.ToInt32(exported_atlas[j + 2]);
				frame.width = Convert.ToInt32(exported_atlas[j + 3]);
				frame.height = Convert.ToInt32(exported_atlas[j + 4]);
				sprite_atlases[exported_atlas[j]] = new AtlasObject(atlases[i].name, frame);
			}
			Resources.UnloadAsset(atlases[i]);
		}
	}

	public static Sprite GetSprite(Sprite sprite)
	{
		RegisterSprite(sprite);
		return sprite;
	}

	public static Sprite GetSprite(string name)
	{
		// The touch sprite is not in an atlas; it is cloned once from Main's white_box and cached
		// under this fixed name.
		if (name == "sc_touch_sprite")
		{
			if (!sprites.ContainsKey("sc_touch_sprite"))
			{
				sprites["sc_touch_sprite"] = UnityEngine.Object.Instantiate(Main.main_instance.white_box);
			}
			RegisterSprite(sprites["sc_touch_sprite"]);
			return sprites["sc_touch_sprite"];
		}

		if (!sprite_atlases.ContainsKey(name)) {
			Main.error("Could not find sprite " + name + ".");
			return null;
		}

		if (sprites.ContainsKey(name))
		{
			RegisterSprite(sprites[name]);
			count[sprite_atlases[name].atlas_name]++;
			return sprites[name];
		}

		AtlasObject atlas = sprite_atlases[name];
		if (!textures.ContainsKey(atlas.atlas_name))
		{
			textures[atlas.atlas_name] = AssetLoader.LoadSprite(atlas.atlas_name);
		}

		Rect frame = atlas.frame;
		// Atlas y counts from the top and texture y from the bottom, so it is flipped; with
		// texture height 1024, y 100 and height 50, the result is 874.
		frame.y = textures[atlas.atlas_name].height - frame.y - frame.height;
		// Pivot (0,1) is the top-left corner, and 100 pixels make one world unit.
		sprites[name] = Sprite.Create(textures[atlas.atlas_name], frame, new Vector2(0, 1), 100);

		if (!count.ContainsKey(atlas.atlas_name)) {
			count[atlas.atlas_name] = 0;
		}

		count[atlas.atlas_name]++;

		RegisterSprite(sprites[name]);
		return sprites[name];
	}

	static string GetNameFromSprite(Sprite sprite)
	{
		string res = string.Empty;

		// Linear search of the cache; a sprite not made by GetSprite(string) yields an empty
		// string.
		foreach (var key in sprites.Keys) { 
			if (sprites[key] == sprite)
			{
				res = key;
				break;
			}
		}

		return res;
	}

	public static void RegisterSprite(Sprite s)
	{
		if (s == null)
		{
			return;
		}

		if (registered_sprites.ContainsKey(s))
		{
			registered_sprites[s]++;
		}
		else
		{
			registered_sprites[s] = 1;
		}
	}

	public static void DeregisterSprite(Sprite s)
	{
		if (s == null || !registered_sprites.ContainsKey(s))
		{
			return;
		}

		registered_sprites[s]--;

		if (registered_sprites[s] == 0)
		{
			string name = GetNameFromSprite(s);
			registered_sprites.Remove(s);
			// The sprite is destroyed even when it has no name in the cache, such as one passed to
			// GetSprite(Sprite).
			UnityEngine.Object.DestroyImmediate(s, true);

	     	if (string.IsNullOrEmpty(name)) {
				return;
			}

			sprites.Remove(name);
		}
	}
}
