/*
 * Tracks which boosts the player owns, has equipped, or has automatically applied, and turns them
 * into summed numeric properties that other code reads by name. Owned boosts are also placed as
 * objects on tables in a boost room, whose rooms are kept in a small World serialized into
 * Main.boost_room_data. addBoostToRoom loads each listed room, puts the boost on the first free
 * slot and saves the room back. useBoost, removeLatestBoost and the autoselected add/remove calls
 * each rebuild boostProperties, so getBoostsProperties always reflects the current lists.
 * startNewCareer empties the lists and refills the room from a random share of previously owned
 * boosts, recording the rest as seen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class Boosts
{
	// --------------------------------------------------------------------------------------------
    // CONSTANTS          
    public const int BOOST_WORLD_WIDTH = 4; 
    public const int BOOST_WORLD_HEIGHT = 2; 

    // --------------------------------------------------------------------------------------------
    // VARS          
    public List<string> all_boosts = new List<string>();
    /// <summary>
    /// Equipped boosts in the order they were equipped; removeLatestBoost takes from the end.
    /// </summary>
    public List<string> boosts_in_use = new List<string>();	
    /// <summary>
    /// Boosts whose config marks them autoselected; they count toward boostProperties without being
    /// equipped.
    /// </summary>
    public List<string> autoselected_boosts = new List<string>();	
    /// <summary>
    /// Per-property integer totals derived from boosts_in_use and autoselected_boosts;
    /// updateBoostsProperties replaces it wholesale, so direct edits are lost on the next rebuild.
    /// </summary>
    public JSONObject boostProperties = new JSONObject();	
    /// <summary>
    /// Set, together with the start coordinates, only when useBoost is called with _from_table
    /// true; nothing in this class clears it.
    /// </summary>
    public bool justAddedBoost;
    public float justAddedBoost_x, justAddedBoost_y;
    

    // --------------------------------------------------------------------------------------------
    // INIT         
    public Boosts() 
    {
    }

    // --------------------------------------------------------------------------------------------
    // DATA              
    private static List<List<int>> s_boost_rooms = new List<List<int>>() {
        new List<int> { 2, 0, 0 },
        new List<int> { 3, 0, 1 },
        new List<int> { 1, 0, 0 },
        new List<int> { 0, 0, 0 },
    };

    // --------------------------------------------------------------------------------------------
    // FUNCS               
    public bool hasBoost(string _type)
    {
        return all_boosts.Contains(_type);
    }
    /// <summary>
    /// Places a newly owned boost on the first free slot found while walking s_boost_rooms in
    /// order, and adds it to all_boosts only once a slot is filled, so a boost with no free slot is
    /// not recorded as owned.
    /// </summary>
    public void addBoostToRoom(string _type)
    {
        // Add a boost to the renowned house
        
        // Checks 
        if (hasBoost(_type))
        {
            Main.error("addBoostToRoom: already have this boost: " + _type);
            return;
        }

        // Variables
        Game game = Main.game;
        // Called before loadState reads Main.boost_room_data.
        Main.initBoostRoom();
        // Decides which kind of slot is searched: autoselected boosts go only to tables in a room
        // whose type is 1, others to BOOST_TABLE objects in any room.
        bool is_autoselected = this.isBoostAutoselected(_type);  
        Main.scribing.trackBoostReceived(_type);
        World world = new World(game, Boosts.BOOST_WORLD_WIDTH, Boosts.BOOST_WORLD_HEIGHT);
        world.loadState(Main.boost_room_data);
        // A scratch board reused for each room; it is swapped for the live board when the player
        // is standing in that room.
        Board board = Board.createEmptyBoard(game);

        // Add the boost in the first room that has an empty 'boost position'
        foreach (List<int> room in Boosts.s_boost_rooms)
        {
            // Each entry is room x, room y and a room type. With the current list, a normal boost
            // tries rooms (2,0), (3,0), (1,0), (0,0) in that order, while an autoselected boost
            // can only land in (3,0).
            int x = room[0], y = room[1], type = room[2];
            // When the running game is showing this very room, edits go straight to the live board
            // so they appear at once; loading from the world would produce a second, stale copy.
            if (Main.game != null && Main.game.game_mode == "boost_room" && x == Main.game.room_x && y == Main.game.room_y)
            {
                // We are currently in the boost room, so use its existing board
                board = Main.game.board;
            }
            else
            {
                // If the previous room used the live board, a new scratch board is made so that
                // clear() below does not wipe what the player is looking at.
                if (Main.game != null && board == Main.game.board)
                    board = Board.createEmptyBoard(game);
                board.clear();
                world.load(board, x, y);
            }

            if (is_autoselected)
            {
                // Put it in an empty 'autoselected boost' position
                if (type == 1)
                {
                    // Autoselect slots form a grid of 2 rows by 8 cells at x 3..10, y 3..4, filled
                    // row by row: with five tables already holding boosts, the sixth goes to (8,3)
                    // and the ninth to (3,4).
                    for (int table_y = 0; table_y < 2; table_y++)
                    {
                        for (int table_x = 0; table_x < 8; table_x++)
                        {
                            int refx = 3 + table_x;
                            int refy = 3 + table_y;
                            DORLERIO_GameObject table = board.getObjectAt(refx, refy);   
                            if (table == null)
                            {
                                // Missing tables are created on demand; the null check below
                                // covers a creation that yields nothing.
                                table = board.createObjectAt(refx, refy, "boost_room_table_autoselect");
                            }
                            if (table != null)
                            {
                                // Add charm here
                                if (table.getObjectOnTopAt(0, 0) == null)
                                {
                                    JSONObject data = new JSONObject();
                                    data.SetField("unseen_highlight", true);
                                    table.addObjectOnTop(_type, 0, 0, data);

                                    // Also records it as autoselected, which recomputes
                                    // boostProperties straight away.
                                    this.addAutoselectedBoost(_type);

                                    // The room is saved and the scratch board destroyed only when
                                    // it is not the live room; the live board is left in place.
                                    if (Main.game == null || (Main.game.game_mode == "boost_room" && x == Main.game.room_x && y == Main.game.room_y) == false)
                                    { 
                                        world.save(board, x, y, null);
                                        Main.boost_room_data = world.serialize();
                                        board.destroy();
                                    }

                                    all_boosts.Add(_type);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            else
            { 
                // Normal boosts go on any BOOST_TABLE in the room, checking each of its
                // getPartsWidth slots along row 0.
                foreach (DORLERIO_GameObject table in board.objects_list)
                {
                    if (table.groupType() == "BOOST_TABLE")
                    {
                        for (int boost_index = 0; boost_index < table.getPartsWidth(); boost_index++)
                        {

                            // Add boost here
                            if (table.getObjectOnTopAt(boost_index, 0) == null)
                            {
                                JSONObject data = new JSONObject();
                                data.SetField("unseen_highlight", true);
                                DORLERIO_GameObject boost = table.addObjectOnTop(_type, boost_index, 0, data);
                                
                                // Save the room
                                world.save(board, x, y); 
                                Main.boost_room_data = world.serialize();

                                // The UI will display the new boost when we're back on the boost room
                                if (Main.game != null && Main.game.game_mode == "boost_room")
                                {
                                    // While in the boost room, the running game's own world also
                                    // gets the updated room, so leaving and returning shows the
                                    // new boost.
                                    Main.game.world.save(board, x, y);
                                }

                                all_boosts.Add(_type);
                                // Only a scratch board is destroyed, never the live one.
                                if (Main.game == null || board != Main.game.board)
                                    board.destroy();
                                return;
                            }
                        }                  
                    }
                }
            }
            }
        
        // Reached when every listed room is full; all_boosts is left unchanged.
        Main.error("addBoostToRoom: couldnt find an empty table to add boost: " + _type);
    }

    /// <summary>
    /// Returns the summed value of one property over the equipped and autoselected boosts, or 0
    /// when none contributes it. For example, two equipped boosts each giving more_strength 1 yield
    /// 2.
    /// </summary>
    public int getBoostsProperties(string _property)
    {
        this.checkIfValidBoostProperty(_property, "getBoostsProperties");
        if (this.boostProperties.HasField(_property) == false)
            return 0;		
        return Funcs.JSONToInt(this.boostProperties[_property]);
    }

	/// <summary>
	/// Counts slots needed for autoselected charms: the configured number outside boosts_order,
	/// plus each boosts_order entry whose object_types entry has autoselected set to true.
	/// </summary>
	public static int numPossibleAutoselectedCharms()
    {
        // See how many potential auto-selected charms there are
        long num_possible_auto_selected_charms = 0;

        // See how many are defined from specific_config.js
        num_possible_auto_selected_charms += Assets.getConfig("num_auto_boosts_not_in_boosts_order").i;   
        
        // See how many are defined in boosts order, and are supposed to be in the boost room
        foreach (JSONObject boost in Assets.getConfig("boosts_order").list)
        {
            string type = boost.str;        
            JSONObject object_type_json = Assets.getConfig("object_types")[type];  
            if (object_type_json.HasField("autoselected") == true 
                && object_type_json["autoselected"].b == true)
                num_possible_auto_selected_charms++;
        }            

        return Convert.ToInt32(num_possible_auto_selected_charms);
        
    }

    // Load and save
    public JSONObject serialize()        
    {
        // Only the three lists are stored; boostProperties is derived, and deSerialize rebuilds
        // it.
        JSONObject data = new JSONObject();
        data.SetField("all_boosts", Funcs.JSONFromList(all_boosts));
        data.SetField("boosts_in_use", Funcs.JSONFromList(boosts_in_use));
        data.SetField("autoselected_boosts", Funcs.JSONFromList(autoselected_boosts));
        
        return data;
    }
    public void deSerialize(JSONObject _state)
    {
        // With a null state the lists keep their current values, but the totals are still
        // recomputed.
        if (_state != null)
        {
            this.all_boosts = Funcs.JSONToList<string>(_state["all_boosts"]);
		    this.boosts_in_use = Funcs.JSONToList<string>(_state["boosts_in_use"]);		
		    this.autoselected_boosts = Funcs.JSONToList<string>(_state["autoselected_boosts"]);  
        }

        this.updateBoostsProperties();

    }

    public int numBoostsInUse()
    {
        return this.boosts_in_use.Count;
    }

    /// <summary>
    /// A boost whose config has no autoselected field counts as not autoselected.
    /// </summary>
    public bool isBoostAutoselected(string _type)
    {
        JSONObject object_types = Assets.getConfig("object_types");	
        JSONObject boost_info = object_types[_type];

        if (boost_info == null)
            Main.error("isBoostAutoselected: object '" + _type + "' is not defined");

        if (boost_info.HasField("autoselected") == false)
            return false;

        return boost_info["autoselected"].b;
    }

    /// <summary>
    /// Equips a boost by appending it to boosts_in_use, then refreshes the UI, totals and tracking
    /// in that order.
    /// </summary>
    public void useBoost(string _type, int _ini_x, int _ini_y, bool _from_table = true)
    {
        this.boosts_in_use.Add(_type);

        if (_from_table == true)
        {
            this.justAddedBoost = true;
            this.justAddedBoost_x = _ini_x;
            this.justAddedBoost_y = _ini_y;
        }
        // The UI is refreshed only while a game with a UI exists.
        if (Main.game != null && Main.game.the_ui != null)
            Main.game.the_ui.updateBoostsGFX(this.boosts_in_use);

        this.updateBoostsProperties();

        Main.scribing.trackBoostEquip(_type, _from_table);
    }

    public bool isUsingBoost(string _type)
    {
        return this.boosts_in_use.IndexOf(_type) != -1;
    }

    public bool hasAutoselectedBoost(string _type)
    {
        return this.autoselected_boosts.IndexOf(_type) != -1;
    }

    /// <summary>
    /// Ignores a type that is already in the list, so totals are not counted twice.
    /// </summary>
    public void addAutoselectedBoost(string _type)
    {
        if (this.hasAutoselectedBoost(_type))   
            return;

        this.autoselected_boosts.Add(_type);
        this.updateBoostsProperties();
    }

    /// <summary>
    /// Unequips the most recently equipped boost and returns its type, or null when nothing is
    /// equipped.
    /// </summary>
    public string removeLatestBoost()
    {
        if (this.numBoostsInUse() > 0)
        {
            string type = this.boosts_in_use[this.boosts_in_use.Count - 1];
            this.boosts_in_use.RemoveAt(this.boosts_in_use.Count - 1);

            if (Main.game != null && Main.game.the_ui != null)
                Main.game.the_ui.updateBoostsGFX(this.boosts_in_use);

            this.updateBoostsProperties();

            Main.scribing.trackBoostUnequip(type);
            return type;
        }  

        return null;  
        

    }	    
    /// <summary>
    /// Removes the type from autoselected_boosts and recomputes totals; the object on its table and
    /// all_boosts are left as they are. Returns the type it was given.
    /// </summary>
    public string removeAutoSelectedBoostFromRoom(string _type)
    {
        this.autoselected_boosts.Remove(_type);
        if (Main.game != null && Main.game.the_ui != null)
            Main.game.the_ui.updateBoostsGFX(this.boosts_in_use);

        this.updateBoostsProperties();

        return _type;
    }

    /// <summary>
    /// Whitelist of property names used by boost configs; a known name does nothing and an unknown
    /// one goes to Main.error with the caller's label. A new property must be added here.
    /// </summary>
    public void checkIfValidBoostProperty(string _property, string _from)
    {
        switch (_property)
        {
            case "all_food_gives_more_energy":
            case "all_food_gives_less_energy":
            case "big_food_gives_more_energy":
            case "big_food_gives_less_energy":                
            case "spirits_turn_dark_earlier":
            case "spirits_turn_dark_later":
            case "more_spirits_in_map":
            case "less_spirits_in_map":		
            case "more_parents_in_map":
            case "less_parents_in_map":
            case "more_kids_in_map":
            case "less_kids_in_map":		
            case "increase_difficulty_percentage":
            case "decrease_difficulty_percentage":		
            case "add_one_boost":
            case "add_one_object_ban":    
            case "earn_more_resources_percentage":
            case "earn_less_resources_percentage":
            case "earn_more_copper_percentage":
            case "earn_less_copper_percentage":
            case "earn_more_rice_percentage":
            case "earn_less_rice_percentage":		
            case "earn_more_medicine_percentage":
            case "earn_less_medicine_percentage":		
            case "earn_more_berry_percentage":
            case "earn_less_berry_percentage":
            case "earn_more_rabbit_percentage":
            case "earn_less_rabbit_percentage":
            case "open_player_house":			
            case "more_strength":				
            case "less_energy_percentage":	
            case "unlock_hard_mode":
            case "more_energy_pts":
            case "increase_damage_pts":
                break;

            case "more_butterflies_percentage":
            case "less_butterflies_percentage":
            break;

            default:
                Main.error(_from + ": unknown boost property: " + _property);
                break;
        }
    }

    /// <summary>
    /// Rebuilds totals from scratch: a boost that is both equipped and autoselected contributes
    /// twice.
    /// </summary>
    public void updateBoostsProperties()
    {
        this.boostProperties = new JSONObject();		
        foreach (string type in this.boosts_in_use)
            this.addBoostToTotal(type);        
        foreach (string type in this.autoselected_boosts)
            this.addBoostToTotal(type);        
    }

    /// <summary>
    /// Adds each integer under the boost's config "boosts" object to the running totals. For
    /// example, more_strength at 2 plus a boost giving 1 becomes 3. A type missing from
    /// object_types, or one with no boosts field, is reported and skipped.
    /// </summary>
    public void addBoostToTotal(string _boost_type)
    {
        JSONObject object_strings = Assets.getConfig("object_types");	
        
        if (object_strings.HasField(_boost_type) == false)
        {
            Main.error("boost object type " + _boost_type + " is not defined");
            return;
        }
        
        JSONObject boost_object_type = object_strings[_boost_type];
        JSONObject boost_object_type_boosts = boost_object_type["boosts"];
        if(boost_object_type_boosts == null)
        {
            Main.error("boost object type " + _boost_type + " doesnt have boosts defined");
            return;
        }
        foreach (string prop in boost_object_type_boosts.keys)
        {
            this.checkIfValidBoostProperty(prop,"boost type " + _boost_type);			
            
            if (this.boostProperties.HasField(prop) == false)
                this.boostProperties.AddField(prop, boost_object_type_boosts[prop].i);
            else
                this.boostProperties[prop].i += boost_object_type_boosts[prop].i;
        }
    }

    /// <summary>
    /// Picks the next boost not yet owned from boosts_order, or null when all are owned. From one
    /// year before start_randomizing_boosts_at_year onward, random picks are tried first; for
    /// example, with a threshold of 5 this starts in year 4.
    /// </summary>
    public string getNextBoostToGive()
    {
        if (Assets.getConfig("boosts_order") == null)
        {
            Main.error("getNextBoostToGive: boosts_order is undefined");
            return null;
        }

        List<string> boosts = Funcs.JSONToList<string>(Assets.getConfig("boosts_order"));

        // After a certain year, start giving out boosts in a random order to make the game more interesting
        if (Main.current_year >= Assets.getConfig("start_randomizing_boosts_at_year").i - 1)
        {
            // Random draws are capped at ten per listed boost (200 for 20 boosts); if none hits an
            // unowned one, the ordered scan below decides.
            int tries = boosts.Count*10;
            while(tries-- > 0)
            {
                string boost = Funcs.randomArrayElement(boosts);
                if (this.hasBoost(boost) == false)
                    return boost;
            }
        }

        // Otherwise, give out boosts in the regular order that boosts_order defines 
        foreach (string boost in boosts)
        {
            if (this.hasBoost(boost) == false)
                return boost;
        }
        return null;
    }

    // Give a random boost that has been previously seen (for testing mode)
    public string getRandomSeenBoostToGive()
    {
        // Candidates are seen boosts that the player does not currently own.
        List<string> not_received_boosts = new List<string>();

        // Keep a list of boosts that the player hasn't received yet
        if (this.getSeenBoosts().list != null)
        {
            foreach (JSONObject boost in this.getSeenBoosts().list)
            {
                if (this.hasBoost(boost.str) == false)
                    not_received_boosts.Add(boost.str);
            }
        }

        // If the player has received all boosts
        if (not_received_boosts.Count == 0)
            return null;        

        return not_received_boosts[Convert.ToInt32(UnityEngine.Random.value * (not_received_boosts.Count - 1))];    
    }

    // Special NPC variable that keeps track of all the boosts the player was seen in the boost room
    public JSONObject getSeenBoosts()
    {
        // The seen list lives in the eternal NPC state under "$Boosts.as" rather than in
        // serialize(); on first access it is created as an empty array.
        if (Main.npcs.getEternalNPCState("$Boosts.as").HasField("seen_boosts") == false)
        {
            Main.npcs.getEternalNPCState("$Boosts.as").SetField("seen_boosts", new JSONObject());
            Main.npcs.getEternalNPCState("$Boosts.as")["seen_boosts"].list = new List<JSONObject>();
        }

        return Main.npcs.getEternalNPCState("$Boosts.as")["seen_boosts"];
    }

    // When the player goes through the boost room, add new boosts to the ones in the special list
    private void addSeenBoosts(List<string> _boosts)
    {
        // obj is changed in place; the list copy is only for membership tests and is updated too,
        // so a name repeated in _boosts is added once.
        JSONObject obj = getSeenBoosts();
        List<string> list = Funcs.JSONToList<string>(obj);

        foreach (string boost in _boosts)
        {
            if (list.IndexOf(boost) == -1)
            {
                list.Add(boost);
                obj.Add(JSONObject.CreateStringObject(boost));
            }
        }
    }

    // Possible amount of boosts, excluding the autoselected ones
    public int getNumSelectableBoosts()
    {
        // Owned boosts, excluding those whose config marks them autoselected.
        int num_possible_boosts = 0;
        foreach (string boost in this.all_boosts)
        {
            if (this.isBoostAutoselected(boost) == false)
                num_possible_boosts++;
        }
        return num_possible_boosts;
    }


    // Used when doing a new career, so that boosts from the past career don't remain
    public void removeAllBoostsFromHouse()
    {
        // Empties every boost room: each room is loaded into a fresh board, the top objects on
        // both kinds of boost table are removed, and the room is saved. The tables themselves
        // stay, and the boost lists are not touched here.
        Game game = Main.game;
        World world = new World(game, Boosts.BOOST_WORLD_WIDTH, Boosts.BOOST_WORLD_HEIGHT);
        Main.initBoostRoom();
        world.loadState(Main.boost_room_data);
        Board board = Board.createEmptyBoard(game);

        foreach (List<int> room in Boosts.s_boost_rooms)
        {
            int x = room[0], y = room[1], type = room[2];
            if (board == null)
                board = Board.createEmptyBoard(game);       
            
            board.clear();
            world.load(board, x, y);

            List<DORLERIO_GameObject> table_decors_to_destroy = new List<DORLERIO_GameObject>();
            foreach (DORLERIO_GameObject table in board.objects_list)
            {
                if (table.groupType() == "BOOST_TABLE" || table.groupType() == "AUTOSELECTED_BOOST_TABLE")
                {
                    for (int boost_index = 0; boost_index < table.getPartsWidth(); boost_index++)
                    {
                        // Remove boost here
                        DORLERIO_GameObject boost = table.getObjectOnTopAt(boost_index, 0);
                        if (boost != null)
                        {
                            Main.log("removing boost object: " + boost.type);
                            table.removeObjectOnTop(boost);
                        }
                    }                      
                }
            }
            foreach (DORLERIO_GameObject table_decor in table_decors_to_destroy)
            {
                board.removeObject(table_decor);
            }

            world.save(board, x, y);

            // The board is destroyed and set to null each room, so the next iteration creates a
            // new one.
            board.destroy();
            board = null;
        }
        // The world is serialized once, after all rooms are saved.
        Main.boost_room_data = world.serialize();  
    }

    /// <summary>
    /// Resets boosts for a new career. Persistent boosts go back into the room first; boosts in
    /// first_boosts are kept out of the seen list and out of the random pool; then a configured
    /// percentage of the remaining pool is put back at random.
    /// </summary>
    public void startNewCareer(bool _after_winning, bool _keep_house_data)
    {
        // Boosts that persist through career change
        List<string> persistent_boosts = new List<string>();

        // Hard mode
        if (this.hasBoost("boost_unlock_hard"))
        {
            // The hard mode unlock always carries over.
            persistent_boosts.Add("boost_unlock_hard");    
        }        
        
        // One of the boosts you need to get right off the bat
        List<string> first_boosts = new List<string>() { "boost_house_key", "boost_watch_silver", "boost_watch_gold" };

        // first_boosts are excluded from the seen list; when the career did not end in a win, more
        // starter boosts are excluded too.
        if (_after_winning == false)
        {
            // Start with some boosts that will make the player have an easier time
            first_boosts.AddRange(new string[] { "boost_belt", "boost_journeyman_ranger", "boost_master_ranger", "boost_fedora" });
        }
        
        // Remove existing boosts here
        if (_keep_house_data == true)
        {
            // Randomly put some existing boosts back in the boost room
            int safety_limiter = 500;
            // Keeps a configured number of equipped boosts, 100 on easy, capped at the number
            // equipped. For example, config 2 with 5 equipped picks 2 at random, and the other 3
            // join first_boosts below. Repeated picks are skipped, with at most 500 draws in
            // total.
            int house_boosts_to_keep = Funcs.JSONToInt(Assets.getConfig("num_boosts_in_use_to_keep_when_resurrecting_from_shrine"));
            if (Assets.GetDifficulty() == Assets.Difficulty.EASY)
                house_boosts_to_keep = 100;

            house_boosts_to_keep = Mathf.Min(house_boosts_to_keep, this.boosts_in_use.Count);
  
            while(house_boosts_to_keep > 0 && safety_limiter-- > 0)
            {
                string boost = Funcs.randomArrayElement(this.boosts_in_use);

                if (persistent_boosts.IndexOf(boost) != -1)
                    continue;
                                    
                // Put in reserve first
                persistent_boosts.Add(boost);                
                house_boosts_to_keep--;
            }

            // Put the rest in reserve
            foreach (string boost in this.boosts_in_use)
            {
                // Equipped boosts that were not kept are treated like starter boosts: not marked
                // seen and not drawn again.
                if (persistent_boosts.IndexOf(boost) == -1)
                    first_boosts.Add(boost);
            }

            // Remove boosts from all rooms
            this.removeAllBoostsFromHouse();
        }
        else
        {
            // Without house data, the whole boost room state is discarded.
            Main.boost_room_data = null;
        }


        // Work with a cache holding all boosts, and once empty, reset
        List<string> boost_cache = new List<string>(this.all_boosts);
        // The lists are emptied after copying all_boosts into the cache, and before any
        // addBoostToRoom call, which would otherwise reject boosts that are still owned.
        this.all_boosts = new List<string>();
        this.boosts_in_use = new List<string>();
        this.autoselected_boosts = new List<string>();
        
        // These boosts in reserve don't get counted as seen
        foreach (string boost in first_boosts)
        {
            // Remove from the cache
            int boost_index = boost_cache.IndexOf(boost);
            if (boost_index != -1)
                boost_cache.RemoveAt(boost_index);
        }

        // Whatever is left in the cache is recorded as seen.
        this.addSeenBoosts(boost_cache);        

        // The count starts at the cache size and drops by one per persistent boost; for example, a
        // cache of 10 with 2 persistent boosts leaves 8.
        int num_boosts_left = boost_cache.Count;

        // Put persistent boosts back
        foreach (string boost in persistent_boosts)
        {
            num_boosts_left--;
            this.addBoostToRoom(boost);
        }

        // Add remaining boosts
        {
            float percentage_to_keep;
            if (_after_winning == true)
            {
                percentage_to_keep = Assets.getConfig("percentage_of_house_boosts_to_keep_when_winning_career").f;
            }
            else if (_keep_house_data == true)
            {   
                percentage_to_keep = Assets.getConfig("percentage_of_house_boosts_to_keep_when_resurrecting").f;
                if (Assets.GetDifficulty() == Assets.Difficulty.EASY)
                    percentage_to_keep = 100;

            }
            else
            {          
                percentage_to_keep = Assets.getConfig("percentage_of_house_boosts_to_keep_when_dying").f;
            }

            // Scaled by the chosen percentage and rounded; 8 at 50 gives 4, and 7 at 50 gives 3.5,
            // which Convert rounds to the even 4.
            num_boosts_left = Convert.ToInt32(num_boosts_left * percentage_to_keep / 100);

            string boost = "";                              
            while (num_boosts_left-- > 0)
            {
                int safety_limiter = 500;
                // Up to 500 random draws to find a cache boost that is not already owned; a boost
                // is placed only when the loop breaks with draws left.
                while(safety_limiter-- > 0)
                {
                    // Obtain a random boost
                    boost = Funcs.randomArrayElement(boost_cache);

                    // Return if they don't already have it
                    if (this.hasBoost(boost) == false)
                    {
                        break;
                    }
                }

                if (safety_limiter > 0)                  
                    this.addBoostToRoom(boost);
            }
        }
    }   
}
