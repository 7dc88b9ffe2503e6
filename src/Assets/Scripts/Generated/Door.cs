using System;
using System.Collections.Generic;

using UnityEngine;

/**
	A door is a game object that takes the hero to another room (board)
	Reference doors are placed in a specific-to-general cell order inside each map object, and
			then they are combined together to create a map summary. When loading a map, these references doors are
			'materialized' into full doors. If they had real references to cache prefabs, creating a map summary
			would be very tricky (Unity wouldn't be able to serialize them properly)
 */
public class Door : DORLERIO_GameObject
{
	public const bool USE_DOOR_ANIMATIONS = true;
	public List<JSONObject> keys = new List<JSONObject>();
	public int dest_room_x = default(int);
	public int dest_room_y = default(int);
	public int dest_cell_x = default(int);
	public int dest_cell_y = default(int);

	private GFXSprite keys_layer = GFXSprite.GetGFXSprite("Door Keys Layer");
	public string current_animation = string.Empty;
	public bool cant_force_close	= false;
	private bool is_open	= false;
	private bool was_open	= false;
	public bool is_really_open = false;
	private bool force_open = false;
	public bool force_close	= false;
	public Door	parent_door	= null;
	public GenericAnimationSprite rocks = null;

	/// <summary>
	/// Registers itself with the board on construction; destroy unregisters it.
	/// </summary>
	public Door(Board _board, string _type = "door") : base(_type)
	{
		this.addChild(this.keys_layer, true);
		this.board = _board;
		this.board.addDoor(this);
	}
	public void initialize(int _dest_room_x, int _dest_room_y, int _dest_cell_x, int _dest_cell_y)
	{		
		// We don't instantiate the actual door here, but a door reference that will in turn use this to instantiate the actual thing
		this.dest_room_x = _dest_room_x;
		this.dest_room_y = _dest_room_y;
		this.dest_cell_x = _dest_cell_x;
		this.dest_cell_y = _dest_cell_y;
	}

	public bool opened_in_the_other_side = false;
	public string cardinality;
	public void setCardinality(string _cardinality)
	{
		cardinality = _cardinality;
	}

	public override void destroy()
	{
		if (this.board != null)
			this.board.removeDoor(this);
		
		this.removeKeyGfx();		

		base.destroy();
	}

	public void addKey(string _type, int _num)
	{
		JSONObject key_data = new JSONObject();		
		key_data.SetField("type", _type);
		key_data.SetField("num", _num);

		this.keys.Add(key_data);

		this.updateKeyGfx();
	}
	public void removeKeyGfx() 
	{
		// Always removes index 0, so the loop ends once the count reaches zero.
		while (this.keys_layer.numChildren > 0)
			this.keys_layer.removeChildAt(0, true);   
	}

	public void updateKeyGfx()
	{
		if (Main.generating_test_worlds == true)
		{
			// no need because we're not rendering anything in that case
			return;
		}

		this.removeKeyGfx();    

		int y = 0;  
		foreach (JSONObject key_data in this.keys)
		{			
			// Create the key to display on the door                                    
            GenericAnimationSprite key = Assets.getOneFrameCachedImage(key_data["type"].str);		

			// Scale each key to fit the tile size            	
            float biggest_size = Mathf.Max(key.width, key.height);            
            // The larger side of each key becomes 0.55% of cell_width, e.g. 64 wide cells give
            // 0.352.
            float my_size = this.board.cell_width / 100.0f * 0.55f;

            key.scaleX = key.scaleY = my_size /biggest_size;
            
            this.keys_layer.addChild(key, true);

			key.x = -key.width/(1.25f);
			// Stack each 'line' on top of each other
			key.y = y + key.height / 2.0f;		

			// Fix y of animation
			key.gameObject.transform.GetChild(0).localPosition = Vector3.zero;

			// Write the number of keys			
            int key_font_size = Convert.ToInt32(this.board.cell_width * 0.4f);

			var key_num_text = Funcs.createQuickText(key_data["num"].i.ToString(), 0, 0, 
				key_font_size * 1.5f, key_font_size * 1.5f, 0xFFFFFF, key_font_size * 0.85f, "Severina", "left");

			// Give a slight offset to the numbers of less than 10, because they are thinner
			var char_offset = Convert.ToInt32(key.width / 7.0f);
			if (char_offset < 1) 
				char_offset = 1;

            this.keys_layer.addChild(key_num_text, true);            
            // Single-digit counts get a larger x offset than wider numbers.
            if (key_data["num"].i <= 9)
                key_num_text.x = 0.24f;            
            else
                key_num_text.x = 0.05f;

            key_num_text.y = 0.23f;

            y += Convert.ToInt32(key.height);
		}
		this.keys_layer.x = 0;
		// With a stack height of 40 and cells 64 high, y = (20 + 32) / 100 = 0.52.
		this.keys_layer.y = (-this.keys_layer.height / 2.0f - this.board.cell_height / 2) / -100f;
	}

