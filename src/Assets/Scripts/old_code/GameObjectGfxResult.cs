/// <summary>
/// Holds one animated sprite plus two JSON objects, named extra parts and object types.
/// </summary>
public class GameObjectGfxResult
{
	public GenericAnimationSprite animated_sprite;
	public JSONObject extra_parts;
	public JSONObject object_types;
}
