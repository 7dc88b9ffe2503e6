/// <summary>
/// Keeps a grid of tiles with a two-cell margin on each side and places game objects on it.
/// createObjectAt builds each object through gameObjectFactory, registers it with its tile and a
/// sprite layer, and adds it to objects_list, which is re-sorted by type only when order_dirty is
/// set. Per-frame and per-turn code walks copies of that list, so objects can be added or removed
/// while it runs. Doors live in door_list and are grouped into signs and given shadows from there.
/// The floor message sprite, its fades, timed restores and tutorial prompts share the
/// temporarly_obj and changeFloorAnimation state, while the floor-message lookup maps are static
/// and shared by every board.
/// </summary>
public class Board : GFXSprite
{
	public string weather = "";

	public string terrain_type = "forest";

	/// <summary>
	/// Read through board_width; the tiles array is sized from this and _board_height once in the
	/// constructor, so they must not change afterwards.
	/// </summary>
	private int _board_width;

	private int _board_height;

	public int cell_width;

	public int cell_height;

	/// <summary>
	/// Holds the sprites of non-floor objects, their hidden part clones and the door shadows; clear
	/// empties it.
	/// </summary>
	public GFXSprite tiles_layer = GFXSprite.GetGFXSprite("Tiles Layer");

	/// <summary>
	/// Holds objects whose "floor_object" detail is set, or that were created with
	/// _force_floor_object.
	/// </summary>
	public GFXSprite floor_layer = GFXSprite.GetGFXSprite("Floor Layer");

	/// <summary>
	/// Anchor objects created by createObjectAt; hidden part clones are not added here, only to
	/// their parent's the_childs and to their tiles.
	/// </summary>
	public System.Collections.Generic.List<DORLERIO_GameObject> objects_list = new System.Collections.Generic.List<DORLERIO_GameObject>();

	/// <summary>
	/// Filled only through addDoor; createDoor does not add the door it makes.
	/// </summary>
	public System.Collections.Generic.List<Door> door_list = new System.Collections.Generic.List<Door>();

	/// <summary>
	/// Rebuilt from scratch on every updateDoorShadows call.
	/// </summary>
	private System.Collections.Generic.List<GenericAnimationSprite> door_shadows = new System.Collections.Generic.List<GenericAnimationSprite>();

	/// <summary>
	/// Entries stay null until getTileAt first asks for that cell; clear destroys them and sets
	/// them back to null.
	/// </summary>
	private Tile[,] tiles;

	private Game game;

	public string untranslated_floor_text = "";

	public GFXSprite floor_message_layer = GFXSprite.GetGFXSprite("Floor Message Layer");

	/// <summary>
	/// The sprite floorMessage places in floor_message_layer; floorMessage builds a fresh text
	/// sprite when this one has no gameObject.
	/// </summary>
	public GFXSprite floor_message;

	/// <summary>
	/// These three static maps are shared by all boards and filled together by setFloorMessage,
	/// keyed by the same id.
	/// </summary>
	protected static System.Collections.Generic.Dictionary<string, GFXSprite> floor_messages = new System.Collections.Generic.Dictionary<string, GFXSprite>();

	protected static System.Collections.Generic.Dictionary<GFXSprite, string> floor_messages_reverse = new System.Collections.Generic.Dictionary<GFXSprite, string>();

	protected static System.Collections.Generic.Dictionary<string, string> floor_messages_text = new System.Collections.Generic.Dictionary<string, string>();

	/// <summary>
	/// Set on every add or remove so sortObjectsList re-sorts only when the list changed.
	/// </summary>
	public bool order_dirty;

	/// <summary>
	/// The running fade from changeFloorText; removing its listeners stops it wherever it is.
	/// </summary>
	public ProceduralAnimationFunction changeFloorAnimation;

	/// <summary>
	/// The "graphic" child captured by the last changeFloorText, disposed at the fade midpoint or
	/// by the next change if still attached.
	/// </summary>
	public GFXSprite removing_graphic;

	public bool playingTemporarlyFloorAnimation;

	/// <summary>
	/// While a temporary text runs, holds old_text, old_x and old_y (already scaled) plus the
	/// frames countdown.
	/// </summary>
	public JSONObject temporarly_obj;

	public delegate void OnFadeoutCompleteDelegate();

	public delegate void RecursiveDoorsDelegate(int x, int y, Door _door);

	public int board_width
	{
		get
		{
			return this._board_width;
		}
	}

	public int board_height
	{
		get
		{
			return this._board_height;
		}
	}

	/// <summary>
	/// clear runs before the layers are attached; tiles are all null and floor_message is null
	/// here, so it only resets the lists.
	/// </summary>
	public Board(Game _game, int _b_width, int _b_height, int _cell_width, int _cell_height) : base("Board")
	{
		this.name = "Board";
		this.game = _game;
		this._board_width = _b_width;
		this._board_height = _b_height;
		this.cell_width = _cell_width;
		this.cell_height = _cell_height;
		// Sized to the full width and height including the margin, so every index from 0 to
		// width-1 and height-1 is valid.
		this.tiles = new Tile[this._board_width, this._board_height];
		this.clear();
		this.floor_layer.name = "board floor_layer";
		this.addChild(this.floor_layer, true);
		this.floor_message_layer.name = "board floor_message_layer";
		this.addChild(this.floor_message_layer, true);
		this.tiles_layer.name = "board tiles_layer";
		this.addChild(this.tiles_layer, true);
	}

	public JSONObject serialize()
	{
		return new JSONObject();
	}

	/// <summary>
	/// Stores the mapping in both directions so getFloorMessageId can go from a sprite back to its
	/// id; a repeated id overwrites the forward and text entries.
	/// </summary>
	public static void setFloorMessage(string id, GFXSprite floor_message, string _untranslated_text)
	{
		Board.floor_messages[id] = floor_message;
		Board.floor_messages_reverse[floor_message] = id;
		Board.floor_messages_text[id] = _untranslated_text;
	}

	public static GFXSprite getFloorMessage(string id)
	{
		if (Board.floor_messages.ContainsKey(id))
		{
			return (GFXSprite)Board.floor_messages[id];
		}
		return null;
	}

	public static string getFloorText(string id)
	{
		if (Board.floor_messages_text.ContainsKey(id))
		{
			return (string)Board.floor_messages_text[id];
		}
		return null;
	}

	/// <summary>
	/// A null sprite gives an empty id; a sprite never passed to setFloorMessage makes the
	/// dictionary indexer throw KeyNotFoundException.
	/// </summary>
	public static string getFloorMessageId(GFXSprite floor_message)
	{
		if (floor_message == null)
		{
			return "";
		}
		return (string)Board.floor_messages_reverse[floor_message];
	}

	/// <summary>
	/// clear must run first, while the layer fields are still set, so it can empty them.
	/// </summary>
	public override void destroy()
	{
		this.clear();
		this.removeChild(this.tiles_layer, true);
		this.removeChild(this.floor_layer, true);
		this.tiles_layer = null;
		this.floor_layer = null;
		this.game = null;
		this.floor_message_layer = null;
		base.destroy();
	}

	/// <summary>
	/// Empties the message layer and re-adds floor_message, first building a fresh empty 24-point
	/// text sprite in the default colour if the current one has lost its gameObject.
	/// </summary>
	public void floorMessage()
	{
		while (this.floor_message_layer.numChildren > 0)
		{
			this.floor_message_layer.removeChildAt(0, true);
		}
		if (this.floor_message == null)
		{
			return;
		}
		if (this.floor_message.gameObject == null)
		{
			// Font size scales with the screen; at scale 0.5 this gives 12.
			int size = System.Convert.ToInt32(24f * Main.getScaleX());
			string text = "";
			GFXTextField quick_text = Funcs.createQuickText(text, 0f, 0f, 250f * Main.getScaleX(), 300f * Main.getScaleY(), 0x31675Eu, size, Assets.REGULAR_BOLD_FONT, "left");
			GFXSprite simpleText = World.addSimpleText(quick_text, this);
			simpleText.x = 2.7f;
			simpleText.y = 0.6f;
			this.floor_message = simpleText;
		}
		// cell_width/100 is one cell in the units setDoorsSigns also uses, so this offsets the
		// layer by two cells; cell_width 120 gives 2.4, past the two-cell margin.
		this.floor_message_layer.x = 2f * this.cell_width / 100f;
		this.floor_message_layer.y = 2f * this.cell_height / 100f;
		this.floor_message_layer.addChild(this.floor_message, true);
	}

