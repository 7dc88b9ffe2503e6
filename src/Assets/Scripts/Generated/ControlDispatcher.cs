using UnityEngine;
using Rewired;

/// <summary>
/// Reads Rewired input for player 0 every frame and raises the direction and interact events. It
/// also tells Main which kind of controller was used last.
/// </summary>
public class ControlDispatcher : UnityEngine.MonoBehaviour
{	
    private const int PLAYER_ID = 0; 
    private Rewired.Player _player;

	//event related variables
	public EventDispatcher upEvent;
	public EventDispatcher downEvent;
	public EventDispatcher rightEvent;	
	public EventDispatcher leftEvent;
	public EventDispatcher spaceEvent;
	public EventDispatcher optionEvent;	
    public EventDispatcher skipEvent;

    private void Start()
    {
        _player = ReInput.players.GetPlayer(PLAYER_ID);
    }

	void Update()
    {
        // Need to call GetPlayer here, not in Start
        _player = _player ?? ReInput.players.GetPlayer(PLAYER_ID);

        // Use it to acquire our needed inputs. The actual key bindings are now stored in the game's config,
        // So we don't need to go tweak unity controller assignments everytime want to change which key does what
		float dx = _player.GetAxis("Move Horizontal"); 
        float dy = _player.GetAxis("Move Vertical"); 		
        bool interactDown = _player.GetButtonDown("Interact");        		

        // One Interact press fires both spaceEvent and skipEvent.
        if (interactDown == true) 
        {
            if (spaceEvent != null) spaceEvent();
            if (skipEvent != null) skipEvent();
        }

        // Direction events fire on every frame the axis is non-zero, not only on press. Diagonal
        // input fires two of them.
        if (dy > 0) if (upEvent != null) upEvent();
        if (dy < 0) if (downEvent != null) downEvent();
        if (dx < 0) if (leftEvent != null) leftEvent();
        if (dx > 0) if (rightEvent != null) rightEvent();

        Rewired.Controller lastController = _player.controllers.GetLastActiveController();
        if (lastController != null)
        {
            if (lastController.type == ControllerType.Keyboard)
            {
                Main.onControllerChanged(false, "keyboard");
            }
            else if (lastController.type == ControllerType.Joystick)
            {                  
                // The pad type is inferred from the button bound to Interact. "A" reports xbox;
                // anything else reports ps.
                string joystick_button = _player.controllers.maps.GetFirstElementMapWithAction("Interact", false).elementIdentifierName;                
                if (joystick_button == "A")
                    Main.onControllerChanged(true, "xbox");
                else if (joystick_button == "X")
                    Main.onControllerChanged(true, "ps");
                else
                    Main.onControllerChanged(true, "ps");
            }
        }
    }

	/** Allows Global Manager to create all inputs as events, and invoke them on key down */
	public void CreateKeyboardEvent(EventDispatcher evt, ControlAction code)
	{		
		// Handlers are combined, so registering the same one twice calls it twice. skipEvent and
		// optionEvent are not wired here.
		if (code == ControlAction.interact) {
			spaceEvent = spaceEvent + evt; }
		if (code == ControlAction.up) {
			upEvent = upEvent + evt; }
		if (code == ControlAction.down) {
			downEvent = downEvent + evt; }
		if (code == ControlAction.left) {
			leftEvent = leftEvent + evt; }
		if (code == ControlAction.right) {
			rightEvent = rightEvent + evt; }
	}    
	public delegate void EventDispatcher();    
}
