/// <summary>
/// Behavior with no overrides, so it adds nothing to its object.
/// </summary>
public class Noop : Behavior {
    public Noop ()
    {
    }
}