	/// <summary>
	/// Sets the translated text at once with no fade; it cancels any timed restore and detaches a
	/// running fade but does not touch alpha, so an interrupted fade keeps its current alpha.
	/// </summary>
	public void instantlyUpdateFloorText()
	{
		if (this.untranslated_floor_text == null || this.untranslated_floor_text == "")
		{
			return;
		}
		this.stopTemporarlyFloorAnimation();
		if (this.changeFloorAnimation != null)
		{
			this.changeFloorAnimation.removeListeners(null, false, false, false);
		}
		// Found by name, so the sprite placed in the layer must carry this name or the update
		// silently does nothing.
		GFXSprite text_sprite = this.floor_message_layer.getChildByName("World Simple Text") as GFXSprite;
		if (text_sprite == null)
		{
			return;
		}
		GFXTextField text_field = text_sprite.getChildByName("the_text") as GFXTextField;
		text_field.text = Assets.translate(this.untranslated_floor_text, null);
	}

	/// <summary>
	/// Fades the message sprite out by 0.2 alpha per tick, swaps text, colour and position while
	/// invisible, then fades back in by 0.2 per tick; from alpha 1 that is about five ticks each
	/// way. -9999 keeps the current position; other coordinates are unscaled and multiplied by the
	/// screen scale, so 2.5 at scale 2 becomes 5.
	/// </summary>
	public void changeFloorText(string _new_text, float _new_x = -9999f, float _new_y = -9999f, int _color = 0x31675E, Board.OnFadeoutCompleteDelegate _on_fadeout_complete = null)
	{
		if (World.TEST_TUTORIAL_BOARDS)
		{
			return;
		}
		// Any direct change cancels a pending temporary restore, even if the call then returns
		// early.
		this.stopTemporarlyFloorAnimation();
		GFXSprite _tf_spr = this.floor_message_layer.getChildByName("World Simple Text") as GFXSprite;
		GFXTextField _tf = _tf_spr.getChildByName("the_text") as GFXTextField;
		// Returns without fading and without calling _on_fadeout_complete when the text is already
		// shown.
		if (_new_text == _tf.text)
		{
			return;
		}
		// Detaching the old fade keeps two animations from changing the same sprite's alpha.
		if (this.changeFloorAnimation != null)
		{
			this.changeFloorAnimation.removeListeners(null, false, false, false);
		}
		if (_new_x == -9999f)
		{
			_new_x = _tf_spr.x;
		}
		else
		{
			_new_x *= Main.getScaleX();
		}
		if (_new_y == -9999f)
		{
			_new_y = _tf_spr.y;
		}
		else
		{
			_new_y *= Main.getScaleY();
		}
		int _state = 0;
		float _speed = 0.2f;
		// Off stage nothing changes: text, position and callback are all skipped.
		if (!_tf_spr.stage)
		{
			return;
		}
		// A graphic left over from an unfinished earlier fade is disposed now, before the new one
		// is captured.
		if (this.removing_graphic != null && this.removing_graphic.parent != null)
		{
			this.removing_graphic.dispose();
		}
		// Whatever child is named "graphic" now (such as the controller button tutorialAction
		// adds) belongs to the old text and is disposed when the sprite is invisible.
		GFXSprite _graphic_to_remove = _tf_spr.getChildByName("graphic") as GFXSprite;
		this.removing_graphic = _graphic_to_remove;
		this.changeFloorAnimation = new ProceduralAnimationFunction(this.game.pa_extra, _tf_spr, delegate(float _f)
		{
			if (_state == 0)
			{
				_tf_spr.alpha -= _speed;
				if (_tf_spr.alpha <= 0f)
				{
					_tf_spr.alpha = 0f;
					// The text is swapped only at alpha 0 so the change is never seen.
					_tf.text = _new_text;
					_tf.textColor = System.Convert.ToUInt32(_color);
					_state = 1;
					_tf_spr.x = _new_x;
					_tf_spr.y = _new_y;
					if (_graphic_to_remove != null)
					{
						_graphic_to_remove.dispose();
					}
					// Runs after the new text and position are set, so the callback can append to
					// or rearrange them.
					if (_on_fadeout_complete != null)
					{
						_on_fadeout_complete();
					}
				}
			}
			else
			{
				_tf_spr.alpha += _speed;
				if (_tf_spr.alpha >= 1f)
				{
					_tf_spr.alpha = 1f;
					_state = 0;
					// Removing the listeners ends the animation once alpha reaches 1.
					this.changeFloorAnimation.removeListeners(null, false, false, false);
				}
			}
		}, null, null);
	}

	/// <summary>
	/// Returns null when no child of the message layer is named "the_sprite".
	/// </summary>
	public GFXSprite getTheSprite()
	{
		return this.floor_message_layer.getChildByName("the_sprite") as GFXSprite;
	}

	/// <summary>
	/// Shows a text for _seconds, then restores the earlier text. The old text and position are
	/// saved only when no temporary text is running, so chained temporary texts restore the
	/// original message and not the intermediate one.
	/// </summary>
	public void temporarlyChangeFloorText(string _new_text, float _new_x = -9999f, float _new_y = -9999f, float _seconds = 3f, int _color = 0x31675E, Board.OnFadeoutCompleteDelegate _on_fadeout_complete = null)
	{
		if (this.floor_message_layer == null)
		{
			return;
		}
		GFXSprite text_sprite = this.floor_message_layer.getChildByName("World Simple Text") as GFXSprite;
		GFXTextField text_field = text_sprite.getChildByName("the_text") as GFXTextField;
		if (this.playingTemporarlyFloorAnimation)
		{
			this.stopTemporarlyFloorAnimation();
		}
		else
		{
			this.temporarly_obj = new JSONObject();
			this.temporarly_obj.SetField("old_text", text_field.text);
			this.temporarly_obj.SetField("old_x", text_sprite.x);
			this.temporarly_obj.SetField("old_y", text_sprite.y);
		}
		// Counted in enter-frame ticks at 30 per second, so 3 seconds gives 90; setting it on
		// every call restarts the countdown.
		this.temporarly_obj.SetField("frames", _seconds * 30f);
		this.changeFloorText(_new_text, _new_x, _new_y, _color, _on_fadeout_complete);
		// Registered after changeFloorText, because that call runs stopTemporarlyFloorAnimation,
		// which would otherwise remove this handler again.
		Main.addEnterFrameEvent(this, new CallbacksList.CallbackDelegate(this.temporarlyChangeFloorText_EnterFrame));
		this.playingTemporarlyFloorAnimation = true;
	}

	/// <summary>
	/// Decrements the countdown once per frame and, at zero, fades back to the saved text before
	/// unregistering itself.
	/// </summary>
	public void temporarlyChangeFloorText_EnterFrame()
	{
		this.temporarly_obj["frames"].n = this.temporarly_obj["frames"].n - 1f;
		if (this.temporarly_obj["frames"].f <= 0f)
		{
			if (this.temporarly_obj.HasField("old_text"))
			{
				// Saved positions are already scaled, so they are divided by the scale here
				// because changeFloorText multiplies explicit coordinates again; the restore
				// always uses the default colour 0x31675E.
				this.changeFloorText(this.temporarly_obj["old_text"].str, this.temporarly_obj["old_x"].f / Main.getScaleX(), this.temporarly_obj["old_y"].f / Main.getScaleY(), 0x31675E, null);
			}
			this.stopTemporarlyFloorAnimation();
		}
	}

	/// <summary>
	/// Does nothing unless a temporary text is running; otherwise clears the flag and unregisters
	/// the per-frame countdown.
	/// </summary>
	public void stopTemporarlyFloorAnimation()
	{
		if (!this.playingTemporarlyFloorAnimation)
		{
			return;
		}
		this.playingTemporarlyFloorAnimation = false;
		Main.removeEnterFrameEvent(this, new CallbacksList.CallbackDelegate(this.temporarlyChangeFloorText_EnterFrame));
	}