	public bool hasKey(string _key_obj) 
	{
		foreach (JSONObject key_data in this.keys)
			if (key_data["type"].str == _key_obj)
				return true;
		return false;
	}
	public int numKeys () 
	{
		return this.keys.Count;
	}	

	public void changeSignAlpha(float _alpha){
		// Turns light on or off depending on if the door is closed or open
        this.the_sprite.alpha = _alpha;
		this.keys_layer.alpha = _alpha;

    }

	/// <summary>
	/// First call (current_animation empty) jumps straight to the settled open or closed state with
	/// no sound. Later calls play the sound, tutorial action and transition only when is_open
	/// changed since the last call.
	/// </summary>
	public void updateAnimations()
	{
		// Prevent errors where some door don't have the_back_gfx
		if (this.the_back_gfx == null)
		{
			return;
		}		

		if (this.current_animation == string.Empty)
		{
			// Sign alpha is 0 when opened from the other side, 0.5 when opened here and 1 when
			// closed.
			this.was_open = this.is_open; 
			
			// Doors are either closed or open at init		
			if (this.is_open == true)
			{			
				// Turn on light
				if (this.opened_in_the_other_side == true)				
					this.changeSignAlpha(0);				
				else				
					this.changeSignAlpha(0.5f);
				
				this.current_animation = "open";

				if (ModulesConfig.getState("animated_doors"))
					this.the_back_gfx.playAnimation("open");	
				else
					this.the_back_gfx.visible = false;
			}
			else
			{
				// Turn off light
				this.changeSignAlpha(1);

				this.current_animation = "close";

				if (ModulesConfig.getState("animated_doors"))
					this.the_back_gfx.playAnimation("close");	
				else
					this.the_back_gfx.visible = true;
			}

			return;
		}			


		// Change animations if the state has changed
		if (this.is_open != this.was_open)
		{
			this.was_open = this.is_open;

			if (this.is_open == true)
			{
				Sounds.play("Rock_Door_Opens");		
				this.board.tutorialAction("DOOR_UNLOCKED");							

				// Turn on light
				if (this.opened_in_the_other_side == true)				
					this.changeSignAlpha(0);			
				else				
					this.changeSignAlpha(0.5f);
				

				this.current_animation = "opening";


				if (ModulesConfig.getState("animated_doors"))				
					this.the_back_gfx.playAnimation("opening", 1, 0, 0, delegate()
					{
						this.current_animation = "open";
						this.the_back_gfx.playAnimation("open");	
					});
				else
					this.the_back_gfx.visible = false;
			}
			else
			{
				Sounds.play("Rock_Door_Closes");
				this.board.tutorialAction("DOOR_LOCKED");
				
				// Turn off light
				this.changeSignAlpha(1);

				this.current_animation = "closing";

				if (ModulesConfig.getState("animated_doors"))
					this.the_back_gfx.playAnimation("closing", 1, 0, 0, delegate()
					{
						this.current_animation = "close";
						this.the_back_gfx.playAnimation("close");	
					});
				else
					this.the_back_gfx.visible = true;
			}
		}
	}
	
	public bool isHeroOverThisDoor()
	{		
		if(game == null || game.hero == null )
			return false;
		
		if ( game.hero.whichDoorIsHere() != "" && (game.hero.whichDoorIsHere() == this.getSideOfBoard(this.board )))
			return true;
		
		return false;
	}

	/// <summary>
	/// updateState2 must run first so updateAnimations sees the new is_open.
	/// </summary>
	public bool updateState(List<CurrentAdjancency> _player_keys)
	{
		bool ret = updateState2(_player_keys);
		updateAnimations();
		return ret;
	}

