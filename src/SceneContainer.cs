/// <summary>
/// Pairs an animated scene sprite with a final scale value.
/// </summary>
public class SceneContainer
{
	public GenericAnimationSprite scene_sprite;
	public float final_scale;

	public SceneContainer(GenericAnimationSprite _scene_sprite, float _final_scale)
	{
		scene_sprite = _scene_sprite;
		final_scale = _final_scale;
	}
}