	/// <summary>
	/// In tutorial mode, picks a floor prompt from the action and the current room (room_x,
	/// room_y); any unknown action logs an error. Outside the tutorial only the drop-hint flags
	/// react, and other actions are ignored.
	/// </summary>
	public void tutorialAction(string _action)
	{
		if (this.game.game_mode == "tutorial")
		{
			switch (_action)
			{
			case "GRAB_OBJECTS":
				this.game.the_ui.hint("You picked up thing", this.game.hero, 4);
				if (this.game.room_x == 1 && this.game.room_y == 0)
				{
					// With a controller, the button graphic is added in the fade-out callback,
					// after the new text is set. Naming it "graphic" lets the next changeFloorText
					// dispose it.
					if (Main.usingController)
					{
						this.changeFloorText(Assets.translate("tutorial_launch_object_ps4_1", null), 2.5f, -3f, 0x31675E, delegate
						{
							GFXSprite button_sprite = Assets.getGenericGfx(Main.controllerButtons.actionButton);
							button_sprite.x = 1.5f;
							button_sprite.y = 0.47f;
							button_sprite.name = "graphic";
							GFXSprite theSprite = this.getTheSprite();
							theSprite.addChild(button_sprite, true);
							GFXTextField label = theSprite.getChildByName("the_text") as GFXTextField;
							// Centres the label over the button: button x 1.5, width 1 and label
							// width 3 give 1.5 + 0.5 - 1.5 = 0.5; the label then sits one text
							// height above the button.
							label.x = button_sprite.x + button_sprite.width / 2f - label.width / 2f;
							label.y = button_sprite.y - label.textHeight;
							label.text = label.text + "\n\n" + Assets.translate("tutorial_launch_object_ps4_2", null);
						});
					}
					else
					{
						this.changeFloorText(Assets.translate("tutorial_launch_object_iOS", null), 2.5f, -3.3f, 0x31675E, null);
					}
				}
				// These room checks are separate ifs, but the rooms differ, so at most one of them
				// fires per call.
				if (this.game.room_x == 1 && this.game.room_y == 2)
				{
					this.changeFloorText(Assets.translate("tutorial_unblock_path_2", null), 3.8f, -0.8f, 0x31675E, null);
				}
				if (this.game.room_x == 0 && this.game.room_y == 2)
				{
					this.changeFloorText(Assets.translate("tutorial_carry_food", null), 0.5f, -3.3f, 0x31675E, null);
				}
				break;
			case "LAUNCH_OBJECTS":
				if (this.game.room_x == 1 && this.game.room_y == 0)
				{
					this.changeFloorText(Assets.translate("tutorial_object_launched", null), 2.5f, -1f, 0x31675E, null);
				}
				if (this.game.room_x == 1 && this.game.room_y == 1)
				{
					this.changeFloorText(Assets.translate("tutorial_pick_and_carry", null), 0.5f, -0.8f, 0x31675E, null);
				}
				break;
			case "CARRY_OBJECTS":
				if (this.game.room_x == 1 && this.game.room_y == 1)
				{
					this.changeFloorText(Assets.translate("tutorial_carry_drains_energy", null), 3.3f, -0.8f, 0xFF0000, null);
					this.game.the_ui.flashEnergyArrow(4f);
				}
				break;
			case "DOOR_UNLOCKED":
				if (this.game.room_x == 1 && this.game.room_y == 2)
				{
					// The path counts as still blocked only while both cells (3,5) and (3,6) hold
					// an object; clearing either one is enough.
					if (this.getObjectAt(3, 5) != null && this.getObjectAt(3, 6) != null)
					{
						this.changeFloorText(Assets.translate("tutorial_path_still_blocked", null), 3.8f, -0.8f, 0xFF0000, null);
					}
					else
					{
						this.changeFloorText(Assets.translate("tutorial_path_unblocked", null), 3.8f, -0.8f, 0x31675E, null);
					}
				}
				if (this.game.room_x == 0 && this.game.room_y == 1)
				{
					DORLERIO_GameObject left_obj = this.getObjectAt(6, 3);
					string left_type = (left_obj != null) ? left_obj.type : "";
					DORLERIO_GameObject right_obj = this.getObjectAt(7, 3);
					string right_type = (right_obj != null) ? right_obj.type : "";
					// Still blocked only while both cells (6,3) and (7,3) show a "tree_2".
					if (left_type == "tree_2" && right_type == "tree_2")
					{
						this.changeFloorText(Assets.translate("tutorial_path_still_blocked", null), 3.8f, -0.8f, 0xFF0000, null);
					}
					else
					{
						this.changeFloorText(Assets.translate("tutorial_carry_child_home", null), 3.4f, -0.8f, 0x31675E, null);
					}
				}
				break;
			case "DOOR_LOCKED":
				if (this.game.room_x == 1 && this.game.room_y == 2)
				{
					this.changeFloorText(Assets.translate("tutorial_unblock_path", null), 3.8f, -0.8f, 0x31675E, null);
				}
				if (this.game.room_x == 0 && this.game.room_y == 1)
				{
					this.changeFloorText(Assets.translate("tutorial_open_door_and_carry_child_home", null), 3f, -0.4f, 0x31675E, null);
				}
				break;
			case "EAT_FOOD":
				// These prompts are temporary and revert after 3 or 5 seconds; -9999 keeps the
				// current position.
				this.temporarlyChangeFloorText(Assets.translate("tutorial_eat_food", null), 3.2f, -0.8f, 3f, 0x31675E, null);
				break;
			case "LOW_ENERGY":
				this.temporarlyChangeFloorText(Assets.translate("tutorial_low_energy", null), 0.5f, -2.3f, 5f, 0x31675E, null);
				break;
			case "MANY_STEPS_CARRYING_ITEMS":
				this.temporarlyChangeFloorText(Assets.translate("tutorial_many_steps_carrying_items", null), -9999f, -9999f, 5f, 0xFF0000, null);
				break;
			default:
				Main.error("unknown tutorialAction " + _action, true);
				break;
			}
		}
		else
		{
			switch (_action)
			{
			case "GRAB_OBJECTS":
				if (this.game.game_mode != "tutorial")
				{
					this.startDropHint();
				}
				break;
			case "LAUNCH_OBJECTS":
				// Launching or carrying an object turns further drop hints off.
				Main.can_show_drop_hint = false;
				break;
			case "CARRY_OBJECTS":
				Main.can_show_drop_hint = false;
				break;
			}
		}
	}

	/// <summary>
	/// Enables and starts the drop hint only while the drop amount is below 10.
	/// </summary>
	public void startDropHint()
	{
		if (Main.scribing.getDropAmmount() < 10)
		{
			Main.can_show_drop_hint = true;
			Main.main_instance.startDropHint();
		}
	}

	/// <summary>
	/// Resets the board. It stops the timed text and destroys every listed object, then empties
	/// both object layers, destroys every created tile and clears the object, door and shadow
	/// lists.
	/// </summary>
	public void clear()
	{
		this.stopTemporarlyFloorAnimation();
		// game is null after destroy; in tutorial room (1,0) the message is detached from its
		// parent and hidden instead of being left on the board.
		if (this.game != null && this.game.game_mode == "tutorial")
		{
			if (this.floor_message != null)
			{
				if (this.game.room_x == 1 && this.game.room_y == 0)
				{
					this.floor_message.parent = null;
					this.floor_message.gameObject.transform.parent = null;
					this.floor_message.alpha = 0f;
					this.floor_message_layer.clearChildList();
				}
			}
		}
		foreach (DORLERIO_GameObject current in this.objects_list)
		{
			current.destroy();
		}
		if (this.tiles_layer != null)
		{
			while (this.tiles_layer.numChildren > 0)
			{
				this.tiles_layer.removeChildAt(0, true);
			}
		}
		if (this.floor_layer != null)
		{
			while (this.floor_layer.numChildren > 0)
			{
				this.floor_layer.removeChildAt(0, true);
			}
		}
		for (int i = 0; i < this.board_width; i++)
		{
			for (int j = 0; j < this.board_height; j++)
			{
				if (this.tiles[i, j] != null)
				{
					this.tiles[i, j].destroy();
					this.tiles[i, j] = null;
				}
			}
		}
		this.objects_list.Clear();
		this.door_list.Clear();
		this.door_shadows.Clear();
	}

	/// <summary>
	/// Builds a wall ring on the cells at index 2 and width-3 or height-3. The vertical runs start
	/// at 3 and stop before height-3 so corners are not placed twice; width 14 puts walls on rows
	/// and columns 2 and 11.
	/// </summary>
	public void createWalls()
	{
		for (int i = 2; i < this.board_width - 2; i++)
		{
			this.createObjectAt(i, 2, "wall", null, false);
			this.createObjectAt(i, this.board_height - 1 - 2, "wall", null, false);
		}
		for (int j = 3; j < this.board_height - 1 - 2; j++)
		{
			this.createObjectAt(2, j, "wall", null, false);
			this.createObjectAt(this.board_width - 1 - 2, j, "wall", null, false);
		}
	}

	/// <summary>
	/// Visits every cell including the margin; getTileAt creates any missing tile as a side effect.
	/// </summary>
	public int numObjectsOfType(string _type)
	{
		int count = 0;
		for (int i = 0; i < this.board_width; i++)
		{
			for (int j = 0; j < this.board_height; j++)
			{
				count += this.getTileAt(i, j).numObjectsOfType(_type);
			}
		}
		return count;
	}

