/*
 * Reads player 0's input through Rewired once per frame and routes it in a fixed order: an
 * input-ignore countdown first, then an open menu or leaderboard, then global buttons (drop,
 * Escape, skip, options, cheat, book of secrets), and last hero movement in executeNextKey.
 * Movement is gated by static flags on other classes (NPC, Doctor, Mayor, MoveDrop, Game_UI) and
 * by the menu layer's child count. While any of these is active, a walking or bumping hero is set
 * back to idle. init supplies the Game whose hero and UI the input drives.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

public class Game_Controls : MonoBehaviour
{
	public delegate void Handler();

	public int key_buffer_wait;
	public List<ControlAction> key_buffer = new List<ControlAction>();
	public ControlAction key_pressed;
	public static bool ignore_menu_movement = false;
	/// <summary>
	/// Compared against Time.realtimeSinceStartup, so it holds a real-time moment in seconds before
	/// which an option-less hint box cannot be dismissed.
	/// </summary>
	public static float hint_box_wait = 0f;
	private SimpleMenu current_menu;
	public Game game;
	public Board board;
	private float key_delay = 41.666668f;
	public float key_pressed_time;
	public float key_dif_time_1;
	public float key_dif_time_2;
	public float key_dif_time_3;
	public float default_animation_speed = 1f;
	public float animation_speed = 1f;
	public const KeyCode SKIP_KEY_CODE = KeyCode.Space;
	public const KeyCode OPTIONS_KEY_CODE = KeyCode.X;
	public const KeyCode BOOK_OF_SECRETS_KEY_CODE = KeyCode.Z;
	public static Vector2 normalized_input = Vector2.zero;
	private bool touch_handler_inited;
	private bool ignore_input;
	public bool ignore_movement_input;
	/// <summary>
	/// Frame countdown set by acceptInput; while above zero, frames are swallowed, and input
	/// resumes when it reaches zero.
	/// </summary>
	public int wait_frames_before_accepting_input_again;
	private List<KeyCode> pressed_stack = new List<KeyCode>();
	public static float _move_deadtime = 0f;
	public static float _drop_length = 0f;
	/// <summary>
	/// False at the start of each executeNextKey call and true only once that call reaches the
	/// movement step.
	/// </summary>
	public static bool _could_move;
	public LeaderboardMenuCtrls leaderboard_menu;
	/// <summary>
	/// Called on the skip button, and also on Escape when an overlay such as a dialogue or cut
	/// scene is on screen.
	/// </summary>
	public Game_Controls.Handler skip_handler;
	public Game_Controls.Handler button_handler;
	public static bool stop_touch_counting = true;
	public static bool menu_tap_recorded = false;
	public static float menu_tap_throttle = 0f;

	public void init (Game _game, Board _board)
	{
		game = _game;
		board = _board;
	}

	public void resetKeyboardBuffer (bool leaveDirectionsAlone = false)
	{
	}

	public bool isDirectionKey (ControlAction code)
	{
		return code == ControlAction.left || code == ControlAction.right || code == ControlAction.up || code == ControlAction.down;
	}

	public void setCurrentMenu (SimpleMenu _menu)
	{
		current_menu = _menu;
	}

	public SimpleMenu getCurrentMenu ()
	{
		return current_menu;
	}

	public void ignoreInput ()
	{
		ignore_input = true;
	}

	/// <summary>
	/// A positive _wait does not clear ignore_input at once. For example, ignoreInput then
	/// acceptInput(3) swallows three more frames: the count drops 3→2→1→0, the third frame clears
	/// the flag, and the fourth frame is processed.
	/// </summary>
	public void acceptInput (int _wait = 0)
	{
		if (_wait <= 0) {
			ignore_input = false;
		} else {
			wait_frames_before_accepting_input_again = _wait;
		}
	}

	public void destroy ()
	{
	}

	public void Update ()
	{
		checkKeys ();
	}

	protected void checkKeys ()
	{
		if (ignore_input) {
			// Pre-decrement, so the frame on which the count hits zero is still swallowed.
			if (wait_frames_before_accepting_input_again > 0 && (--wait_frames_before_accepting_input_again) <= 0) {
				ignore_input = false;
			}
			resetKeyboardBuffer (false);
			return;
		}
		int num = Funcs.getTimer ();
		float num2 = (float)num - key_pressed_time;
		Rewired.Player player = ReInput.players.GetPlayer (0);
		// Puts a walking hero to idle but does not return, so the book-of-secrets close and menu
		// handling below still run this frame.
		if (this.current_menu != null || this.leaderboard_menu != null || (this.game.the_ui != null && this.game.the_ui.isBoostInfo ()) || NPC.interacting || Doctor.interacting || Mayor.interacting || Main.getMain ().layer_menu.numChildren > 0 || MoveDrop.interacting || Game_UI.doingLightTogether) {
			this.resetAnimationSpeed ();
			this.resetKeyboardBuffer (false);
			if (this.game.hero.isWalkAnimation () || this.game.hero.isBumpAnimation ()) {
				this.game.hero.setIdleAnimation (-1, string.Empty);
			}
		}
		// Closing an open book consumes the whole frame, so the same press cannot reopen it
		// further down.
		if (player.GetButtonDown ("secrets") && Main.book_of_secrets.isOpen ()) {
			Main.book_of_secrets.closeWithSound ();
			this.resetKeyboardBuffer (false);
			return;
		}
		if (current_menu != null) {
			// A menu with no options acts as a hint box: any button or any stick movement closes
			// it once hint_box_wait has passed.
			if (current_menu.numOptions () == 0
				&& (player.GetAnyButtonDown () 
				|| player.GetAxis("Move Horizontal") != 0
				|| player.GetAxis("Move Vertical") != 0)
				&& Time.realtimeSinceStartup >= hint_box_wait) {

				this.current_menu.close ();
				return;
			}
			// Escape closes the menu except while teleport teaching is in state 2. The select
			// check below still runs on the same frame.
			if (Input.GetKeyDown (KeyCode.Escape) && Main.teleport_teach_state != 2) {
				this.current_menu.close ();
			}

			if (player.GetButtonDown ("switch_and_select")) {
				this.current_menu.select ();
				return;
			}
			return;
		}
		// Reached only when no menu is open, so the menu tap state is cleared for the next menu.
		menu_tap_recorded = false;
		menu_tap_throttle = 0f;
		if (leaderboard_menu != null) {
			Debug.Log (leaderboard_menu + " is not null, right?");
			if (player.GetButtonDown ("interact")) {
				leaderboard_menu.select ();
				return;
			} else if (player.GetAxis ("Move Vertical") > 0) {
				leaderboard_menu.moveUp ();
			} else if (player.GetAxis ("Move Vertical") < 0) {
				leaderboard_menu.moveDown ();
			} else if (player.GetButtonDown ("close") || player.GetButton ("secrets")) {
				leaderboard_menu.escapePressed ();
				return;
			}
			return;
		}
		if (player.GetButtonDown ("drop")) {
			this.game.hero.dropCarriedItemsWithoutThrowing ();
		}

		if (Input.GetKeyDown (KeyCode.Escape) && Main.game != null && Main.game.the_ui != null) {
			// The quit prompt appears only when none of these named overlay objects exists;
			// otherwise Escape acts as skip.
			if (GameObject.Find ("UI Help Box") == null 
				&& GameObject.Find ("UI Dialogue") == null 
				&& GameObject.Find ("Cut Scene Container") == null 
				&& GameObject.Find ("UI Boost Info") == null 
				&& GameObject.Find ("UI Trophy Info") == null 
				&& GameObject.Find ("UI White Layer") == null 
				&& GameObject.Find ("Do Light Together") == null) {

				// Native alert dialog: yes quits the application, while no and dismissal do
				// nothing.
				DeadMosquito.AndroidGoodies.AGAlertDialog.ShowMessageDialog(
					Assets.translator.translate("exit_game") + "?", "",
					Assets.translator.translate("quit_game_yes"), delegate()
					{
						Application.Quit();
					},
					Assets.translator.translate("quit_game_no"), delegate()
					{
						
					},
					delegate()
					{

					},
					DeadMosquito.AndroidGoodies.AGDialogTheme.Dark
				);

			} else if (skip_handler != null) {
				skip_handler ();
			}
		}
		if (player.GetButtonDown ("skip")) {
			if (skip_handler != null) {
				skip_handler ();
			}
			if (button_handler != null) {
				button_handler ();
			}
		}

		// Any active menu, dialog or interaction stops processing here, so option, cheat, book and
		// movement input are ignored for the frame.
		if (current_menu != null || leaderboard_menu != null
		    || (game.the_ui != null && game.the_ui.isBoostInfo ()) 
		    || NPC.interacting || Doctor.interacting || Mayor.interacting || Main.getMain ().layer_menu.numChildren > 0
		    || MoveDrop.interacting || Game_UI.doingLightTogether) {
			resetAnimationSpeed ();
			resetKeyboardBuffer ();
			if (game.hero.isWalkAnimation () || game.hero.isBumpAnimation ()) {
				game.hero.setIdleAnimation ();
			}
			return;
		}
		if (NPC.interacting || Doctor.interacting || Mayor.interacting) {
			return;
		}
		if (player.GetButtonDown ("option") 
			&& current_menu == null) {
			Main.main_instance.createOptionsMenu ();
		}
		if (player.GetButtonDown ("cheat") 
			&& current_menu == null) {
			Main.main_instance.createCheatMenu ();
		}
		// The book opens only once its UI graphics exist.
		if (player.GetButtonDown ("secrets") && game.the_ui.ui_book_gfx != null) {
			game.the_ui.showBookOfSecrets ();
			resetKeyboardBuffer ();
		}
		if (Main.teaching_book_of_secrets) {
			resetKeyboardBuffer ();
			return;
		}
		if (this.ignore_movement_input) {
			resetKeyboardBuffer ();
			return;
		}
		// Animation speed is restored and the press time stamped before movement is handled.
		animation_speed = default_animation_speed;
		key_pressed_time = num;
		executeNextKey ();
	}

	public void resetAnimationSpeed ()
	{
		animation_speed = default_animation_speed;
	}

	public void executeNextKey ()
	{
		// Cleared first so that other code reading it sees false on every frame that returns
		// early.
		_could_move = false;
		// The same countdown as in checkKeys, applied here when ignore_input was never set.
		if (this.wait_frames_before_accepting_input_again > 0) {
			this.resetAnimationSpeed ();
			if ((--this.wait_frames_before_accepting_input_again) <= 0) {
				this.ignore_input = false;
			}
			this.resetKeyboardBuffer (false);
			return;
		}
		if (((this.current_menu != null || this.leaderboard_menu != null) 
			|| (this.game.the_ui != null 
				&& this.game.the_ui.isBoostInfo ()) 
			|| NPC.interacting || Doctor.interacting 
			|| Mayor.interacting 
			|| Main.getMain ().layer_menu.numChildren > 0 
			|| MoveDrop.interacting 
			|| Game_UI.doingLightTogether)) {

			this.resetAnimationSpeed ();
			this.resetKeyboardBuffer (false);
			if (this.game.hero.isWalkAnimation () || this.game.hero.isBumpAnimation ()) {
				this.game.hero.setIdleAnimation ();
			}
		} else {
			if (this.key_buffer_wait != 0) {
				this.key_buffer_wait--;
			}
			if (this.game == null || this.game.hero == null) {
				return;
			}

			// The menu button is hidden whenever the hero can act.
			Main.TurnOnMenuButton(false);

			// New movement and grabs wait until the game reports that no animations are pending.
			if (!this.game.waitingForAnimations ()) {
				Rewired.Player player = ReInput.players.GetPlayer (0);
				_could_move = true;
				float num = 0f;
				float num2 = 0f;
				if (player.GetAxis ("Move Horizontal") < 0 || player.GetAxis ("Move Horizontal") > 0) {
					num = Mathf.Abs (player.GetAxis ("Move Horizontal"));
				}
				if (player.GetAxis ("Move Vertical") < 0 || player.GetAxis ("Move Vertical") > 0) {
					num2 = Mathf.Abs (player.GetAxis ("Move Vertical"));
				}
				bool flag = true;
				// Lowered by 0.03 per call and clamped at 0. Movement below happens only when it
				// is exactly 0, so any positive value blocks it for a number of calls.
				Game_Controls._move_deadtime -= 0.03f;
				if (Game_Controls._move_deadtime < 0f) {
					Game_Controls._move_deadtime = 0f;
				}

				// The grab is handled before movement, so one frame can both grab and step.
				if (player.GetButtonDown ("interact")) {
					this.animation_speed = default_animation_speed;
					this.game.hero.grab ();
				}
				if (flag && Game_Controls._move_deadtime == 0f) {
					// Only the dominant axis moves the hero. For example, horizontal 0.4 and
					// vertical -0.7 give "down". A tie such as 0.5 and 0.5 goes to the horizontal
					// branch.
					if (num2 > num) {
						if (player.GetAxis ("Move Vertical") > 0) {
							this.game.hero.move ("up");
						}
						if (player.GetAxis ("Move Vertical") < 0) {
							this.game.hero.move ("down");
						}
					} else {
						if (player.GetAxis ("Move Horizontal") < 0) {
							this.game.hero.move ("left");
						}
						if (player.GetAxis ("Move Horizontal") > 0) {
							this.game.hero.move ("right");
						}
					}
				}
				if (this.game != null) {
					// If the move started no new animation and the hero is still in its walk
					// animation, it is returned to idle.
					if (this.game.hero != null && !this.game.waitingForAnimations () && this.game.hero.isWalkAnimation ()) {
						this.game.hero.setIdleAnimation ();
					}
				}
			}
		}
	}
}
