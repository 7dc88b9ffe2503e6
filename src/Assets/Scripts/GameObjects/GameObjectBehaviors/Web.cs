/// <summary>
/// When the behaviour is created, sets its object's priority to 1.
/// </summary>
public class Web : Behavior
{
	public Web()
	{
	}

	public override void behaviourCreated(DORLERIO_GameObject _gobject)
	{
		_gobject.priority = 1;
	}
}