	/// <summary>
	/// Places a door on an empty cell or on a wall, replacing the wall. Any other object logs an
	/// error and returns null. Each key entry supplies a "type" string and a "num" count.
	/// </summary>
	public Door createDoor(int _cell_x, int _cell_y, int _dest_room_x, int _dest_room_y, int _dest_cell_x, int _dest_cell_y, System.Collections.Generic.List<JSONObject> _keys, string _cardinality = null)
	{
		DORLERIO_GameObject objectAt = this.getObjectAt(_cell_x, _cell_y);
		if (objectAt != null && objectAt.type != "wall")
		{
			Main.error(string.Concat(new object[]
			{
				"createDoor: object at ",
				_cell_x,
				" ",
				_cell_y,
				" is not a wall nor empty: ",
				objectAt.type
			}), true);
			return null;
		}
		if (objectAt != null)
		{
			this.removeObjectAt(_cell_x, _cell_y);
		}
		Door door = this.createObjectAt(_cell_x, _cell_y, "door", null, false) as Door;
		door.initialize(_dest_room_x, _dest_room_y, _dest_cell_x, _dest_cell_y);
		door.setCardinality(_cardinality);
		// Set here because gameObjectFactory returns a Door before its generic board and game
		// assignment.
		door.board = this;
		door.game = this.game;
		foreach (JSONObject current in _keys)
		{
			door.addKey(current["type"].str, System.Convert.ToInt32(current["num"].i));
		}
		return door;
	}

	public bool outOfLimits(int _cell_x, int _cell_y)
	{
		return _cell_x < 0 || _cell_x >= this.board_width || _cell_y < 0 || _cell_y >= this.board_height;
	}

	/// <summary>
	/// Excludes the two-cell margin: with width 14, only x from 2 to 11 is inside.
	/// </summary>
	public bool outOfNormalLimits(int _cell_x, int _cell_y)
	{
		return _cell_x < 0 + 2 || _cell_x >= this.board_width - 2 || _cell_y < 0 + 2 || _cell_y >= this.board_height - 2;
	}

	/// <summary>
	/// Hero and door get their own classes and return before the generic setup below, so they get
	/// no "behaviors" details from here. Every other type gets board and game set and its
	/// configured behaviours added, and walls are made invisible.
	/// </summary>
	public DORLERIO_GameObject gameObjectFactory(string _type)
	{
		switch (_type)
		{
		case "hero":
			return new Hero(this.game, this, "hero");
		case "door":
			return new Door(this, "door");
		}
		DORLERIO_GameObject obj = new DORLERIO_GameObject(_type);
		if (_type == "wall")
		{
			obj.visible = false;
		}
		obj.board = this;
		obj.game = this.game;
		JSONObject behaviors = obj.getDetail("behaviors");
		if (behaviors != null)
		{
			foreach (JSONObject current in behaviors.list)
			{
				obj.addNewBehavior(current, false);
			}
		}
		return obj;
	}

	/// <summary>
	/// Plays one clip and, on completion, calls itself with that clip's name, so the flame keeps
	/// cycling. In wind season it plays idle1 then idle_to_wind, otherwise wind; out of season it
	/// plays wind then wind_to_idle, otherwise idle1. The chain stops once game or weather is null
	/// or a clip is missing.
	/// </summary>
	public void initWindAnimation(GenericAnimationSprite _spr, string _previous_state = "")
	{
		if (this.game == null || this.game.the_weather == null)
		{
			return;
		}
		string _new_animation = "";
		// The closure reads _new_animation when the clip completes, so it sees the value assigned
		// below.
		GenericAnimationSprite.AnimationDelegate completion_delegate = delegate
		{
			this.initWindAnimation(_spr, _new_animation);
		};
		if (_previous_state == string.Empty)
		{
			if (this.game.the_weather.wind_season)
			{
				_new_animation = "wind";
			}
			else
			{
				_new_animation = "idle1";
			}
		}
		else if (this.game.the_weather.wind_season)
		{
			if (_previous_state == "idle1")
			{
				_new_animation = "idle_to_wind";
			}
			else
			{
				_new_animation = "wind";
			}
		}
		else if (_previous_state == "wind")
		{
			_new_animation = "wind_to_idle";
		}
		else
		{
			_new_animation = "idle1";
		}
		if (_spr.isAnimation(_new_animation))
		{
			_spr.playAnimation(_new_animation, 1, 0, 0, completion_delegate);
		}
		else
		{
			Main.error("initWindAnimation: missing animation " + _new_animation, true);
		}
	}

	/// <summary>
	/// Skipped during world generation. Depending on type it swaps placeholder parts for flame
	/// sprites and starts their wind cycle, with deco flames looping idle1 instead; parent flames
	/// are only added outside timed mode.
	/// </summary>
	public void setSpecialAnimations(DORLERIO_GameObject _gobject)
	{
		if (DORLERIO_GameObject.world_generation_stage)
		{
			return;
		}
		if (_gobject.type == "shrine_forest" && Main.wasShrineSetThisYear() && _gobject.the_ani_sprite.stage)
		{
			_gobject.the_ani_sprite.playAnimation("activate_idle", 0, 0, 0, null);
		}
		if (_gobject.type == "parent" || _gobject.type == "parent_dummy")
		{
			if (!Main.timed_mode)
			{
				GenericAnimationSprite mother_flame = Assets.getGenericGfx("mother_flame_1");
				_gobject.the_ani_sprite.replacePart("mother_flame", mother_flame);
				this.initWindAnimation(mother_flame, "");
			}
		}
		if (_gobject.type == "hero")
		{
			GenericAnimationSprite hero_flame = Assets.getGenericGfx("flame");
			_gobject.the_ani_sprite.replacePart("flame_placeholder", hero_flame);
			this.initWindAnimation(hero_flame, "");
		}
		if (_gobject.type == "tree_burning")
		{
			GenericAnimationSprite burn_flame_1 = Assets.getGenericGfx("house_deco_firepit_flame");
			_gobject.the_ani_sprite.replacePart("treeburnfire1_placeholder", burn_flame_1);
			this.initWindAnimation(burn_flame_1, "");
			GenericAnimationSprite burn_flame_2 = Assets.getGenericGfx("house_deco_firepit_flame");
			_gobject.the_ani_sprite.replacePart("treeburnfire2_placeholder", burn_flame_2);
			this.initWindAnimation(burn_flame_2, "");
		}
		if (_gobject.type == "flame")
		{
			GenericAnimationSprite fire_flame = Assets.getGenericGfx("house_deco_firepit_flame");
			_gobject.the_ani_sprite.replacePart("fire1_placeholder", fire_flame);
			this.initWindAnimation(fire_flame, "");
		}
		if (_gobject.type == "house_deco_nightstand_right" || _gobject.type == "house_deco_lamp" || _gobject.type == "house_deco_firepit")
		{
			GenericAnimationSprite deco_flame = Assets.getGenericGfx(_gobject.type + "_flame");
			_gobject.the_ani_sprite.replacePart(_gobject.type + "_flame_placeholder", deco_flame);
			deco_flame.playAnimation("idle1", 0, 0, 0, null);
		}
	}

