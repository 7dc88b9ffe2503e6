/// <summary>
/// Interacting with the object opens the credits scene.
/// </summary>
public class ViewCredits : Behavior
{
	public ViewCredits()
	{
	}

	public override void interact(DORLERIO_GameObject _gobject)
	{
        Scenes.showCredits(false);
	}
}