	/// <summary>
	/// force_close wins outright. Otherwise force_open, force_all_doors_open or the hero standing
	/// on the door opens it regardless of keys. Failing that, it opens only when every key
	/// requirement is matched by some entry of the same type with num at least the required count.
	/// A door with no keys meets its conditions and is hidden.
	/// </summary>
	public bool updateState2 (List<CurrentAdjancency> _player_keys)
	{
		if (this.force_close == true)
		{
			this.alpha = 0;
			return this.is_open = false;
		}

		// Previous open state; the energy counter is reset only on a closed-to-open change.
		bool just_opened = this.is_open;

		this.is_open = false;
		this.is_really_open = false;    
		
		bool conditions_met = true;
		if (this.keys.Count <= 0) this.visible = false;
		foreach	(JSONObject key_data in this.keys)
		{        
			bool has_this_key = false;
			foreach (CurrentAdjancency player_key in _player_keys)
			{
				if ((player_key.type == key_data["type"].str) && (player_key.num >= key_data["num"].i)) has_this_key = true;
			}

			if (has_this_key == false)
				conditions_met = false;
		}

		// Reflects key conditions only, so a forced-open door is still saved by its key state.
		if (conditions_met) this.is_really_open = true;     
		

		//if hero is on the top of the object and is opposite to the door, lets open the door

		// Check if the hero is on the appropiate side by checking where he is, not just the key collision square 
		// EG, when the hero is at the top of key 1, 1 in room 0, 0 he makes key -1 of room 0, 0 key-collide with the door at left
		// The less worse thing about this... if we remove this and tweak map generator so that it doesnt generate map 'hallways' of this sort
		// we may be able to take both parts of the 'or out'
		if (this.force_open == true || (this.game != null && this.game.force_all_doors_open == true) || this.isHeroOverThisDoor())
		{
			this.is_open = true;
			return this.is_open;
		}

		if (conditions_met == false)
		{
			return false;
		}

		this.is_open = true;
		if (just_opened == false)
		{
			if (this.game.energy_since_last_unlock > 0)
			{
				Main.log("door unlocked, energy used since last unlock: " + this.game.energy_since_last_unlock);
				Main.log("total energy used so far: " + this.game.total_energy_used);
			}

			this.game.energy_since_last_unlock = 0;
		}
		
		return this.is_open;
	}

	public bool isOpen() 
	{
		return this.is_open;
	}
	public void forceOpen() 
	{
		// Cant force open doors on the tutorial
		if(this.game != null && this.game.game_mode == "tutorial")
			return;
		
		this.force_open = true;
		this.force_close = false;
		// Empty key list; the forced flags decide the result.
		this.updateState(new List<CurrentAdjancency>());
	}
	public void forceClose () 
	{
		this.removeKeyGfx();
		this.force_open = false;
		this.force_close = true;
		this.updateState(new List<CurrentAdjancency>());
	}
	public void openedInOtherSide() 
	{
		this.opened_in_the_other_side = true;
		this.forceOpen();
	}

	public override JSONObject generateSaveData()
	{
		JSONObject ret = new JSONObject();
		ret.SetField("type", "door");
		ret.SetField("dest_room_x", this.dest_room_x);
		ret.SetField("dest_room_y", this.dest_room_y);
		ret.SetField("dest_cell_x", this.dest_cell_x);
		ret.SetField("dest_cell_y", this.dest_cell_y);

		JSONObject keys_data = new JSONObject();
		keys_data.list = new List<JSONObject>();
		foreach (JSONObject key in this.keys)
		{
			keys_data.Add(key);
		}

		ret.SetField("keys", keys_data);
		ret.SetField("is_open", this.is_really_open);
		ret.SetField("cardinality", this.cardinality);

		return ret;
	}

	public override void getLoadData(JSONObject _obj){
	}

	/// <summary>
	/// Right or down within 4 cells of those edges, left or up within 2 cells of the others,
	/// checked in that order. With a board width of 20, cell_x 16 or more is right; corner cells
	/// report right or down.
	/// </summary>
	public string getSideOfBoard (Board _board)
	{
		if (this.tile.cell_x >= (_board.board_width - 4))
			return "right";
		else if (this.tile.cell_y >= (_board.board_height - 4))
			return "down";
		else if (this.tile.cell_x <= 2)
			return "left";
		else if (this.tile.cell_y <= 2)
			return "up";
		Funcs.assert_fail("Don't know door direction of " + this.tile);
		return "[unknown]";
	}

	/// <summary>
	/// Looks one step beyond the destination cell in the direction of this door's side.
	/// </summary>
	public JSONObject getObjectBlockingDest(Board _board, World _world) {
		// Return the game object in the other room where this door leads to, that should be taken out of the way
		// to make the door work		
		Dictionary<string, int> inc = Game.s_directions[getSideOfBoard(_board)];

		int dest_x = this.dest_cell_x + inc["x"];
		int dest_y = this.dest_cell_y + inc["y"];

		return _world.getObjectAt(this.dest_room_x, this.dest_room_y, dest_x, dest_y);
	}
}