	/// <summary>
	/// Builds the object, registers it with its tile and the floor or tiles layer, and gives every
	/// entry of its "parts" detail, an offset pair, a hidden clone of the same type in the offset
	/// cell. Special animations run only when the board is on stage and not during world
	/// generation. In timed mode, resource types are removed at once but the object is still
	/// returned.
	/// </summary>
	public DORLERIO_GameObject createObjectAt(int _cell_x, int _cell_y, string _type, DORLERIO_GameObject _transfer_extra_parts_from = null, bool _force_floor_object = false)
	{
		DORLERIO_GameObject obj = this.gameObjectFactory(_type);
		if (_transfer_extra_parts_from != null)
		{
			obj.setExtraParts(_transfer_extra_parts_from.extra_parts);
		}
		if (this.game != null)
		{
			obj.creation_turn = this.game.current_turn;
		}
		// getTileAt does not check bounds, so a cell outside the array throws.
		Tile tile = this.getTileAt(_cell_x, _cell_y);
		tile.addObject(obj);
		tile.setObjectPos(obj);
		GFXSprite layer;
		if (obj.getDetail("floor_object") != null || _force_floor_object)
		{
			layer = this.floor_layer;
		}
		else
		{
			layer = this.tiles_layer;
		}
		layer.addChild(obj, true);
		if (base.stage && !DORLERIO_GameObject.world_generation_stage)
		{
			this.setSpecialAnimations(obj);
			DORLERIO_GameObject.replacePlaceholders(obj.the_ani_sprite, obj);
		}
		if (obj.getDetail("parts") != null)
		{
			int parts_width = 1;
			int parts_height = 1;
			foreach (JSONObject current in obj.getDetail("parts").list)
			{
				if (Funcs.JSONToInt(current[0]) + 1 > parts_width)
				{
					parts_width = Funcs.JSONToInt(current[0]) + 1;
				}
				if (Funcs.JSONToInt(current[1]) + 1 > parts_height)
				{
					parts_height = Funcs.JSONToInt(current[1]) + 1;
				}
				// The clone comes from the same factory, so it also gets the type's behaviours; it
				// is linked both ways through the_childs and the_parent.
				DORLERIO_GameObject part = this.gameObjectFactory(_type);
				obj.the_childs.Add(part);
				part.the_parent = obj;
				part.game = this.game;
				part.board = this;
				// Only the anchor shows a graphic; the clones only occupy cells.
				part.visible = false;
				if (this.game != null)
				{
					part.creation_turn = this.game.current_turn;
				}
				tile = this.getTileAt(_cell_x + Funcs.JSONToInt(current[0]), _cell_y + Funcs.JSONToInt(current[1]));
				tile.addObject(part);
				tile.setObjectPos(part);
				layer.addChild(part, true);
			}
		}
		if (obj.type == "hero")
		{
			(obj as Hero).checkIfOverDoor();
		}
		this.objects_list.Add(obj);
		this.order_dirty = true;
		// Objects that arrive on stage with no clip running start their idle animation.
		if (obj.the_ani_sprite != null && obj.the_ani_sprite.stage && obj.the_ani_sprite.getCurrentAnimation() == null)
		{
			obj.setIdleAnimation(-1, "");
		}
		if (Main.timed_mode && DORLERIOResources.resource_types.IndexOf(obj.type) != -1)
		{
			this.removeObject(obj);
		}
		return obj;
	}

	/// <summary>
	/// Takes the hidden part clones off their tiles and destroys them, then does the same for the
	/// object and drops it from objects_list; door_list is left untouched, so callers remove doors
	/// there separately.
	/// </summary>
	public void removeObject(DORLERIO_GameObject _gobject)
	{
		foreach (DORLERIO_GameObject current in _gobject.the_childs)
		{
			if (current.tile != null)
			{
				current.tile.removeObject(current);
			}
			current.destroy();
		}
		if (_gobject.tile != null)
		{
			_gobject.tile.removeObject(_gobject);
		}
		if (this.objects_list.IndexOf(_gobject) != -1)
		{
			this.objects_list.RemoveAt(this.objects_list.IndexOf(_gobject));
		}
		this.order_dirty = true;
		_gobject.destroy();
	}

	/// <summary>
	/// Removes only the tile's first object, which may differ from the best-priority object
	/// getObjectAt reports.
	/// </summary>
	public void removeObjectAt(int _cell_x, int _cell_y)
	{
		DORLERIO_GameObject firstObject = this.getTileAt(_cell_x, _cell_y).getFirstObject();
		if (firstObject != null)
		{
			this.removeObject(firstObject);
		}
	}

	public DORLERIO_GameObject getObjectAt(int _cell_x, int _cell_y)
	{
		return this.getTileAt(_cell_x, _cell_y).getBestPriorityObject();
	}

	public DORLERIO_GameObject getObjectOfTypeAt(int _cell_x, int _cell_y, string _type)
	{
		return this.getTileAt(_cell_x, _cell_y).getFirstObjectOfType(_type);
	}

	public DORLERIO_GameObject getObjectNotOfTypeAt(int _cell_x, int _cell_y, string _type)
	{
		return this.getTileAt(_cell_x, _cell_y).getFirstObjectNotOfType(_type);
	}

	public DORLERIO_GameObject getObjectOfTheseTypesAt(int _cell_x, int _cell_y, System.Collections.Generic.List<string> _types)
	{
		return this.getTileAt(_cell_x, _cell_y).getFirstObjectOfTheseTypes(_types);
	}

	/// <summary>
	/// Yields at most one object per cell, so two matching objects on one cell give one entry; part
	/// clones share their parent's type and can match too.
	/// </summary>
	public System.Collections.Generic.List<DORLERIO_GameObject> getObjectsOfTheseTypes(System.Collections.Generic.List<string> _types)
	{
		System.Collections.Generic.List<DORLERIO_GameObject> list = new System.Collections.Generic.List<DORLERIO_GameObject>();
		for (int i = 0; i < this.board_width; i++)
		{
			for (int j = 0; j < this.board_height; j++)
			{
				DORLERIO_GameObject objectOfTheseTypesAt = this.getObjectOfTheseTypesAt(i, j, _types);
				if (objectOfTheseTypesAt != null)
				{
					list.Add(objectOfTheseTypesAt);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Creates tiles lazily, so reading any cell allocates its tile.
	/// </summary>
	public Tile getTileAt(int _cell_x, int _cell_y)
	{
		if (this.tiles[_cell_x, _cell_y] == null)
		{
			this.tiles[_cell_x, _cell_y] = new Tile(this, _cell_x, _cell_y);
		}
		return this.tiles[_cell_x, _cell_y];
	}

	/// <summary>
	/// Tries 200 random inner cells, from 2 to width-3 and height-3, that are empty, or hold an
	/// "exclusion_zone" if allowed, and that fit the type. Without a distance target it returns the
	/// first hit, otherwise the hit farthest in Manhattan distance. If all tries miss, it scans
	/// columns in order and returns the first fit, or null.
	/// </summary>
	public Point findEmptyCell(bool _dont_block_door, string _type, System.Collections.Generic.List<string> _forbiddenCells = null, Point _maximizeDistanceFromCell = null, bool _canUseExclusionZone = false)
	{
		if (_forbiddenCells == null)
		{
			_forbiddenCells = new System.Collections.Generic.List<string>();
		}
		int tries = 200;
		int min_x = 0 + 2;
		int max_x = this.board_width - 3;
		int min_y = 0 + 2;
		int max_y = this.board_height - 3;
		Point best_point = null;
		// Starts at the smallest int so the first valid candidate always becomes the best.
		int best_dist = -2147483648;
		while (tries-- > 0)
		{
			int _cell_x = Funcs.randomNumber(min_x, max_x);
			int _cell_y = Funcs.randomNumber(min_y, max_y);
			// Forbidden cells are compared as Point.ToString strings, the format getCellsBetween
			// produces.
			if (_forbiddenCells.IndexOf(new Point(_cell_x, _cell_y).ToString()) == -1)
			{
				bool qualifier = this.getTileAt(_cell_x, _cell_y).getFirstObject() == null;
				if (!qualifier && _canUseExclusionZone)
				{
					qualifier = (this.getTileAt(_cell_x, _cell_y).getFirstObject().type == "exclusion_zone");
				}
				if (qualifier && this.dontBlockDoor(_cell_x, _cell_y, _dont_block_door) && this.doesItFit(_cell_x, _cell_y, _type, _forbiddenCells, _dont_block_door))
				{
					if (_maximizeDistanceFromCell != null)
					{
						int dist = System.Convert.ToInt32(UnityEngine.Mathf.Abs(_cell_x - _maximizeDistanceFromCell.x) + UnityEngine.Mathf.Abs(_cell_y - _maximizeDistanceFromCell.y));
						if (dist > best_dist)
						{
							best_dist = dist;
							best_point = new Point(_cell_x, _cell_y);
						}
					}
					else
					{
						return new Point(_cell_x, _cell_y);
					}
				}
			}
		}
		if (_maximizeDistanceFromCell != null && best_point != null)
		{
			return new Point(best_point.x, best_point.y);
		}
		for (int i = min_x; i <= max_x; i++)
		{
			for (int j = min_y; j <= max_y; j++)
			{
				// This fallback scan accepts only truly empty cells and ignores exclusion zones.
				if (_forbiddenCells.IndexOf(new Point(i, j).ToString()) == -1 && this.getTileAt(i, j).getFirstObject() == null && this.dontBlockDoor(i, j, _dont_block_door) && this.doesItFit(i, j, _type, _forbiddenCells, _dont_block_door))
				{
					return new Point(i, j);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// With the flag off any cell passes; otherwise the cell fails if any of its four orthogonal
	/// neighbours holds a door.
	/// </summary>
	public bool dontBlockDoor(int _cell_x, int _cell_y, bool _dont_block_door)
	{
		if (!_dont_block_door)
		{
			return true;
		}
		if (this.getTileAt(_cell_x - 1, _cell_y).getFirstObjectOfType("door") != null)
		{
			return false;
		}
		if (this.getTileAt(_cell_x + 1, _cell_y).getFirstObjectOfType("door") != null)
		{
			return false;
		}
		if (this.getTileAt(_cell_x, _cell_y - 1).getFirstObjectOfType("door") != null)
		{
			return false;
		}
		if (this.getTileAt(_cell_x, _cell_y + 1).getFirstObjectOfType("door") != null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks only the type's part offsets: each must be empty, not beside a door and not
	/// forbidden, while the caller checks the anchor cell. An undefined type logs an error and
	/// still returns true.
	/// </summary>
	public bool doesItFit(int _cell_x, int _cell_y, string _obj_type, System.Collections.Generic.List<string> _forbiddenCells, bool _dont_block_door)
	{
		JSONObject config = Assets.getConfig("object_types");
		JSONObject obj_data = config[_obj_type];
		if (obj_data == null)
		{
			Main.error("findEmptyCell: object '" + _obj_type + "' is not defined", true);
		}
		else if (obj_data.HasField("parts"))
		{
			foreach (JSONObject current in obj_data["parts"].list)
			{
				if (this.getTileAt(_cell_x + Funcs.JSONToInt(current[0]), _cell_y + Funcs.JSONToInt(current[1])).getFirstObject() != null || !this.dontBlockDoor(_cell_x + Funcs.JSONToInt(current[0]), _cell_y + Funcs.JSONToInt(current[1]), _dont_block_door) || _forbiddenCells.IndexOf(new Point(_cell_x + current[0].f, _cell_y + current[1].f).ToString()) != -1)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Up to 30 attempts: find a cell, create the object, then keep it if it touches none of its
	/// "avoid_spawning_next_to" types, or if it is at least 4 Manhattan cells from
	/// _maximizeDistanceFrom, or at once when neither applies. A rejected object is removed while
	/// attempts remain, but on the 30th attempt tries is already 0, so that object is kept.
	/// </summary>
	public DORLERIO_GameObject addObjectAtRandom(string _type, Point _maximizeDistanceFrom = null, System.Collections.Generic.List<string> _blacklist = null)
	{
		int tries = 30;
		Point last_cell = null;
		DORLERIO_GameObject obj = null;
		while (tries-- > 0)
		{
			Point cell = this.findEmptyCell(true, _type, _blacklist, _maximizeDistanceFrom, false);
			if (cell == null)
			{
				Main.log("WARNING! cant add " + _type + " to board beacause there's no space for it");
				return null;
			}
			obj = this.createObjectAt(System.Convert.ToInt32(cell.x), System.Convert.ToInt32(cell.y), _type, null, false);
			if (obj.getDetail("avoid_spawning_next_to") != null)
			{
				JSONObject detail = obj.getDetail("avoid_spawning_next_to");
				System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
				foreach (JSONObject current in detail.list)
				{
					list.Add(current.str);
				}
				if (!obj.isTouchingType(list))
				{
					break;
				}
				Main.log("object type " + obj.type + " is touching forbidden type, retry " + tries);
			}
			else if (_maximizeDistanceFrom != null)
			{
				last_cell = cell;
				// Cell (5,5) against (3,4) gives 2 + 1 = 3, which is below 4, so the object is
				// removed and placed again.
				if (4f <= UnityEngine.Mathf.Abs(last_cell.x - _maximizeDistanceFrom.x) + UnityEngine.Mathf.Abs(last_cell.y - _maximizeDistanceFrom.y))
				{
					break;
				}
			}
			else
			{
				break;
			}
			if (tries > 0)
			{
				this.removeObject(obj);
				obj = null;
			}
		}
		if (_maximizeDistanceFrom != null && tries == 0 && obj == null)
		{
			obj = this.createObjectAt(System.Convert.ToInt32(last_cell.x), System.Convert.ToInt32(last_cell.y), _type, null, false);
		}
		return obj;
	}

	/// <summary>
	/// Sorts by type name with string.CompareTo, which is culture-sensitive; List.Sort is unstable,
	/// so objects of the same type may swap order.
	/// </summary>
	public void sortObjectsList()
	{
		if (this.order_dirty)
		{
			this.order_dirty = false;
			this.objects_list.Sort((DORLERIO_GameObject x, DORLERIO_GameObject y) => x.type.CompareTo(y.type));
		}
	}

	public void onEnterFrame()
	{
		this.sortObjectsList();
		// A copy is walked so updates can add or remove objects; removed objects lose their tile
		// and are skipped.
		System.Collections.Generic.List<DORLERIO_GameObject> list = new System.Collections.Generic.List<DORLERIO_GameObject>(this.objects_list);
		foreach (DORLERIO_GameObject current in list)
		{
			if (current.tile != null)
			{
				current.update();
			}
		}
	}

	public void loop(bool _over_door)
	{
		System.Collections.Generic.List<DORLERIO_GameObject> list = new System.Collections.Generic.List<DORLERIO_GameObject>(this.objects_list);
		foreach (DORLERIO_GameObject current in list)
		{
			// While the hero is over a door, only objects whose "move_if_hero_over_door" detail is
			// true get their loop.
			if (!_over_door || (current.getDetail("move_if_hero_over_door") != null && current.getDetail("move_if_hero_over_door").b))
			{
				if (current.tile != null)
				{
					current.loop();
				}
			}
		}
	}

	/// <summary>
	/// Does nothing off stage; otherwise sorts first so behaviours start in type order.
	/// </summary>
	public void initAllBehaviors()
	{
		if (!base.stage)
		{
			return;
		}
		this.sortObjectsList();
		System.Collections.Generic.List<DORLERIO_GameObject> list = new System.Collections.Generic.List<DORLERIO_GameObject>(this.objects_list);
		foreach (DORLERIO_GameObject current in list)
		{
			current.initBehaviors();
		}
	}

	public void addDoor(Door _door)
	{
		this.door_list.Add(_door);
	}

	public void removeDoor(Door _door)
	{
		if (this.door_list.IndexOf(_door) != -1)
		{
			this.door_list.RemoveAt(this.door_list.IndexOf(_door));
		}
	}

	/// <summary>
	/// Flood-fills across orthogonally adjacent door cells. Each new door is hidden, linked to
	/// _parent_door and used to widen the bounding box through the ref bounds. It stops at
	/// non-doors, doors already tested and force-closed doors. The first door in a group passes
	/// through here too, so it becomes its own parent.
	/// </summary>
	public void recursiveDoors(int _cell_x, int _cell_y, Door _parent_door, ref System.Collections.Generic.List<Door> _tested_doors, ref int _min_x, ref int _max_x, ref int _min_y, ref int _max_y)
	{
		DORLERIO_GameObject objectAt = this.getObjectAt(_cell_x, _cell_y);
		if (objectAt != null && objectAt.type == "door")
		{
			Door door = objectAt as Door;
			if (_tested_doors.IndexOf(door) != -1)
			{
				return;
			}
			if (door.force_close)
			{
				return;
			}
			_tested_doors.Add(door);
			door.visible = false;
			if (door.opened_in_the_other_side)
			{
				// Any door in the group that was opened from the other side marks the whole
				// group's parent door.
				_parent_door.openedInOtherSide();
			}
			door.parent_door = _parent_door;
			if (door.tile.cell_x < _min_x)
			{
				_min_x = door.tile.cell_x;
			}
			if (door.tile.cell_x > _max_x)
			{
				_max_x = door.tile.cell_x;
			}
			if (door.tile.cell_y < _min_y)
			{
				_min_y = door.tile.cell_y;
			}
			if (door.tile.cell_y > _max_y)
			{
				_max_y = door.tile.cell_y;
			}
			this.recursiveDoors(_cell_x + 1, _cell_y, _parent_door, ref _tested_doors, ref _min_x, ref _max_x, ref _min_y, ref _max_y);
			this.recursiveDoors(_cell_x - 1, _cell_y, _parent_door, ref _tested_doors, ref _min_x, ref _max_x, ref _min_y, ref _max_y);
			this.recursiveDoors(_cell_x, _cell_y + 1, _parent_door, ref _tested_doors, ref _min_x, ref _max_x, ref _min_y, ref _max_y);
			this.recursiveDoors(_cell_x, _cell_y - 1, _parent_door, ref _tested_doors, ref _min_x, ref _max_x, ref _min_y, ref _max_y);
		}
	}

	/// <summary>
	/// Gives each group of adjacent doors one sign on its first door in door_list order, shown only
	/// if that door has keys. Rooms left or right get "door_left_", others "door_top_", followed by
	/// the group span clamped to 2–3. A group on cells y 5..7 gives "door_left_3", and a single
	/// door gives 2.
	/// </summary>
	public void setDoorsSigns()
	{
		System.Collections.Generic.List<Door> _tested_doors = new System.Collections.Generic.List<Door>();
		foreach (Door current in this.door_list)
		{
			// Opposite extremes so the first door visited sets all four bounds.
			int min_x = 99999;
			int max_x = -99999;
			int min_y = 99999;
			int max_y = -99999;
			if (_tested_doors.IndexOf(current) == -1 && !current.force_close)
			{
				this.recursiveDoors(current.tile.cell_x, current.tile.cell_y, current, ref _tested_doors, ref min_x, ref max_x, ref min_y, ref max_y);
				if (current.keys.Count > 0)
				{
					current.visible = true;
				}
				string text = "";
				if (current.dest_room_x == this.game.room_x - 1)
				{
					text = "door_left_";
				}
				else if (current.dest_room_x == this.game.room_x + 1)
				{
					text = "door_left_";
				}
				else if (current.dest_room_y == this.game.room_y - 1)
				{
					text = "door_top_";
				}
				else
				{
					text = "door_top_";
				}
				int sign_size = UnityEngine.Mathf.Max(max_x - min_x + 1, max_y - min_y + 1);
				if (sign_size < 2)
				{
					sign_size = 2;
				}
				if (sign_size > 3)
				{
					sign_size = 3;
				}
				text += sign_size.ToString();
				GenericAnimationSprite genericGfx = Assets.getGenericGfx(text);
				current.setBackGfx(genericGfx);
				current.updateAnimations();
				// Integer division floors the midpoint: span 5..7 gives 6, but 5..6 gives 5; half
				// a cell plus 0.3 then offsets the sign inside that cell.
				current.x = ((max_x - min_x) / 2 + min_x) * this.cell_width / 100f + this.cell_width / 100f / 2f + 0.3f;
				// Y grows downward in cells but upward on screen, hence the negative factor;
				// cell_height/2 is integer division before /100f, so 121 gives 0.6.
				current.y = ((max_y - min_y) / 2 + min_y) * this.cell_height / -100f + this.cell_height / 2 / 100f - this.y + 0.5f;
			}
		}
	}

	public void updateDoors()
	{
		foreach (Door current in this.door_list)
		{
			current.updateState(this.game.current_adjancencies);
		}
	}

	/// <summary>
	/// Replaces with a wall every door whose destination cell in the neighbouring room holds
	/// something other than a door, unless the door has a "kid" key. Doors are collected first and
	/// removed after the loop, because removing from door_list while iterating it would throw.
	/// </summary>
	public void removeDoorPartsIfNecessary()
	{
		System.Collections.Generic.List<Door> list = new System.Collections.Generic.List<Door>();
		foreach (Door current in this.door_list)
		{
			JSONObject objectAt = this.game.world.getObjectAt(current.dest_room_x, current.dest_room_y, current.dest_cell_x, current.dest_cell_y);
			if (objectAt != null && objectAt["type"].str != "door" && !current.hasKey("kid"))
			{
				int cell_x = current.tile.cell_x;
				int cell_y = current.tile.cell_y;
				list.Add(current);
				this.createObjectAt(cell_x, cell_y, "wall", null, false);
			}
		}
		foreach (Door _door in list)
		{
			this.removeDoor(_door);
			this.removeObject(_door);
		}
	}

	/// <summary>
	/// Removes every old shadow, then gives each open door whose destination is blocked a
	/// side-specific shadow that fades in from alpha 0 to 1 over one second.
	/// </summary>
	public void updateDoorShadows(World _world)
	{
		foreach (GenericAnimationSprite current in this.door_shadows)
		{
			this.tiles_layer.removeChild(current, true);
		}
		this.door_shadows.Clear();
		foreach (Door door in this.door_list)
		{
			if (door.isOpen())
			{
				JSONObject objectBlockingDest = door.getObjectBlockingDest(this, _world);
				if (objectBlockingDest != null)
				{
					string sideOfBoard = door.getSideOfBoard(this);
					GenericAnimationSprite shadow_sprite = null;
					UnityEngine.Vector3 scale = UnityEngine.Vector3.one;
					switch (sideOfBoard)
					{
					case "right":
						shadow_sprite = Assets.getGenericGfx("doorway_shadow_r");
						shadow_sprite.x = 10.04f;
						shadow_sprite.y = door.tile.getPosY() + this.cell_height / 100f;
						shadow_sprite.rotation = 90f;
						// Copies child 1's y scale into x, with y and z reset to 1, to match the
						// ±90° rotation of side shadows.
						scale.x = shadow_sprite.gameObject.transform.GetChild(1).localScale.y;
						shadow_sprite.gameObject.transform.GetChild(1).localScale = scale;
						break;
					case "left":
						shadow_sprite = Assets.getGenericGfx("doorway_shadow_l");
						shadow_sprite.x = 0.52f;
						shadow_sprite.y = door.tile.getPosY() + this.cell_height / 100f / 2f;
						shadow_sprite.rotation = -90f;
						scale.x = shadow_sprite.gameObject.transform.GetChild(1).localScale.y;
						shadow_sprite.gameObject.transform.GetChild(1).localScale = scale;
						break;
					case "up":
						shadow_sprite = Assets.getGenericGfx("doorway_shadow_t");
						shadow_sprite.x = door.tile.getPosX();
						shadow_sprite.y = -0.83f;
						shadow_sprite.rotation = 180f;
						shadow_sprite.gameObject.transform.GetChild(1).localScale = scale;
						break;
					case "down":
						shadow_sprite = Assets.getGenericGfx("doorway_shadow_b");
						shadow_sprite.x = door.tile.getPosX();
						shadow_sprite.y = door.tile.getPosY() - this.cell_height / 100f - this.cell_height / 100f / 4f;
						shadow_sprite.gameObject.transform.GetChild(1).localScale = scale;
						break;
					}
					this.tiles_layer.addChild(shadow_sprite, true);
					this.door_shadows.Add(shadow_sprite);
					shadow_sprite.alpha = 0f;
					// The sprite is the tween id, so DOTween calls that take this id can find or
					// kill the fade.
					DG.Tweening.TweenSettingsExtensions.SetId<DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions>>(DG.Tweening.DOTween.To(() => shadow_sprite.alpha, delegate(float x)
					{
						shadow_sprite.alpha = x;
					}, 1f, 1f), shadow_sprite);
				}
			}
		}
	}

	/// <summary>
	/// Scans only the cells inside the wall ring, from 3 to width-4. empty_space starts at
	/// (w-6)·(h-6); w = h = 14 gives 64, one per scanned cell. Every occupied cell, part clones
	/// included, lowers it. Difficulty, distinct types and weather improver count anchors only and
	/// add only positive values; the list is [empty, difficulty, types, improver].
	/// </summary>
	public System.Collections.Generic.List<float> getEmptySpaceAndDifficulty()
	{
		float empty_space = (this.board_width - 4 - 2) * (this.board_height - 4 - 2);
		float difficulty = 0f;
		float num_types = 0f;
		JSONObject type_counts = new JSONObject();
		float weather_improver = 0f;
		for (int i = 0 + 3; i < this.board_width - 2 - 1; i++)
		{
			for (int j = 0 + 3; j < this.board_height - 2 - 1; j++)
			{
				DORLERIO_GameObject objectAt = this.getObjectAt(i, j);
				if (objectAt != null)
				{
					empty_space -= 1f;
					if (objectAt.the_parent == null)
					{
						if (objectAt.getDetail("difficulty") != null && objectAt.getDetail("difficulty").f > 0f)
						{
							difficulty += objectAt.getDetail("difficulty").f;
						}
						if (!type_counts.HasField(objectAt.type))
						{
							type_counts.SetField(objectAt.type, 0);
							num_types += 1f;
						}
						type_counts[objectAt.type].i++;
						if (objectAt.getDetail("weather_improver") != null && objectAt.getDetail("weather_improver").f > 0f)
						{
							weather_improver += objectAt.getDetail("weather_improver").f;
						}
					}
				}
			}
		}
		return new System.Collections.Generic.List<float>
		{
			empty_space,
			difficulty,
			num_types,
			weather_improver
		};
	}

	/// <summary>
	/// Same interior scan as above, but it adds weather_improver values of any sign.
	/// </summary>
	public float getWeatherImprover()
	{
		float improver = 0f;
		for (int i = 0 + 3; i < this.board_width - 2 - 1; i++)
		{
			for (int j = 0 + 3; j < this.board_height - 2 - 1; j++)
			{
				DORLERIO_GameObject objectAt = this.getObjectAt(i, j);
				if (objectAt != null && objectAt.the_parent == null && objectAt.getDetail("weather_improver") != null)
				{
					improver += objectAt.getDetail("weather_improver").f;
				}
			}
		}
		return improver;
	}

	/// <summary>
	/// Returns the first interior match in column order; only each cell's best-priority object is
	/// checked.
	/// </summary>
	public DORLERIO_GameObject findObjectOfType(string _type)
	{
		for (int i = 0 + 3; i < this.board_width - 2 - 1; i++)
		{
			for (int j = 0 + 3; j < this.board_height - 2 - 1; j++)
			{
				DORLERIO_GameObject objectAt = this.getObjectAt(i, j);
				if (objectAt != null && objectAt.type == _type)
				{
					return objectAt;
				}
			}
		}
		return null;
	}

	public System.Collections.Generic.List<DORLERIO_GameObject> findAllObjectsOfType(string _type)
	{
		System.Collections.Generic.List<DORLERIO_GameObject> list = new System.Collections.Generic.List<DORLERIO_GameObject>();
		for (int i = 0 + 3; i < this.board_width - 2 - 1; i++)
		{
			for (int j = 0 + 3; j < this.board_height - 2 - 1; j++)
			{
				DORLERIO_GameObject objectAt = this.getObjectAt(i, j);
				if (objectAt != null && objectAt.type == _type)
				{
					list.Add(objectAt);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// The anchor and every part cell must be empty or hold an object from _ignore_objects.
	/// </summary>
	public bool isEnoughSpace(int _cell_x, int _cell_y, string _type, System.Collections.Generic.List<DORLERIO_GameObject> _ignore_objects)
	{
		DORLERIO_GameObject objectAt = this.getObjectAt(_cell_x, _cell_y);
		if (objectAt != null && _ignore_objects.IndexOf(objectAt) == -1)
		{
			return false;
		}
		JSONObject gameObjectData = DORLERIO_GameObject.getGameObjectData(_type);
		if (gameObjectData.HasField("parts"))
		{
			foreach (JSONObject current in gameObjectData["parts"].list)
			{
				objectAt = this.getObjectAt(_cell_x + Funcs.JSONToInt(current[0]), _cell_y + Funcs.JSONToInt(current[1]));
				if (objectAt != null && _ignore_objects.IndexOf(objectAt) == -1)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Adds 4 to each configured dimension for the two-cell margin on both sides and scales cell
	/// sizes: width 10, cell 100 and scale 0.75 give 14 cells of 75.
	/// </summary>
	public static Board createEmptyBoard(Game _game)
	{
		return new Board(_game, Funcs.JSONToInt(Assets.getConfig("board_width")) + 4, Funcs.JSONToInt(Assets.getConfig("board_height")) + 4, System.Convert.ToInt32(Funcs.JSONToInt(Assets.getConfig("board_cell_width")) * Main.getScaleX()), System.Convert.ToInt32(Funcs.JSONToInt(Assets.getConfig("board_cell_height")) * Main.getScaleY()));
	}

	public float getPixelsInTileSpan(int numTiles)
	{
		// cell_width is already scaled, so this is in scaled pixels.
		return this.cell_width * numTiles;
	}

	/// <summary>
	/// Lists every cell of the inclusive rectangle between the corners as Point strings; (1,1) to
	/// (2,3) gives 6 entries.
	/// </summary>
	public static System.Collections.Generic.List<string> getCellsBetween(int _start_x, int _start_y, int _end_x, int _end_y)
	{
		System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
		for (int i = UnityEngine.Mathf.Min(_start_x, _end_x); i <= UnityEngine.Mathf.Max(_start_x, _end_x); i++)
		{
			for (int j = UnityEngine.Mathf.Min(_start_y, _end_y); j <= UnityEngine.Mathf.Max(_start_y, _end_y); j++)
			{
				list.Add(new Point(i, j).ToString());
			}
		}
		return list;
	}

	/// <summary>
	/// Steps one cell per axis toward the end until both coordinates match, so the end cell itself
	/// is never counted; only each cell's best-priority object is checked.
	/// </summary>
	public int countObjectsInRow(string _type, int _start_x, int _start_y, int _end_x, int _end_y)
	{
		int count = 0;
		while (_start_x != _end_x || _start_y != _end_y)
		{
			DORLERIO_GameObject objectAt = this.getObjectAt(_start_x, _start_y);
			if (objectAt != null && objectAt.type == _type)
			{
				count++;
			}
			if (_start_x != _end_x)
			{
				_start_x += ((_start_x < _end_x) ? 1 : -1);
			}
			if (_start_y != _end_y)
			{
				_start_y += ((_start_y < _end_y) ? 1 : -1);
			}
		}
		return count;
	}

	/// <summary>
	/// Counts doors along the wall row or column at index 2 or width-3 or height-3, excluding each
	/// run's last cell.
	/// </summary>
	public int getDoorWidth(string _which)
	{
		switch (_which)
		{
		case "bottom":
			return this.countObjectsInRow("door", 0 + 2, this.board_height - 2 - 1, this.board_width - 2 - 1, this.board_height - 2 - 1);
		case "right":
			return this.countObjectsInRow("door", this.board_width - 2 - 1, 0 + 2, this.board_width - 2 - 1, this.board_height - 2 - 1);
		case "left":
			return this.countObjectsInRow("door", 0 + 2, 0 + 2, 0 + 2, this.board_height - 2 - 1);
		case "top":
			return this.countObjectsInRow("door", 0 + 2, 0 + 2, this.board_width - 2 - 1, 0 + 2);
		default:
			Main.error("getDoorWidth: unknown " + _which, true);
			break;
		}
		return 0;
	}

	/// <summary>
	/// Linear scan of the anchor objects; the strict &lt; keeps the first of equally distant
	/// objects, which depends on the current sort. Returns null if none matches.
	/// </summary>
	public DORLERIO_GameObject getClosestObjectOfTypes(DORLERIO_GameObject _obj, System.Collections.Generic.List<JSONObject> _types, bool _can_return_input_obj = true)
	{
		int min_dist = 2147483647;
		DORLERIO_GameObject result = null;
		foreach (DORLERIO_GameObject current in this.objects_list)
		{
			if (current != _obj || _can_return_input_obj)
			{
				if (Funcs.objectContainsValue(_types, current.type))
				{
					int distanceTo = _obj.getDistanceTo(current.tile.cell_x, current.tile.cell_y, -9999, -9999);
					if (distanceTo < min_dist)
					{
						min_dist = distanceTo;
						result = current;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Includes _obj itself if its type matches; List.Sort is unstable, so objects at equal
	/// distance may come in any order.
	/// </summary>
	public System.Collections.Generic.List<DORLERIO_GameObject> getDistanceSortedObjectsOfTypes(DORLERIO_GameObject _obj, System.Collections.Generic.List<JSONObject> _types)
	{
		System.Collections.Generic.List<DistanceObject> list = new System.Collections.Generic.List<DistanceObject>();
		foreach (DORLERIO_GameObject current in this.objects_list)
		{
			if (Funcs.objectContainsValue(_types, current.type))
			{
				int distanceTo = _obj.getDistanceTo(current.tile.cell_x, current.tile.cell_y, -9999, -9999);
				list.Add(new DistanceObject(current, distanceTo));
			}
		}
		list.Sort((DistanceObject x, DistanceObject y) => x.dist.CompareTo(y.dist));
		System.Collections.Generic.List<DORLERIO_GameObject> sorted = new System.Collections.Generic.List<DORLERIO_GameObject>();
		foreach (DistanceObject current2 in list)
		{
			sorted.Add(current2.gobj);
		}
		return sorted;
	}

	/// <summary>
	/// A non-empty "force_terrain_type" config overrides terrain_type; an undefined type logs an
	/// error before the lookup.
	/// </summary>
	public JSONObject getTerrainObject()
	{
		string text = this.terrain_type;
		if (!string.IsNullOrEmpty(Assets.getConfig("force_terrain_type").str))
		{
			text = Assets.getConfig("force_terrain_type").str;
		}
		JSONObject config = Assets.getConfig("terrain_types");
		if (!config.HasField(text))
		{
			Main.error("getTerrainObject: undefined terrain type: '" + text + "'", true);
		}
		return config[text];
	}
}
