/*
 * Drives the player character on the board grid. It turns direction input into steps, bumps, room
 * exits and door walks, and handles grabbing, throwing, dropping and teleporting carried objects.
 * It also keeps the hero's energy and the history of why that energy changed. move is the main
 * path: each press becomes a room exit through a door, a walk (energy cost, eating walk-over
 * objects, carried items following), or a bump (sounds, hints, mode-specific dialogs, recoil and
 * wobble animations). Most energy changes go through addEnergy, which records an EnergyEvent that
 * dieNow later reads to word the death message, and which drives the floating number and the hurt
 * tint. Carried objects live in the inherited items list: grab fills it, while launchCarriedItems
 * and the drop and release methods empty it. Several flows raise game.waiting_important_animation
 * and lower it again in a callback, so each increment here has a matching decrement on its
 * completion path.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using Rewired;

/// <summary>
/// The hero uses the inherited tile, board, items and sprite members. The constructor stores the
/// newest instance in a static field so the static CanDrop can reach it without a reference.
/// </summary>
public class Hero : DORLERIO_GameObject
{
    /// <summary>
    /// Energy at or below this value makes isWeak true. It is also the divisor that scales walking
    /// speed down while carrying in move.
    /// </summary>
    public const float WEAK_ENERGY = 10.0f;

    /// <summary>
    /// The door under the hero's tile, or null when there is none. checkIfOverDoor refreshes it,
    /// and move refreshes it again after each step. move reads it to decide whether a step toward
    /// the board edge leaves the room, and to skip the step's energy cost while standing on a door.
    /// </summary>
    private Door over_door;
    /// <summary>
    /// Backing store for the energy property. It is written through that property, which caps it at
    /// max_energy; the zero floor is applied in addEnergy.
    /// </summary>
    private float __energy;

    /// <summary>
    /// The recoil animation that runs after walking into a blocked cell. While this or
    /// animation_bump_object is non-null, move does not report the bump to scribing again.
    /// </summary>
    public ProceduralAnimationMove animation_hit_wall;
    /// <summary>
    /// The wobble of a bumped object without its own bump animation. Its frame callback sets this
    /// field back to null when the wobble ends or when the object loses its tile.
    /// </summary>
    public ProceduralAnimationFunction animation_bump_object;
    /// <summary>
    /// The last direction the hero faced. move only changes scaleX when the new direction is
    /// horizontal and differs from this one.
    /// </summary>
    private string direction = "right";
    /// <summary>
    /// The direction of the recoil in progress, or empty when none is running. move starts a new
    /// recoil only for a different direction, so holding one key against a wall does not restart it
    /// every press.
    /// </summary>
    public string hit_wall_direction = string.Empty;
    /// <summary>
    /// The weak state at the previous step. move compares it with isWeak to switch between weak and
    /// normal walk animations when energy crosses the threshold.
    /// </summary>
    public bool was_weak;

    /// <summary>
    /// Counts consecutive carrying steps for incrementCarryHurt's escalating feedback. It is reset
    /// to 0 on a throw and on a step taken with empty hands, and while it is nonzero CanDrop
    /// refuses to drop.
    /// </summary>
    public int num_steps_hurt_carrying;
    /// <summary>
    /// Starts at 1, so CanDrop refuses until this is reset to 0. That happens after a step with
    /// empty hands, or after a throw in which every carried item was pushed. Carrying steps
    /// increase it.
    /// </summary>
    private int num_steps_carrying = 1;

    /// <summary>
    /// Per hint id, the indexes of hints already shown. The id is the object type, optionally
    /// followed by "_with_state_" and the state. hintBumpedObject passes the list by ref to
    /// pickRandomNonRepeating so the same hint is not drawn twice in a row.
    /// </summary>
    public Dictionary<string, List<int>> hint_object_seen = new Dictionary<string, List<int>>();
    /// <summary>
    /// The last object a hint was picked for. Bumping the same object again shows no new hint. It
    /// is set even when that object has no hints.
    /// </summary>
    public DORLERIO_GameObject current_hint_object;

    /// <summary>
    /// Set by dieNow. testDie returns early once it is set, so death is handled once through
    /// testDie.
    /// </summary>
    public bool dead;

    /// <summary>
    /// The floating energy label that is still accepting merges. playEnergyChangeFX adds same-sign
    /// changes into it for 0.1 s before a new label is needed.
    /// </summary>
    private GFXTextField last_shown_energy_txt;
    /// <summary>
    /// The running total shown in last_shown_energy_txt. It is reset to 0 when the merge window
    /// closes.
    /// </summary>
    private float last_shown_energy;

    /// <summary>
    /// The index of the idle variation last requested, or -1 after a reset. setIdleAnimation only
    /// draws a random variation when this is 0.
    /// </summary>
    private int previous_idle_variation_index = -1;

    /// <summary>
    /// Set by tryToGrabObject when its scan met an object it could not take. grab reads it after
    /// each direction to decide whether to play the fail sound.
    /// </summary>
    public bool tested_object_that_cant_be_grabbed = false;

    /// <summary>
    /// The position in the merged female and male combination list that the next forced reveal will
    /// use. It advances by one per forced reveal, so repeated forced reveals step through every
    /// look in order.
    /// </summary>
    public static int forceRevealOffset;
    /// <summary>
    /// When true, the next reveal ignores the random pick and uses forceRevealOffset, then clears
    /// this flag.
    /// </summary>
    public static bool forceReveal;
  
    /// <summary>
    /// Stores game and board and tries to cache the UI's sad flag; this can fail if Main.game or
    /// its UI does not exist yet, and update retries. It then makes this hero the static Instance,
    /// replacing any earlier one.
    /// </summary>
    public Hero(Game _game, Board _board, string _type = "hero")
        : base (_type)
    {

        game = _game;
        board = _board;

        initializeLastHeroSad();
        
        Instance = this;
    }

    /// <summary>
    /// The most recently constructed hero. It is read by CanDrop and
    /// dropCarriedItemsWithoutThrowing.
    /// </summary>
    private static Hero Instance = null;


    /// <summary>
    /// Reads return the stored value directly. Writes are capped at the config value max_energy but
    /// not floored, so callers that subtract must clamp at zero themselves, as addEnergy does.
    /// </summary>
    public float energy
    {
        get { return __energy; }
        set
        {
            __energy = value;
            // Example: with max_energy 100, setting 130 stores 100, while setting -5 stores -5.
            if (__energy > Assets.getConfig("max_energy").f)
            {
                __energy = Assets.getConfig("max_energy").f;
            }
        }
    }

    /// <summary>
    /// A static gate for dropping in place. It refuses when there is no hero, when the hero or any
    /// carried item stands on a door, when nothing is carried, or while either carry counter is
    /// nonzero. Only the counter case can show feedback. Calling checkIfOverDoor here also
    /// refreshes the hero's over_door as a side effect.
    /// </summary>
    public static bool CanDrop(bool show_error = false)
    {
        if (Instance == null)
        {
            return false;
        }

        // The tile null check comes first because checkIfOverDoor reads the hero's tile without
        // checking it.
        if (Instance.tile != null && Instance.checkIfOverDoor())
        {
            return false;
        }
        if (Instance.items == null)
        {
            return false;
        }
        if (Instance.items.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < Instance.items.Count; i++)
        {
            if (Instance.items[i].checkIfOverDoor())
            {
                return false;
            }
        }

        // Example: after grabbing, a single carrying step makes both counters nonzero, so the drop
        // is refused until a throw resets them.
        if (Instance.num_steps_hurt_carrying != 0 || Instance.num_steps_carrying != 0)
        {
            // The tutorial counts failures silently. Elsewhere, the "must_throw" chatter appears
            // above the hero only while fewer than three failures have been counted, and every
            // refusal with show_error adds to the count.
            if (show_error && Main.game.game_mode != "tutorial")
            {
                if (Main.scribing.getDropFailAmount() < 3)
                {
                    Main.game.the_ui.showChatter(Instance, Assets.translate("must_throw"), 0, -Instance.height);
                }
                Main.scribing.incrementDropFail();
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the hero's cell is written, under a "tile" object with cell_x and cell_y. Energy,
    /// carried items and appearance are not included, and load below has an empty body.
    /// </summary>
    public JSONObject serialize()
    {
        JSONObject state = new JSONObject();
        state.SetField("tile", new JSONObject());
        state["tile"].SetField("cell_x", tile.cell_x);
        state["tile"].SetField("cell_y", tile.cell_y);

        return state;
    }

    public void load(JSONObject _state)
    {
    }

    /// <summary>
    /// Drops the door and hint references before the base class tears down the object itself.
    /// </summary>
    public override void destroy()
    {
        over_door = null;

        current_hint_object = null;

        base.destroy();
    }

    public float getEnergy()
    {
        return energy;
    }

    /// <summary>
    /// Returns the newest recorded EnergyEvent, or null when none has been recorded. addEnergy
    /// appends to the list on every non-zero change and this class never trims it, so the last
    /// entry is the most recent cause.
    /// </summary>
    private EnergyEvent lastEnergyReason()
    {
        if (energy_reasons.Count == 0)
        {
            return null;
        }

        return energy_reasons[energy_reasons.Count - 1];
    }

    /// <summary>
    /// Tries three wordings in order: the custom death message "custom_death_message_&lt;id&gt;"
    /// from the reason type's object text, then the translated "death_format_&lt;id&gt;" with the
    /// type's display name as its parameter, then logs and returns null. Example: for
    /// EnergyEvent("carrying", T), where T is the carried type, the T-specific custom message wins
    /// if it is non-empty; otherwise "death_format_carrying" is filled with T's name.
    /// </summary>
    private string formatDeathReason(EnergyEvent _reason)
    {
        if (_reason != null)
        {
            string death_custom = Assets.objectTextGetString(_reason.type, "custom_death_message_" + _reason.id);
            if (death_custom != string.Empty)
            {
                return death_custom;
            }

            string key = "death_format_" + _reason.id;
            if (Assets.isTranslateText(key))
            {
                string the_name = Assets.objectTextName(_reason.type);
                return Assets.translate(key, new List<string>() { the_name });
            }
        }

        // Reached both for a null reason and for a reason with neither text, so the restart dialog
        // may receive null.
        Main.log("Untranslated death reason " + _reason);
        return null;
    }

    /// <summary>
    /// Every non-zero energy change, with its final amount, in order of arrival. dieNow reads the
    /// last entry.
    /// </summary>
    private List<EnergyEvent> energy_reasons = new List<EnergyEvent>();

    /// <summary>
    /// Refuses, returning the current cell, when energy is 0 or less or when the carried items
    /// cannot all be placed in this room. dropCarriedItemsInCurrentRoom runs as part of the check,
    /// so a teleport that goes ahead always starts with empty hands.
    /// </summary>
    public override Point teleportToFixedRoom(int _room_x, int _room_y, Point _control_distance_from = null)
    {
        if (energy <= 0 || !dropCarriedItemsInCurrentRoom())
        {
            return new Point(tile.cell_x, tile.cell_y);
        }

        return base.teleportToFixedRoom(_room_x, _room_y, _control_distance_from);
    }

    /// <summary>
    /// Uses the same refusal rule as teleportToFixedRoom, returning the current room and cell. It
    /// then draws up to 20 random rooms and places the hero in the first suitable one that has an
    /// empty cell. If none qualifies, it tries once more with the farthest rejected room.
    /// </summary>
    public override TeleportRandomResult teleportToRandomRoom(int _min_distance_from_start)
    {
        TeleportRandomResult result = new TeleportRandomResult();
        if (energy <= 0 || !dropCarriedItemsInCurrentRoom())
        {
            result.room_x = game.room_x;
            result.room_y = game.room_y;
            result.cell = new Point(tile.cell_x, tile.cell_y);
            return result;
        }

        int random_room_x = 0;
        int random_room_y = 0;

        // Candidate rooms are generated into this scratch board while world_generation_stage is
        // raised. Both are undone further down before changeRoom runs.
        Board empty_board = Board.createEmptyBoard(game);
        DORLERIO_GameObject.world_generation_stage = true;

        Point cell = null;
        int tries = 20;

        // Despite the names, closest_dist and closest_point keep the rejected room with the
        // largest roomDist, because the check is "greater than".
        int closest_dist = 0;
        Point closest_point = null;
        while (cell == null && (tries--) > 0)
        {
            random_room_x = Funcs.randomNumber(0, game.world.world_width - 1);
            random_room_y = Funcs.randomNumber(0, game.world.world_height - 1);

            int test_room_dist = game.world.roomDist(random_room_x, random_room_y, -1, -1);

            // A candidate must differ from the current room in both x and y, so a far room in the
            // same row or column is rejected. Rejected draws are only kept as a fallback, and a
            // qualifying room with no empty cell is dropped without being kept.
            if (random_room_x != game.room_x && random_room_y != game.room_y && test_room_dist >= _min_distance_from_start)
            {
                game.world.load(empty_board, random_room_x, random_room_y, false, true);
                cell = empty_board.findEmptyCell(false, type, null, null, false);
            }
            else if (test_room_dist > closest_dist)
            {
                closest_dist = test_room_dist;
                closest_point = new Point(random_room_x, random_room_y);
            }
        }

        // Fallback after 20 misses. Example: if every draw shared the current row and the farthest
        // had roomDist 4, that room is loaded and searched once. If all draws were at distance 0,
        // closest_point stays null and the current room is searched.
        if (cell == null)
        {
            if (closest_point == null)
            {
                closest_point = new Point(game.room_x, game.room_y);
            }

            random_room_x = Convert.ToInt32(closest_point.x);
            random_room_y = Convert.ToInt32(closest_point.y);

            game.world.load(empty_board, random_room_x, random_room_y, false, true);

            // try again
            cell = empty_board.findEmptyCell(false, type, null, null, false);
        }

        // The scratch board is destroyed and the flag cleared before changeRoom, so the real room
        // load runs outside the generation stage.
        empty_board.destroy();
        DORLERIO_GameObject.world_generation_stage = false;

        if (cell != null)
        {
            game.changeRoom(random_room_x, random_room_y, Convert.ToInt32(cell.x), Convert.ToInt32(cell.y), false, false);
            result.room_x = random_room_x;
            result.room_y = random_room_y;
            result.cell = new Point(cell.x, cell.y);
            return result;
        }

        // Reached when even the fallback found no cell. The result looks the same as a refusal.
        result.room_x = game.room_x;
        result.room_y = game.room_y;
        result.cell = new Point(tile.cell_x, tile.cell_y);
        return result;
    }

    /// <summary>
    /// Called after each completed step in move and after every grab. It only hands off to dieNow
    /// when the hero is not already dead and energy is 0 or less.
    /// </summary>
    public void testDie()
    {
        if (dead)
        {
            return;
        }

        if (energy <= 0)
        {
            dieNow();
        }
    }

    /// <summary>
    /// An explicit _death_id is used as both the id and the type of the reason; otherwise the
    /// newest recorded energy change names the cause. The method then records the death, marks the
    /// hero dead, silences weather and glow, saves, and branches by mode. Tutorial offers a
    /// tutorial restart, timed mode runs scoring and returns to town, and any other mode shows the
    /// restart prompt with the formatted reason.
    /// </summary>
    public void dieNow(string _death_id = null)
    {
        EnergyEvent last_reason = null;

        if (_death_id != null)
        {
            last_reason = new EnergyEvent(_death_id, _death_id);
        }
        else
        {
            last_reason = lastEnergyReason();
        }

        // The remaining energy is stored as an int, so a fractional remainder is truncated or
        // rounded by Convert.ToInt32 rather than kept.
        Main.scribing.setEnergyRemaining(Convert.ToInt32(energy));
        if (last_reason != null)
        {
            Main.scribing.trackDeath(last_reason.id, last_reason.type);
        }

        dead = true;
        // In timed mode only the hero's own flag is set; the global Main.is_dead stays untouched
        // because the run ends through scoring instead.
        if (!Main.timed_mode)
        {
            Main.is_dead = true;
        }
        Sounds.play("Death_Sound");

        game.the_weather.stopWeatherSounds();
        glowOff();

        // glow off items as well
        foreach (DORLERIO_GameObject carried_item in items)
        {
            carried_item.glowOff();
            carried_item.stopFloating(true);
        }

        // The save runs after the death flags are set and before any restart prompt opens.
        Main.getMain().save();

        if (game.game_mode == "tutorial")
        {
            Main.askRestartTutorial();
        }
        else if (Main.timed_mode)
        {
            // The return to town waits for the scoring callback and then for the fade callback, so
            // the town loads only after both finish.
            Main.game.the_ui.doTimedScoring(() =>
            {
                Main.fadeToColor(0, .025f, delegate ()
                {
                    Main.returnToTown(false);
                });
            });
        }
        else
        {
            Main.askRestartGame(formatDeathReason(last_reason), game.hero);
        }
    }

    /// <summary>
    /// Escalating feedback for consecutive carrying steps, active only in modes where energy can
    /// change. Example: steps 1 and 2 do nothing, steps 3 and 4 play a half-strength "harm" hurt,
    /// and step 5 onward plays the default hurt and fires the tutorial action each step. Step 6 can
    /// also show a one-time waste chatter if the ghost child's initial appearance was shown and the
    /// game is in normal mode.
    /// </summary>
    private void incrementCarryHurt()
    {
        if (!energyCanChange())
        {
            return;
        }

        num_steps_hurt_carrying++;
        if (num_steps_hurt_carrying >= 5)
        {
            game.hurtAnimation();
        }
        else if (num_steps_hurt_carrying >= 3)
        {
            game.hurtAnimation("harm", .5f);
        }

        if (num_steps_hurt_carrying >= 5)
        {
            board.tutorialAction("MANY_STEPS_CARRYING_ITEMS");
        }

        // The test is equality with 6, so once the counter passes 6 this chatter cannot fire again
        // until the counter is reset.
        if (num_steps_hurt_carrying == 6 && Main.ghost_child_was_shown.HasField("initial") && Main.ghost_child_was_shown["initial"].b && Main.game.game_mode == "normal" && !Main.energy_waste_chatter_was_shown)
        {
            Main.game.the_ui.showChatter(this, Assets.translate("chatter_hero_energy_waste"), 0, -height);
        }
    }

    public int numItems()
    {
        return items.Count;
    }

    /// <summary>
    /// Looks only at the first object of type "door" on the hero's tile, stores it in over_door,
    /// and reports whether one was found. It overrides the base check so the hero's cached door
    /// stays current.
    /// </summary>
    public override bool checkIfOverDoor()
    {
        Door door = (Door)tile.getFirstObjectOfType("door");
        if (door != null)
        {
            over_door = door;
        }
        else
        {
            over_door = null;
        }

        return over_door != null;
    }

    /// <summary>
    /// Returns the board side that the door under the hero belongs to, or an empty string when the
    /// hero is not on a door.
    /// </summary>
    public string whichDoorIsHere()
    {
        Door door = (Door)tile.getFirstObjectOfType("door");
        if (door != null)
        {
            return door.getSideOfBoard(board);
        }

        return string.Empty;
    }
   
    /// <summary>
    /// Detaches the recoil's listeners if one is running, then clears both the animation and its
    /// direction. After this, a bump in any direction, including the same one, can start a new
    /// recoil.
    /// </summary>
    public void removeHitWallAnimation()
    {
        if (animation_hit_wall != null)
        {
            animation_hit_wall.removeListeners(null, true, true, false);
        }
        
        animation_hit_wall = null;
        hit_wall_direction = string.Empty;
    }

    /// <summary>
    /// Any of the four walk variants counts: plain, carrying, weak, and weak carrying.
    /// </summary>
    public bool isWalkAnimation()
    {
        return (the_ani_sprite.getCurrentAnimation() == "walk" ||
                the_ani_sprite.getCurrentAnimation() == "pickup_walk" ||
                the_ani_sprite.getCurrentAnimation() == "weak_walk" ||
                the_ani_sprite.getCurrentAnimation() == "weak_pickup_walk");
    }

    /// <summary>
    /// Picks one of four walk animations from two flags: whether anything is carried, and isWeak.
    /// </summary>
    public void setWalkAnimation()
    {
        if (numItems() > 0)
        {
            if (isWeak())
            {
                requestAnimation("weak_pickup_walk");
            }
            else
            {
                requestAnimation("pickup_walk");
            }
        }
        else
        {
            if (isWeak())
            {
                requestAnimation("weak_walk");
            }
            else
            {
                requestAnimation("walk");
            }
        }
    }

    /// <summary>
    /// Sprites without a "bump" animation bump with their walk animation (see setBumpAnimation), so
    /// for them any walk variant counts as bumping.
    /// </summary>
    public bool isBumpAnimation()
    {
        if (the_ani_sprite.isAnimation("bump"))
        {
            return the_ani_sprite.getCurrentAnimation() == "bump";
        }

        return isWalkAnimation();
    }

    /// <summary>
    /// Bump plays once (count 1) when the sprite has it. Otherwise the walk animation for the
    /// current carry and weak state is used.
    /// </summary>
    public void setBumpAnimation()
    {
        if (the_ani_sprite.isAnimation("bump"))
        {
            requestAnimation("bump", 1);
        }
        else
        {
            setWalkAnimation();
        }
    }

    /// <summary>
    /// Example: energy 10 is weak and 10.5 is not, unless the UI's hero_sad flag forces weak
    /// regardless of energy.
    /// </summary>
    public bool isWeak()
    {
        return (energy <= WEAK_ENERGY || Main.game.the_ui.hero_sad);
    }

    /// <summary>
    /// A cache of the UI's hero_sad flag, used by update to notice changes. The initialized flag
    /// stops a missing UI at construction from being mistaken for "not sad".
    /// </summary>
    bool _last_hero_sad_initialized = false;
    bool _last_hero_sad = false;

    /// <summary>
    /// Fills the cache once, as soon as Main.game and its UI both exist. Until then it does
    /// nothing, and update calls it again every frame.
    /// </summary>
    void initializeLastHeroSad()
    {
        if (_last_hero_sad_initialized) return;
        if (Main.game != null && Main.game.the_ui != null)
        {
            _last_hero_sad = Main.game.the_ui.hero_sad;
            _last_hero_sad_initialized = true;
        }
        return;
    }

    /// <summary>
    /// When the UI's sad flag flips, the idle animation is requested again so the weak variants
    /// follow. Then the floating-number container mirrors the hero's flip, and carried items are
    /// offset by this frame's pulse before the base update runs.
    /// </summary>
    public override void update()
    {
        initializeLastHeroSad();
        if (_last_hero_sad != (Main.game.the_ui.hero_sad))
        {
            setIdleAnimation();
        }
        _last_hero_sad = Main.game.the_ui.hero_sad;

        fixRisingTextPositions();

        float distance = animatePulse();
        setItemDistances(distance);

        base.update();
    }

    float pulseAccum = 0;
    bool pulsePhase = true;

    /// <summary>
    /// Advances a phase through 0..π and returns sin(phase) × 0.07, a value between 0 and 0.07.
    /// Below π/2 the phase steps 0.15 per call (fast rise); above it the step is 0.075 (slow fall),
    /// and it wraps at π. Example: about 11 calls reach the peak and about 21 more come back down,
    /// so one pulse lasts roughly 32 updates. The very first call uses the slow step because
    /// pulsePhase starts true.
    /// </summary>
    float animatePulse()
    {
        pulseAccum += pulsePhase ? 0.075f : 0.15f;
        if (pulseAccum >= System.Math.PI)
        {
            pulseAccum -= (float)Math.PI;
        }
        pulsePhase = pulseAccum > System.Math.PI / 2;

        return (float)Math.Sin(pulseAccum) * 7 / 100;
    }

    /// <summary>
    /// Places each carried item at its tile position plus an outward offset on the side where it
    /// sits next to the hero. Vertical offsets are 1.5 times larger. Positions are recomputed from
    /// the tile each frame, so offsets never accumulate. Items that are not orthogonal neighbours
    /// get "none" from getPushDirection and are left where they are.
    /// </summary>
    void setItemDistances(float _distance)
    {
        foreach (DORLERIO_GameObject carried_item in items)
        {
            if (carried_item.tile == null)
            {
                continue;
            }

            // if is already walking to other tile, don't change its position
            if (carried_item.move_animation != null)
            {
                continue;
            }

            string push_direction = getPushDirection(carried_item, this);

            switch (push_direction)
            {
                case "left":
                    carried_item.x = carried_item.tile.getPosX() - _distance * Main.getScaleX();
                    break;
                case "right":
                    carried_item.x = carried_item.tile.getPosX() + _distance * Main.getScaleX();
                    break;
                case "up":
                    carried_item.y = carried_item.tile.getPosY() - 1.5f * _distance * Main.getScaleY();
                    break;
                case "down":
                    carried_item.y = carried_item.tile.getPosY() + 1.5f * _distance * Main.getScaleY();
                    break;
            }
        }
    }

    public void clearIdleAnimation()
    {
        previous_idle_variation_index = -1;
    }

    /// <summary>
    /// Marks the variation history as reset while an NPC, mayor, doctor or move-drop interaction, a
    /// light-together sequence, the victory sequence or visible boost info is active. Carrying or
    /// weak states each map to one fixed idle. Otherwise a normal idle variation is chosen. When
    /// flipped (scaleX &lt; 0), "idle4" is removed from the candidates.
    /// </summary>
    public override void setIdleAnimation(int _force = -1, string _force_animation = "")
    {
        if (game == null)
        {
          return;
        }

        if (NPC.interacting || Mayor.interacting || Doctor.interacting || MoveDrop.interacting || Game_UI.doingLightTogether)
        {
            clearIdleAnimation();
        }

        if (game.playing_victory_sequence)
        {
            clearIdleAnimation();
        }

        if (game.the_ui != null)
        {
            if (game.the_ui != null && game.the_ui.boost_info != null && game.the_ui.boost_info.visible)
            {
                clearIdleAnimation();
            }
        }

        if (numItems() > 0)
        {
            if (isWeak())
            {
                requestAnimation("weak_pickup_idle");
            }
            else
            {
                requestAnimation("pickup_idle");
            }
        }
        else
        {
            if (isWeak())
            {
                requestAnimation("weak_idle");
            }
            else
            {
                int randIndex = 0;
                List<string> variations = the_ani_sprite.getVariations("idle");

                if (scaleX < 0)
                {
                    variations.RemoveAt(variations.IndexOf("idle4"));
                }

                // A random draw is kept only when the previous index was 0; any other previous
                // value, including -1 after a reset, forces index 0. Example: after a reset the
                // first call plays variations[0], the next call may pick any variation, and if it
                // picks 2 the call after that returns to 0. Index 0 is requested with 2
                // opportunities and the others with 1.
                int rand_index = randIndex;
                rand_index = Funcs.randomNumber(0, variations.Count - 1);

                if (previous_idle_variation_index != 0)
                {
                    rand_index = randIndex;
                }

                previous_idle_variation_index = rand_index;

                int max_oportunities = 1;
                if (rand_index == randIndex)
                {
                    max_oportunities = 2;
                }

                requestAnimation(variations[rand_index], max_oportunities);
            }
        }
    }

    /// <summary>
    /// Resetting to -1 makes the next setIdleAnimation start from variation 0.
    /// </summary>
    public override void onIdleAnimationEnding(string _new_animation)
    {
        previous_idle_variation_index = -1;
    }

    /// <summary>
    /// A floating object is treated as banned and gets unbanned. Any other object is banned only
    /// while free slots remain, where free slots are max_bans minus the current ban count. Example:
    /// with max_bans 3 and 3 objects banned there are 0 slots, so the boosts text blinks instead.
    /// </summary>
    public void banOrUnbanObject(DORLERIO_GameObject _bump_obj)
    {
        if (_bump_obj.isFloating())
        {
            Sounds.play("Unban_Object");
            Main.trophies.unbanObject(_bump_obj);
            game.the_ui.updateBoostsText();
        }
        else
        {
            int num_free_slots = Convert.ToInt32(game.getSpecialVar("max_bans")) - Main.trophies.numBannedObjects();
            if (num_free_slots <= 0)
            {
                game.the_ui.blinkBoostsText();
            }
            else
            {
                Sounds.play("Ban_Object");
                Main.trophies.banObject(_bump_obj);
                game.the_ui.updateBoostsText();
            }
        }
    }

    /// <summary>
    /// Three cases. With no table object, the bumped boost's type is equipped without a position.
    /// With a boost object present, it is equipped only under the max_boosts limit, at a position
    /// that sums the offsets of table, boost, board and tiles layer, and is then taken off the
    /// table. With neither, the most recent boost is unequipped and put back on a BOOST_TABLE at
    /// the bumped slot. move calls this only with a null boost object, so only the last case runs
    /// from there.
    /// </summary>
    public void addOrRemoveBoost(DORLERIO_GameObject _bump_obj, int _bump_x, int _bump_y, DORLERIO_GameObject _the_obj)
    {
        if (_the_obj == null)
        {
            Sounds.play("Equip_Boost");
            Main.boosts.useBoost(_bump_obj.type, 0, 0, false);
        }
        else if (_bump_obj != null)
        {
            if (Main.boosts.numBoostsInUse() < game.getSpecialVar("max_boosts"))
            {
                Sounds.play("Equip_Boost");
                Main.boosts.useBoost(_bump_obj.type, Convert.ToInt32(_the_obj.x + _bump_obj.x + board.x + board.tiles_layer.x), Convert.ToInt32(_the_obj.y + _bump_obj.y + board.y + board.tiles_layer.y), true);
                _the_obj.removeObjectOnTop(_bump_obj);
            }
            else
            {
                game.the_ui.blinkBoostsText();
            }
        }
        else
        {
            if (Main.boosts.numBoostsInUse() > 0 && _the_obj.groupType() == "BOOST_TABLE")
            {
                Sounds.play("Unequip_Boost");
                string bt = Main.boosts.removeLatestBoost();
                _the_obj.addObjectOnTop(bt, _bump_x, _bump_y);
            }
        }
    }

    /// <summary>
    /// The hero plays its bump animation first. The bumped object then plays its own "bump"
    /// animation if it has one, is left alone if it is a door, or otherwise gets a procedural
    /// wobble toward the bump direction. The wobble strength is 7 × the direction unit, times the
    /// object's optional bump_movement detail, times the screen scale.
    /// </summary>
    public void bumpIntoObjectAnimation(DORLERIO_GameObject _the_obj, float _bump_speed_x, float _bump_speed_y)
    {
        float _bump_dist = 0;
        float _anim_length = 7;
        float _bump_speed = 0.35f;

        setBumpAnimation();

        if (_the_obj.getDetail("bump_movement") != null)
        {
            _anim_length *= _the_obj.getDetail("bump_movement").f;
        }

        _bump_speed_x *= _anim_length* Main.getScaleX();
        _bump_speed_y *= _anim_length * Main.getScaleY();

        // play own bump animation
        if (_the_obj.the_ani_sprite != null && _the_obj.the_ani_sprite.isAnimation("bump"))
        {
            _the_obj.the_ani_sprite.playAnimation("bump", 1);
        }
        else if (_the_obj.type == "door")// dont affect doors
        {
            return;
        }
        else
        {
            // Each frame offsets the object from its tile by strength × sin(d) / 100, where d
            // grows 0.35 per frame. The y term is divided by -100, so its sign is the reverse of
            // x. Example: d runs 0, 0.35 … 2.8 over 9 frames, then reaches 3.15 ≥ 3.14, and on
            // that frame the object is snapped back to its tile center.
            animation_bump_object = new ProceduralAnimationFunction(game.pa_extra,
                _the_obj,
                (float _speed) =>
                {
                    // The object can lose its tile mid-wobble, for example when it is removed; the
                    // wobble then ends without touching the position again.
                    if (_the_obj.tile == null)
                    {
                        animation_bump_object.removeListeners();
                        animation_bump_object = null;
                        return;
                    }

                    _the_obj.x = _the_obj.tile.getPosX() + _bump_speed_x * Mathf.Sin(_bump_dist) * Main.getScaleX() / 100;
                    _the_obj.y = _the_obj.tile.getPosY() + _bump_speed_y * Mathf.Sin(_bump_dist) * Main.getScaleY() / -100;

                    _bump_dist += _bump_speed;
                    if (_bump_dist >= 3.14)
                    {
                        _the_obj.x = _the_obj.tile.getPosX();
                        _the_obj.y = _the_obj.tile.getPosY();

                        animation_bump_object.removeListeners();
                        animation_bump_object = null;
                        return;
                    }
                });
        }
    }

    /// <summary>
    /// Raises Main.dont_save, then clears the way and walks the hero off the board. Level &gt; 0
    /// exits through the right column (board_width - 1); otherwise through column 0. If the
    /// petitioner is in another column, it steps _move_y rows and the hero walks straight out. If
    /// it shares the hero's column, it steps one cell toward the side the hero comes from, and the
    /// hero first moves into that row before walking out.
    /// </summary>
    public void movePetitioner(DORLERIO_GameObject _obj, int _move_y, int _level)
    {
        Main.dont_save = true;
        Hero _hero = this;
        int _dest_cell_x;
        if(_level > 0)
        {
            _dest_cell_x = board.board_width - 1;
        }
        else
        {
            _dest_cell_x = 0;
        }

        if(_hero.tile.cell_x != _obj.tile.cell_x)
        {
            _obj.moveTo(_obj.tile.cell_x, _obj.tile.cell_y + _move_y, game.generic_speed / 2f, delegate ()
            {
                _hero.the_ani_sprite.playAnimation("walk");
                walkHorizontalToLeave(_dest_cell_x, _level);
            }, game.pa_important, null, true);
        }
        else
        {
            _obj.moveTo(_obj.tile.cell_x + (_level > 0 ? -1 : 1), _obj.tile.cell_y, game.generic_speed / 2f, delegate ()
            {
                _hero.the_ani_sprite.playAnimation("walk");
                _hero.moveTo(_hero.tile.cell_x, _obj.tile.cell_y, game.generic_speed, delegate ()
                {
                    walkHorizontalToLeave(_dest_cell_x, _level);
                }, game.pa_important, null, true);
            }, game.pa_important, null, true);
        }
    }

    /// <summary>
    /// Holds the important-animation counter while the hero walks to the exit column and a fade
    /// runs at the same time. The fade callback does not wait for the walk. When it fires it
    /// releases the counter and starts the given level, or plays the video or returns to town when
    /// level is 0 or less.
    /// </summary>
    public void walkHorizontalToLeave(int _dest_cell_x, int _level)
    {

        game.waiting_important_animation++;
        moveTo(_dest_cell_x, tile.cell_y, game.generic_speed, null, game.pa_important, null, true);
        Main.fadeToColor(0xffffff, .035f, delegate ()
        {
            game.waiting_important_animation--;

            if (_level > 0)
            {
                Main.newGameOnNextFrame(_level);
            }
            else
            {
                game.playVideoOrBackToTown();
            }
        });
    }

    /// <summary>
    /// Raises the talk flag, keeps the rescued objects and sets Main.config before the mayor's own
    /// interaction runs, so that interaction sees the new state.
    /// </summary>
    public void talkToMayor(DORLERIO_GameObject _the_obj)
    {
        Main.talk_to_mayor = true;

        Main.keepObjectsRescued();

        Main.config = "version1";
        _the_obj.interact();
    }

    /// <summary>
    /// House exteriors always use forest steps. Otherwise boost_room uses house steps, menu uses
    /// town steps, and any other mode uses forest steps.
    /// </summary>
    public
   void playStepSound()
    {
        if (game.isHouseExterior())
        {
            Sounds.play("Step_Forest_Variants");
        }
        else
        {
            switch (game.game_mode)
            {
                case "boost_room":
                    Sounds.play("Step_House_Variants");
                    break;
                case "menu":
                    Sounds.play("Step_Town_Variants");
                    break;
                default:
                    Sounds.play("Step_Forest_Variants");
                    break;
            }
        }
    }

    /// <summary>
    /// Also clears NPC.interacting, which setIdleAnimation checks when choosing idles.
    /// </summary>
    private void closeFishermanDialog()
    {
        game.the_ui.hideHelpBox(null, true);
        NPC.interacting = false;
    }

    private void hideUIHelpBox()
    {
        game.the_ui.hideHelpBox(null, true);
    }

    /// <summary>
    /// Allowed once per year; after that only a notice is shown. Otherwise it opens the inventory
    /// and offers one option per configured resource with a positive amount, plus a "no" option.
    /// Each option checks again, at selection time, whether the player can afford it.
    /// _has_affordable_offer is final before any option can be chosen, so the tracking calls report
    /// whether any offer was affordable when the menu opened.
    /// </summary>
    public void shrine_menu(DORLERIO_GameObject _shrine_obj)
    {
        if (Main.wasShrineSetThisYear())
        {
            game.the_ui.showHelpBox(Assets.translate("shrine_already_used"), 0, 0, new List<DialogOption>() {
                new DialogOption(Assets.translate("shrine_already_used_ok"), hideUIHelpBox)},
                LAUNCHED_TO_NEXT_ROOM, null, null, /* no_exit = */ true, "center");
            return;
        }

        game.the_ui.showInventory();

        List<DialogOption> options = new List<DialogOption>();

        JSONObject shrine_offers = Assets.getConfig("shrine_offers");
        bool _has_affordable_offer = false;
        // Example: offers {A: 5, B: 0} give a single option for A. If the player holds 3 of A, the
        // menu still shows it, and picking it leads to the not-enough notice.
        foreach (string _shrine_resource_type in shrine_offers.keys)
        {
            if (Funcs.JSONToInt(shrine_offers[_shrine_resource_type]) <= 0)
            {
                continue;
            }

            // Each option's delegate captures its own copies of the type and amount.
            string shrine_resource_type = _shrine_resource_type;
            int shrine_resource_amount = Funcs.JSONToInt(shrine_offers[_shrine_resource_type]);

            if(Main.resources.getResource(shrine_resource_type) >= shrine_resource_amount)
            {
                _has_affordable_offer = true;
            }

            options.Add(new DialogOption(
                Assets.translate("shrine_menu_offer_" + shrine_resource_type, new List<string>() { shrine_resource_amount.ToString() }),
                delegate ()
                {
                    if(Main.resources.getResource(shrine_resource_type) < shrine_resource_amount)
                    {
                        // The counter is held while the help box closes and released just before
                        // the not-enough box opens, so other input waits for the swap.
                        game.waiting_important_animation++;
                        game.the_ui.hideHelpBox(delegate ()
                        {
                            game.waiting_important_animation--;
                            game.the_ui.showHelpBox(Assets.translate("shrine_menu_not_enough_of_that_resource"), 0, 0, new List<DialogOption>() {
                                new DialogOption(Assets.translate("shrine_menu_not_enough_of_that_resource_ok"), shrine_cancel)},
                                LAUNCHED_TO_NEXT_ROOM, null, shrine_cancel, /* no_exit = */ true, "center");
                        }, true);

                        Main.scribing.trackShrineOfferFail(_has_affordable_offer);
                    }
                    else
                    {
                        game.the_ui.hideHelpBox(null, true);

                        // Held until the offered resource has floated from the inventory to just
                        // above the shrine's middle. The amount is passed negated, so the float
                        // takes the resource away. Only then are the checkpoint set, the inventory
                        // hidden and the success tracked.
                        game.waiting_important_animation++;
                        Rect shrine_rect = _shrine_obj.getBounds(Main.layer_game);
                        game.the_ui.floatInventoryItemToPos(
                            shrine_resource_type, -shrine_resource_amount,
                            _shrine_obj.transform.position.x + shrine_rect.width / 2, _shrine_obj.transform.position.y + 0.8f,
                            delegate ()
                            {
                                Sounds.play("Shrine_Gets_Offer_And_Activates");
                                _shrine_obj.the_ani_sprite.playAnimation("activate", 1, 0, 0, delegate ()
                                {
                                    // The shrine may have left the stage by the time "activate"
                                    // ends, so the looping idle is only started on a sprite that
                                    // is still shown.
                                    if (_shrine_obj != null && _shrine_obj.the_ani_sprite != null && _shrine_obj.the_ani_sprite.stage)
                                    {
                                        _shrine_obj.the_ani_sprite.playAnimation("activate_idle");
                                    }
                                });

                                Main.setShrineCheckpoint(false);

                                game.waiting_important_animation--;
                                game.the_ui.hideInventory();

                                Main.scribing.trackShrineOfferSuccess(shrine_resource_type, shrine_resource_amount);
                            }
                        );
                    }
                },
                0));
        }

        options.Add(new DialogOption(Assets.translate("shrine_menu_option_no"), delegate ()
        {
            shrine_cancel();

            Main.scribing.trackShrineOfferCancel(_has_affordable_offer);
        }));

        game.the_ui.showHelpBox(Assets.translate("shrine_menu_phrase"), 0, 0, options, LAUNCHED_TO_NEXT_ROOM, null, shrine_cancel, true, "center");
    }

    /// <summary>
    /// Used both as the cancel callback of the shrine dialogs and by the "no" option; it closes the
    /// box and the inventory together.
    /// </summary>
    public void shrine_cancel()
    {
        game.the_ui.hideHelpBox(null, true);
        game.the_ui.hideInventory();
    }

    /// <summary>
    /// With a checkpoint in place, it offers to delete it or cancel. Without one, it only shows a
    /// notice.
    /// </summary>
    public void shrine_home_menu(DORLERIO_GameObject _shrine_obj)
    {
        if (Main.isShrineCheckpoint())
        {
            game.the_ui.showHelpBox(Assets.translate("shrine_home_menu"), 0, 0, new List<DialogOption> {
                new DialogOption(Assets.translate("shrine_home_menu_cancel"), hideUIHelpBox),
                new DialogOption(Assets.translate("shrine_home_menu_delete_checkpoint"), delegate ()
                {
                    game.the_ui.hideHelpBox(null, true);
                    Main.resetShrineCheckpoint(true);
                })},
                LAUNCHED_TO_NEXT_ROOM, null, null, /* no_exit = */ true, "center");
        }
        else
        {
            game.the_ui.showHelpBox(Assets.translate("shrine_home_not_in_use"), 0, 0, new List<DialogOption>() {
                new DialogOption(Assets.translate("shrine_home_not_in_use_ok"), hideUIHelpBox)},
                LAUNCHED_TO_NEXT_ROOM, null, null, /* no_exit = */ true, "center");
            return;
        }
    }

    /// <summary>
    /// Handles one direction press. It returns at once while animations are pending or energy is 0
    /// or less, and reports an unknown direction as an error. Otherwise the step becomes one of
    /// three outcomes: a room exit through a door, a walk into a free or walk-over cell, or a bump
    /// against whatever blocks it.
    /// </summary>
    public void move(string _direction)
    {
        if (game.waitingForAnimations() || energy <= 0)
        {
            return;
        }
        if (!game.directions.ContainsKey(_direction))
        {
            Main.error("Hero.move unknown direction " + _direction);
            return;
        }

        playStepSound();
        // The inventory is closed by a step only when the UI asks for it.
        if (game.the_ui.showing_inventory && game.the_ui.hideInventoryOnStep)
        {
            game.the_ui.hideInventory();
        }

        if (_direction != direction)
        {
            // Only horizontal moves change scaleX, so the hero keeps facing left or right while
            // moving up or down.
            if (_direction == "left" || _direction == "right")
            {
                scaleX = game.directions[_direction]["scalex"];
            }
            direction = _direction;
        }

        int dest_x = tile.cell_x + game.directions[_direction]["x"];
        int dest_y = tile.cell_y + game.directions[_direction]["y"];

        // should go to door then to next board?
        bool room_change_valid = false;
        // A room exit needs the hero on a door and the cell two steps out beyond the board's
        // normal limits. Even when the exit is not allowed, the press returns here without a step
        // or an energy cost.
        if (over_door != null && board.outOfNormalLimits(dest_x + game.directions[_direction]["x"], dest_y + game.directions[_direction]["y"]))
        {
            bool everything_can_leave_room = true;
            foreach (DORLERIO_GameObject item in items)
            {
                if (!item.canLeaveRoom())
                {
                    everything_can_leave_room = false;
                }
            }

            // Every carried item must be able to leave, and exits are closed once the victory
            // sequence has played.
            if (everything_can_leave_room && !game.victory_sequence_played)
            {
                game.walk_into_room = true;
                // The entry cell is the door's destination cell moved one cell back toward the
                // room being left, so the hero visibly walks in. Example: going to a room with a
                // larger x, start_room_from_x becomes dest_cell_x - 1.
                game.start_room_from_x = over_door.dest_cell_x;
                game.start_room_from_y = over_door.dest_cell_y;
                //if going left
                if (game.room_x < over_door.dest_room_x)
                    game.start_room_from_x--;
                if (game.room_x > over_door.dest_room_x)
                    game.start_room_from_x++;
                if (game.room_y < over_door.dest_room_y)
                    game.start_room_from_y--;
                if (game.room_y > over_door.dest_room_y)
                    game.start_room_from_y++;
                game.changeRoom(over_door.dest_room_x, over_door.dest_room_y, over_door.dest_cell_x, over_door.dest_cell_y, false, true);
                return;
            }
            return;
        }

        // An open door counts as walkable when nothing else shares its cell except an object the
        // hero already carries.
        if (!board.outOfLimits(dest_x, dest_y))
        {
            Door d = board.getObjectAt(dest_x, dest_y) as Door;
            if (d != null && d.type == "door" && d.isOpen())
            {
                DORLERIO_GameObject n = board.getObjectNotOfTypeAt(dest_x, dest_y, "door");
                if (n == null || hasItem(n))
                {
                    room_change_valid = true;
                }
            }
        }

        // not out of limits
        DORLERIO_GameObject _gobj_dest_hero = null;
        // Empty cells, cells holding a carried item, and objects whose can_walk_over detail is
        // true are walkable. Anything else is a bump.
        if (!room_change_valid && !board.outOfLimits(dest_x, dest_y))
        {
            _gobj_dest_hero = board.getObjectAt(dest_x, dest_y);

            if (_gobj_dest_hero == null || hasItem(_gobj_dest_hero) || (_gobj_dest_hero != null && _gobj_dest_hero.getDetail("can_walk_over") != null && _gobj_dest_hero.getDetail("can_walk_over").b))
            {
                room_change_valid = true;
            }
            else
            {
                // did_something_from_0_0 becomes true only when this press starts a recoil.
                // did_hit_wall becomes false when the bump turns into a scene transition, which
                // skips the recoil and bump effects.
                bool did_something_from_0_0 = false;
                bool did_hit_wall = true;

                ProceduralAnimationMove _test_walk_into_hut = null;

                // The bump is reported only when no bump or recoil animation is already running,
                // so repeated presses against one object count once.
                if (animation_bump_object == null && animation_hit_wall == null)
                {
                    Main.scribing.trackBump(_gobj_dest_hero.type);
                }

                // The ghost child is told about every bump, including repeated ones.
                game.ghost_child.bumpObject(_gobj_dest_hero.tile.cell_x, _gobj_dest_hero.tile.cell_y, _gobj_dest_hero.type);

                //when walked over/against objects
                if (game.game_mode == "boost_room")
                {
                    // Boost-room specials. The desk and the home shrine open their menus and still
                    // recoil. The stairs move the hero onto them and change room when the move
                    // ends, then return so no recoil or bump effect follows. The stairs down need
                    // canGoToBasement; without it they act as a plain bump.
                    switch (_gobj_dest_hero.type)
                    {
                        // house types bumped
                        case "house_deco_desk":
                            game.the_ui.showNewsletterDialog();
                            break;
                        case "shrine_home":
                            shrine_home_menu(_gobj_dest_hero);
                            break;
                        case "home_stairs_down": // basement
                            if (game.canGoToBasement())
                            {
                                Main.basement_used = true;
                                did_hit_wall = false;
                                Sounds.play("Step_Stairs_Down_Variants");
                                _test_walk_into_hut = new ProceduralAnimationMove(game.pa_important,
                                   this,
                                    _gobj_dest_hero.x,
                                    _gobj_dest_hero.y,
                                    game.generic_speed,
                                    delegate ()
                                    {
                                        game.walk_into_room = true;
                                        game.start_room_from_x = 10;  // the very bottom room
                                        game.start_room_from_y = 3;  
                                        game.changeRoom(3, 2, 9, 3, false, true);
                                    });
                                return;
                            }
                            break;
                        case "home_stairs_up":
                            did_hit_wall = false;
                            Sounds.play("Step_Stairs_Up_Variants");
                            _test_walk_into_hut = new ProceduralAnimationMove(game.pa_important,
                                 this,
                                _gobj_dest_hero.x,
                                _gobj_dest_hero.y,
                                game.generic_speed,
                                delegate ()
                                {
                                    game.walk_into_room = true;
                                    game.start_room_from_x = 9;  // top right room
                                    game.start_room_from_y = 5;
                                    game.changeRoom(3, 0, 8, 5, false, true);
                                });
                            return;
                    }
                }

                // In normal mode the forest shrine opens its menu and then falls through to the
                // usual recoil and bump effects.
                if (game.game_mode == "normal")
                {
                    switch (_gobj_dest_hero.type)
                    {
                        case "shrine_forest":
                            shrine_menu(_gobj_dest_hero);
                            break;
                    }
                }

                // Town (menu-mode) characters. Petitioner texts are keyed by the year after
                // Main.current_year. Accepting petitioner 1 walks out to level 1, and accepting
                // petitioner 2, only offered with the "boost_unlock_hard" boost auto-selected,
                // walks out to level 2. The timed petitioner fades into level 15.
                if (game.game_mode == "menu")
                {
                    switch (_gobj_dest_hero.type)
                    {
                        case "petitioner_1":
                            game.the_ui.showHelpBox(Assets.translate("petitioner_1_text_" + (Main.current_year + 1).ToString()), _gobj_dest_hero.transform.position.x, _gobj_dest_hero.transform.position.y,
                                new List<DialogOption>()
                                {
                                    new DialogOption(Assets.translate("petitioner_1_yes"), delegate ()
                                    {
                                        game.the_ui.hideHelpBox(null, true);
                                        movePetitioner(_gobj_dest_hero, 1, 1);
                                    }),
                                    new DialogOption(Assets.translate("petitioner_1_no"), hideUIHelpBox)
                                },
                                100, null, null, false, "left");
                            break;

                        case "petitioner_2":
                            if (Main.boosts.hasAutoselectedBoost("boost_unlock_hard"))
                            {
                                game.the_ui.showHelpBox(Assets.translate("petitioner_2_text_" + (Main.current_year + 1).ToString()), _gobj_dest_hero.transform.position.x, _gobj_dest_hero.transform.position.y,
                                    new List<DialogOption>()
                                    {
                                        new DialogOption(Assets.translate("petitioner_2_yes"), delegate ()
                                        {
                                            game.the_ui.hideHelpBox(null, true);
                                            movePetitioner(_gobj_dest_hero, -1, 2);
                                        }),
                                        new DialogOption(Assets.translate("petitioner_2_no"), hideUIHelpBox)
                                    },
                                    100, null, null, false, "left");
                            }
                            else
                            {
                                game.the_ui.showHelpBox(Assets.translate("petitioner_2_no_available_text"), _gobj_dest_hero.transform.position.x, _gobj_dest_hero.transform.position.y,
                                    new List<DialogOption>()
                                    {
                                        new DialogOption(Assets.translate("petitioner_2_not_available_ok"), hideUIHelpBox)
                                    },
                                    100, null, null, false, "left");
                            }
                            break;
                        case "petitioner_timed":
                            game.the_ui.showHelpBox(Assets.translate("petitioner_timed_text"), _gobj_dest_hero.transform.position.x, _gobj_dest_hero.transform.position.y,
                                new List<DialogOption>()
                                {
                                    new DialogOption(Assets.translate("petitioner_timed_yes"), delegate ()
                                    {
                                        game.the_ui.hideHelpBox(null, true);
                                        game.waiting_important_animation++;
                                        Main.fadeToColor(0xffffff, .035f, delegate ()
                                        {
                                            game.waiting_important_animation--;
                                            Main.newGameOnNextFrame(15);
                                        });
                                    }),
                                    new DialogOption(Assets.translate("petitioner_timed_no"), hideUIHelpBox)
                                },
                                100, null, null, false, "left");
                            break;
                        // If the fisherman's NPC behaviour wants to talk before gifting, this
                        // switch steps aside and the shared bump path below runs instead.
                        // Otherwise a prompt offers the tutorial, and NPC.interacting stays set
                        // until closeFishermanDialog runs.
                        case "fisherman":
                            {
                                NPC npc_component = _gobj_dest_hero.getBehaviourOfType("NPC") as NPC;
                                if (npc_component.willDoConversationBeforeGifting())
                                {
                                    break;
                                }
                                NPC.interacting = true;
                                game.the_ui.showHelpBox(Assets.translate("tutorial_character_text"), _gobj_dest_hero.transform.position.x, _gobj_dest_hero.transform.position.y,
                                new List<DialogOption>()
                                {
                                    new DialogOption(Assets.translate("tutorial_character_no"), closeFishermanDialog),
                                    new DialogOption(Assets.translate("tutorial_character_yes"), delegate ()
                                    {
                                        closeFishermanDialog();
                                        GFXSprite loading_sprite = Scenes.createLoadingSprite("loadingscreen_tutorial");
                                        Main.fadeToColor(0, .025f, delegate ()
                                        {
                                            Main.restartTutorial();
                                        }, loading_sprite);
                                    })
                                },
                                100,
                                null,
                                closeFishermanDialog,
                                false,
                                "left");
                            }
                            break;
                        // Entering the house needs the hero in the door column World.HOUSE_DOOR_X
                        // and the "boost_house_key" boost. Input and the counter are held through
                        // the whole sequence. The bumped part may belong to a larger house, so
                        // parents are followed up to the top object, which plays the door
                        // animations.
                        case "house_2":
                            if (tile.cell_x == World.HOUSE_DOOR_X && Main.boosts.hasBoost("boost_house_key"))
                            {
                                game.waiting_important_animation++;
                                game.game_controls.ignoreInput();
                                did_hit_wall = false;
                                DORLERIO_GameObject _house_obj = _gobj_dest_hero;
                                Hero _hero_obj = this;
                                while (_house_obj.the_parent != null)
                                {
                                    _house_obj = _house_obj.the_parent;
                                }
                                Sounds.play("Door_Open_Wood");
                                _house_obj.the_ani_sprite.playAnimation("opening", 1, 0, 0, delegate ()
                                    {
                                        _house_obj.the_ani_sprite.playAnimation("open");

                                        float _walk_start_x = _hero_obj.x;
                                        float _walk_start_y = _hero_obj.y;
                                        float _walk_dest_x = _hero_obj.tile.getPosX();
                                        float _walk_dest_y = _hero_obj.tile.getPosY() - board.cell_height;
                                        float _walk_pos = 0;
                                        ProceduralAnimationFunction _hero_walk_in = null;

                                        // Moves the hero one cell up with a sine deceleration,
                                        // 0.08 of the way per frame. The alpha fades over the
                                        // second half. Example: the position reaches 1 on frame 13
                                        // (13 × 0.08 = 1.04, clamped). On frame 7 (0.56) the fade
                                        // is 12% along. At 1 it starts the fade to the boost room,
                                        // closes the door and releases the counter; input returns
                                        // only in the fade callback.
                                        _hero_walk_in = new ProceduralAnimationFunction(game.pa_important,
                                            _hero_obj,
                                            (float _sp) =>
                                            {
                                                _walk_pos += 0.08f;
                                                if(_walk_pos > 1) _walk_pos = 1;

                                            _hero_obj.x = PA_Funcs.interpolationSineDeceleration(_walk_start_x, _walk_dest_x, _walk_pos);
                                            _hero_obj.y = PA_Funcs.interpolationSineDeceleration(_walk_start_y, _walk_dest_y, _walk_pos);

                                            float out_point = 0.5f;
                                            if (_walk_pos >= out_point)
                                                {
                                                    _hero_obj.alpha = PA_Funcs.interpolationSineAcceleration(1, 0, (_walk_pos - out_point)/(1 - out_point));
                                               if (_walk_pos >= 1)
                                                   {
                                                       _hero_walk_in.removeListeners();
                                                       Main.fadeToColor(0, 0.1f, delegate ()
                                                       {
                                                           game.game_controls.acceptInput();
                                                           Main.boostRoomOnNextFrame();
                                                       });
                                                       Sounds.play("Door_Close_Wood");
                                                       _house_obj.the_ani_sprite.playAnimation("closing", 1);

                                                       game.waiting_important_animation--;
                                                   }
                                                }
                                            });

                                        _hero_obj.setWalkAnimation();
                                    });
                                return;
                            }


                            break;

                    }
                }

                // Starts a recoil unless one for this same direction is already running.
                if (did_hit_wall && _direction != hit_wall_direction)
                {
                    removeHitWallAnimation();
                    hit_wall_direction = _direction;

                    float back_dist_x = x;
                    float back_dist_y = y;

                    Tile tile_center = board.getTileAt(dest_x, dest_y);
                    // The recoil first moves 30% of the way from the hero's current position
                    // toward the blocked cell's center, at half generic_speed. It then returns to
                    // the hero's own tile center at a quarter of generic_speed. Example: from x 0
                    // toward a center at 1, the first leg ends at 0.3.
                    float back_dest_x = back_dist_x + (tile_center.getPosX() - back_dist_x) * 0.3f;
                    float back_dest_y = back_dist_y + (tile_center.getPosY() - back_dist_y) * 0.3f;
                    float _tile_center_x = tile.getPosX();
                    float _tile_center_y = tile.getPosY();

                    did_something_from_0_0 = true;

                    if (stage)
                    {
                        animation_hit_wall = new ProceduralAnimationMove(game.pa_extra,
                                                                            this,
                                                                            back_dest_x, back_dest_y,
                                                                            game.generic_speed / 2,
                                                                            delegate ()
                                                                            {
                                                                                // The second leg only starts if the hero is still on
                                                                                // stage. Otherwise animation_hit_wall keeps the
                                                                                // finished first leg and hit_wall_direction stays
                                                                                // set until removeHitWallAnimation runs.
                                                                                if (animation_hit_wall.sprite.stage)
                                                                                {
                                                                                    animation_hit_wall = new ProceduralAnimationMove(game.pa_extra, animation_hit_wall.sprite, _tile_center_x, _tile_center_y, game.generic_speed / 4, delegate ()
                                                                                    {
                                                                                        hit_wall_direction = string.Empty;
                                                                                        animation_hit_wall = null;
                                                                                    },
                                                                                    PA_Funcs.interpolationSineDeceleration);
                                                                                }
                                                                            },
                                                                            PA_Funcs.interpolationSineDeceleration);
                    }
                }

                // The bump's consequences (secrets book entry, hint, sound, table handling,
                // interaction) run only when this press started a recoil and no wobble is running.
                // Holding the same direction against a wall therefore triggers them once per
                // recoil.
                if (animation_bump_object == null && did_something_from_0_0 && did_hit_wall)
                {
                    if (Main.book_of_secrets.canAddStuff())
                    {
                        Main.book_of_secrets.addObject(_gobj_dest_hero.type, _gobj_dest_hero);
                    }

                    hintBumpedObject(_gobj_dest_hero);

                    if (animation_bump_object != null)
                    {
                        animation_bump_object.removeListeners(null, true);
                    }

                    // A multi-cell object is handled through its parent, one level up, so sounds
                    // and interactions use the whole object's type.
                    DORLERIO_GameObject _the_obj = _gobj_dest_hero;

                    if (_the_obj.the_parent != null)
                    {
                        _the_obj = _the_obj.the_parent;
                    }

                    // Sound precedence: a type-specific "Bump_<type>" sound, then the shared NPC
                    // sound for characters, then walls (object sound in boost room and town,
                    // forest wall elsewhere). Anything else plays "Bump_Ouch" when grabbing it
                    // would cost energy, or "Bump_Object" otherwise.
                    string bump_sound = "Bump_" + _the_obj.type;
                    if (Sounds.isSound(bump_sound))
                    {
                        Sounds.play(bump_sound);
                    }
                    else if ((_the_obj.hasBehaviorType("NPC") || _the_obj.hasBehaviorType("Doctor") || _the_obj.hasBehaviorType("Mayor") || _the_obj.type == "fisherman"))
                    {
                        Sounds.play("Bump_NPC");
                    }
                    else
                    {
                        switch (_the_obj.type)
                        {
                            case "wall":
                                if (game.game_mode == "boost_room" || game.isTown())
                                {
                                    Sounds.play("Bump_Object");
                                }
                                else
                                {
                                    Sounds.play("Bump_Forest_Wall");
                                }
                                break;
                            default:
                                bump_sound = "Bump_" + _the_obj.type;
                                if (Sounds.isSound(bump_sound))
                                {
                                    Sounds.play(bump_sound);
                                }
                                else if (Funcs.JSONToInt(_the_obj.getDetail("energy_when_grabbed")) < 0)
                                {
                                    Sounds.play("Bump_Ouch");
                                }
                                else
                                {
                                    Sounds.play("Bump_Object");
                                }
                                break;
                        }
                    }

                    float x_action = 0;
                    float y_action = 0;
                    if (_direction == "left")
                    {
                        x_action = -1;
                    }
                    else if (_direction == "right")
                    {
                        x_action = 1;
                    }
                    else if (_direction == "up")
                    {
                        y_action = -1;
                    }
                    else if (_direction == "down")
                    {
                        y_action = 1;
                    }

                    // The bumped cell relative to the parent's tile picks which item on top was
                    // hit. Example: with the hero at (6,2) pressing down and the table's parent
                    // tile at (5,3), the offset is (6+0-5, 2+1-3) = (1,0).
                    int x_element = Convert.ToInt32(tile.cell_x + x_action - _the_obj.tile.cell_x);
                    int y_element = Convert.ToInt32(tile.cell_y + y_action - _the_obj.tile.cell_y);

                    DORLERIO_GameObject bump_obj = _the_obj.getObjectOnTopAt(x_element, y_element);

                    // On a boost table, an item on top opens its info; an empty slot goes to
                    // addOrRemoveBoost with no boost object, which puts the latest boost back.
                    // Trophy tables only show info.
                    if(_the_obj.groupType() == "BOOST_TABLE" || _the_obj.groupType() == "AUTOSELECTED_BOOST_TABLE")
                    {
                        if (bump_obj != null)
                        {
                            game.the_ui.showBoostInfo(bump_obj, _the_obj);
                        }
                        else
                        {
                            addOrRemoveBoost(bump_obj, x_element, y_element, _the_obj);
                        }
                    }
                    if(_the_obj.groupType() == "TROPHY_TABLE")
                    {
                        if (bump_obj != null)
                        {
                            game.the_ui.showTrophyInfo(bump_obj);
                        }
                    }

                    // Tutorial state 1 replaces the wobble and the normal interaction with the
                    // tutorial parent's story. Any other truthy state gets the wobble plus
                    // interactFirstTutorialRoom, which then shows the repeat chatter.
                    if (Funcs.JSONToInt(_the_obj.getDetail("tutorial_1_state")) == 1)
                    {
                        interactFirstTutorialRoom(_the_obj);
                    }
                    else
                    {
                        bumpIntoObjectAnimation(_the_obj, x_action, y_action);
                        if((bool)(_the_obj.getDetail("tutorial_1_state")))
                        {
                            interactFirstTutorialRoom(_the_obj);
                        }

                        // The mayor in the normal-mode start room either talks straight away after
                        // victory or first shows the exit dialog. Every other bumped object gets
                        // its own interact.
                        if (_the_obj.type == "mayor" && game.isStartRoom() && game.game_mode == "normal")
                        {
                            if (game.victory_sequence_played)
                            {
                                talkToMayor(_the_obj);
                            }
                            else
                            {
                                Mayor.showExitRoomDialog(_the_obj, board, delegate ()
                                {
                                    talkToMayor(_the_obj);
                                });
                            }
                        }
                        else
                        {
                            _the_obj.interact();
                        }
                    }
                }
            }
        }

        // A walk goes ahead only if every carried item can move the same way. One blocked item
        // cancels the whole step silently, with no energy cost.
        if (room_change_valid)
        {
            // test if possible to push
            foreach (DORLERIO_GameObject item in items)
            {
                if (!item.checkItemCanMove(_direction, this))
                {
                    room_change_valid = false;
                }
            }

            if (room_change_valid)
            {
                // gain steps carrying things energy
                if (over_door == null)
                {
                    if (items.Count > 0)
                    {
                        string _carry_id = "stuff";

                        if (items.Count == 1)
                        {
                            _carry_id = items[0].type;
                        }

                        addEnergy(-game.energy_per_step_holding_something, new EnergyEvent("carrying", _carry_id));

                        // The carry counters only climb when carrying actually costs energy.
                        if (game.energy_per_step_holding_something > 0) // don't consider if steps hurt carrying is 0
                        {
                            incrementCarryHurt();
                        }
                        num_steps_carrying++;
                        board.tutorialAction("CARRY_OBJECTS");

                        Main.scribing.trackCarryStep();
                    }
                    else
                    {
                        addEnergy(-game.energy_per_step, new EnergyEvent("walking", game.the_weather.current_weather));
                        if (game.energy_per_step > 0) // don't consider if steps hurt carrying is 0
                        {
                            // Empty-handed steps play the hurt animation and bump the counters
                            // too. Both counters are set back to 0 a few lines below because
                            // nothing is carried.
                            game.hurtAnimation();
                            incrementCarryHurt();
                            num_steps_carrying++;
                        }

                        Main.scribing.trackNoCarryStep();
                    }
                }

                // eat whatever is in the way
                if (_gobj_dest_hero != null)
                {
                    // Walk-over objects are eaten unless they are carried or flagged
                    // dont_eat_when_walked_over. Eating records them in the secrets book, shows a
                    // hint and applies their energy detail.
                    if (_gobj_dest_hero.getDetail("can_walk_over") != null && _gobj_dest_hero.getDetail("can_walk_over").b)
                    {
                        if (!hasItem(_gobj_dest_hero) && (_gobj_dest_hero.getDetail("dont_eat_when_walked_over") == null || !_gobj_dest_hero.getDetail("dont_eat_when_walked_over").b))
                        {
                            if (Main.book_of_secrets.canAddStuff())
                            {
                                Main.book_of_secrets.addObject(_gobj_dest_hero.type, _gobj_dest_hero);
                            }

                            hintBumpedObject(_gobj_dest_hero);

                            // change energy if exists
                            if (_gobj_dest_hero.getDetail("energy") != null)
                            {
                                // Energy applies when the hero is below max_energy or when the
                                // food is harmful. Positive food also gets the boost modifiers.
                                // Example: a big food worth 5, with all-food more 2, less 0, and
                                // big-food more 3, less 0, gives 5 + 2 + 3 = 10 energy.
                                if ((energy < Funcs.JSONToInt(Assets.getConfig("max_energy"))) || Funcs.JSONToInt(_gobj_dest_hero.getDetail("energy")) < 0)
                                {
                                    board.tutorialAction("EAT_FOOD");
                                    int total_more_energy_boost_value = 0;
                                    if (Funcs.JSONToInt(_gobj_dest_hero.getDetail("energy")) > 0)
                                    {
                                        total_more_energy_boost_value += Main.boosts.getBoostsProperties("all_food_gives_more_energy") - Main.boosts.getBoostsProperties("all_food_gives_less_energy");
                                        JSONObject big_foods = Assets.getConfig("big_foods");
                                        List<string> big_foods_list = new List<string>();
                                        foreach (JSONObject food_item in big_foods.list)
                                        {
                                            big_foods_list.Add(food_item.str);
                                        }

                                        if (big_foods_list.IndexOf(_gobj_dest_hero.type) != -1)
                                        {
                                            total_more_energy_boost_value += Main.boosts.getBoostsProperties("big_food_gives_more_energy") - Main.boosts.getBoostsProperties("big_food_gives_less_energy");
                                        }
                                    }

                                    addEnergy(Funcs.JSONToInt(_gobj_dest_hero.getDetail("energy")) + total_more_energy_boost_value, new EnergyEvent("consume", _gobj_dest_hero.type));
                                    if (Funcs.JSONToInt(_gobj_dest_hero.getDetail("energy")) < 0)
                                    {
                                        game.hurtAnimation();
                                    }

                                    // normalize energy
                                    if (energy >= Funcs.JSONToInt(Assets.getConfig("max_energy")))
                                    {
                                        energy = Funcs.JSONToInt(Assets.getConfig("max_energy"));
                                    }
                                }
                            }

                            Main.scribing.trackWalkOver(_gobj_dest_hero.type);

                            // Eternal objects are not used up; they play a teleport animation and
                            // move to a random board.
                            if (_gobj_dest_hero.getDetail("eternal") != null)
                            {
                                Sounds.playIfExists("Eat_" + _gobj_dest_hero.type, "Eat_Generic");
                                DORLERIO_GameObject.teleportAnimation(_gobj_dest_hero);
                                _gobj_dest_hero.moveToRandomBoard();
                            }
                            else
                            {
                                // Resource objects float one unit into the inventory and are
                                // removed from the board. Other objects leave a sprite copy in the
                                // extra-animations layer so the board object can be removed
                                // straight away.
                                if (_gobj_dest_hero.getDetail("resource") != null)
                                {
                                    Vector3 _pos = _gobj_dest_hero.transform.position;
                                    game.the_ui.floatInventoryItemFromPos(_gobj_dest_hero.getDetail("resource").str, 1, _pos.x, _pos.y, delegate ()
                                    {
                                        if (game != null && game.the_ui != null)
                                        {
                                            game.the_ui.hideInventory();
                                        }
                                    });

                                    board.removeObject(_gobj_dest_hero);
                                }
                                else
                                {
                                    Sounds.playIfExists("Eat_" + _gobj_dest_hero.type, "Eat_Generic");

                                    GFXSprite _aux_obj = _gobj_dest_hero.createSpriteCopy();
                                    game.extra_animations_layer.addChild(_aux_obj);

                                    board.removeObject(_gobj_dest_hero);

                                    // "just dissapear"-animation > if desired object is destroyed, fly to player and go down
                                    ProceduralAnimationFunction _ani_dissapear = null;
                                    // The disappear animation has two stages. Stage 0 slides the
                                    // copy down to 0.8 of a cell below its start, 0.08 per frame,
                                    // then waits 5 frames. Stage 1 fades it 0.05 per frame (gone
                                    // after about 20 frames), shrinks it 2.5% per frame, and
                                    // chases the hero with a follow factor that grows 1.2× each
                                    // frame, so the chase starts very slowly and then speeds up.
                                    float _dest_y = _aux_obj.y + (board.cell_height / 100) * 0.8f;
                                    int _stage = 0;
                                    int _wait_before_chasing = 5;
                                    float _latest_end_x = 0;
                                    float _latest_end_y = 0;
                                    float _follow_speed = 0.2f / 300;

                                    _ani_dissapear = new ProceduralAnimationFunction(game.pa_extra,
                                        _aux_obj,
                                        (float _s) =>
                                        {
                                            // The frame-speed argument is overwritten, so the
                                            // animation runs at the same per-frame rate whatever
                                            // speed is passed in.
                                            _s = 1;

                                            GFXSprite _od = _ani_dissapear.sprite;

                                            switch (_stage)
                                            {
                                                case 0:
                                                    // wait until dest y to go up
                                                    float _dest_fx_speed = _s * 4 / 50;
                                                    if (_od.y != _dest_y)
                                                    {
                                                        _od.y = Funcs.moveValueTo(_od.y, _dest_y, _dest_fx_speed);
                                                    }
                                                    else
                                                    {
                                                        if (--_wait_before_chasing <= 0)
                                                            _stage++;
                                                    }
                                                    break;
                                                case 1:
                                                    // go to hero (center of board since he never changes that) + fade out
                                                    _od.alpha -= 0.05f * _s;

                                                    // if the object disappears while rescuing sequence it will lose the references to the board
                                                    Game game_to_use = null;

                                                    if(game != null)
                                                    {
                                                        game_to_use = game;
                                                    }
                                                    else if(Main.game != null)
                                                    {
                                                        game_to_use = Main.game;
                                                    }

                                                    float _end_x;
                                                    float _end_y;

                                                    if(game_to_use != null)
                                                    {
                                                        _end_x = game_to_use.hero.x + game_to_use.board.x;
                                                        _end_y = game_to_use.hero.y + game_to_use.board.y;
                                                    }
                                                    else
                                                    {
                                                        // When no game is reachable, the copy keeps chasing
                                                        // the last target it had.
                                                        _end_x = _latest_end_x;
                                                        _end_y = _latest_end_y;
                                                    }

                                                    _latest_end_x = _end_x;
                                                    _latest_end_y = _end_y;

                                                    _od.x += (_end_x - _od.x) * _follow_speed / 15;
                                                    _od.y += (_end_y - _od.y) * _follow_speed / 15;

                                                    _od.scaleX *= 0.975f;
                                                    _od.scaleY = _od.scaleX;

                                                    _follow_speed = _follow_speed * 1.2f;

                                                    // The copy is removed from its layer only if a game
                                                    // is reachable once it arrives; otherwise only the
                                                    // animation stops.
                                                    if (Mathf.Abs(_end_x - _od.x) < 0.01f && Mathf.Abs(_end_y - _od.y) < 0.01f)
                                                    {
                                                        _ani_dissapear.removeListeners();
                                                        if (game_to_use != null)
                                                        {
                                                            game_to_use.extra_animations_layer.removeChild(_aux_obj);
                                                        }
                                                    }
                                                    break;
                                            }
                                        });
                                }
                            }

                            // Adjacencies are recomputed because the eaten object's cell has
                            // changed.
                            game.updateAdjancencies();
                        }
                    }
                }
                float _speed = game.generic_speed;

                // slower
                if (numItems() > 0 && energy <= WEAK_ENERGY)
                {
                    // Carrying while weak slows the step to 0.2 + 0.4 × energy / 10 of generic
                    // speed. Example: energy 5 gives 0.4 and energy 0 gives 0.2. Just above 10
                    // there is no slowdown, so the speed jumps from 0.6 to full.
                    float _perc = .2f + .4f * (energy / WEAK_ENERGY);
                    _speed *= _perc;
                }

                // changed walking state (with item or without)
                // or first time walking
                if ((!(isWalkAnimation() || isBumpAnimation())) || isWeak() != was_weak)
                {
                    setWalkAnimation();
                }
                was_weak = isWeak();

                // Clearing the recoil means the next bump in the same direction recoils again.
                removeHitWallAnimation();

                game.ghost_child.flickerWhenTappingKeys();

                // reset hurt steps
                if (numItems() == 0)
                {
                    num_steps_hurt_carrying = 0;
                    num_steps_carrying = 0;
                }

                moveTo(dest_x, dest_y, _speed, null, game.pa_important, null, false);

                // if was over a door, check if still is
                checkIfOverDoor();
                if (tile.getFirstObjectOfType("door") != null)
                {
                    over_door = tile.getFirstObjectOfType("door") as Door;
                }
                else
                {
                    over_door = null;
                }
                // other objects movements
                foreach (DORLERIO_GameObject item in items)
                {
                    // A per-type carry sound suppresses the generic hurt sound for items that
                    // damage while carried. The damage from energy_when_carried is charged every
                    // step.
                    bool carried_sound_played = false;
                    string carried_sound_name = "Carry_" + item.type;
                    if (Sounds.isSound(carried_sound_name))
                    {
                        carried_sound_played = true;
                        Sounds.play(carried_sound_name);
                    }

                    if (item.getDetail("energy_when_carried") != null)
                    {
                        addEnergy(item.getDetail("energy_when_carried").f, new EnergyEvent("carry_damage", item.type));
                        if (Funcs.JSONToInt(item.getDetail("energy_when_carried")) < 0)
                        {
                            if (!carried_sound_played)
                            {
                                Sounds.play("Hurt_When_Carried");
                            }

                            game.hurtAnimation();
                        }
                    }

                    DORLERIO_GameObject _gobjmove = item; // closure

                    // Whether the item was already mid-move when this step began decides its delay
                    // below.
                    bool _is_already_moving = _gobjmove.move_animation != null;

                    _gobjmove.moveDirection(_direction, 1, _speed, null, game.pa_important, (DORLERIO_GameObject _spr, float _pos_x, float _pos_y) =>
                    {
                        if (_gobjmove.tile == null)
                        {
                            // the object might have been removed by carry effect during glitch mode.
                            return;
                        }
                        else
                        {
                            // this delay will only be noticed completely when hero is already in destination tile
                            int _delay_frames = game.game_controls.animation_speed == 1 ? 4 : 1;

                            if (_is_already_moving)
                            {
                                _delay_frames = 0;
                            }

                            _gobjmove.move_animation = new ProceduralAnimationDelay(game.pa_extra,
                                _spr,
                                _delay_frames,
                                // delay to top of animation queue
                                () =>
                                {
                                    // object has lost tile before arriving to destination tile
                                    if (_gobjmove.tile == null)
                                    {
                                        return;
                                    }

                                    _gobjmove.move_animation = new ProceduralAnimationMove(game.pa_extra,
                                        _spr,
                                        _pos_x, _pos_y,
                                        _speed,
                                        () =>
                                        {
                                            _gobjmove.move_animation = null;
                                        });
                                });
                        }
                    });
                }

                // The death check runs after every energy change of the step. The move counter
                // only counts completed walks, not bumps or exits.
                testDie();
                game.incMove();
            }
        }
    }

    public delegate bool auxGrabDelegate(int x, int y, string type);
    /// <summary>
    /// Scans up to _max_dist cells outward and stops at the board edge. The first grabbable object
    /// ends the scan, except objects that must not touch others. Ungrabbable objects, and touching
    /// ones, set tested_object_that_cant_be_grabbed and the scan continues behind them. Example:
    /// with distance 2 to the right, an ungrabbable object at +1 and a grabbable one at +2 returns
    /// the +2 object with the flag set. The result is the top parent of what was found.
    /// </summary>
    public DORLERIO_GameObject tryToGrabObject(int _dest_x, int _dest_y, string _grab_direction, int _max_dist)
    {
        // A neighbour cell counts as free when it is off the board, empty, flagged
        // dont_affect_non_touching, or holds an object of the same type. An object that must not
        // touch others is taken only when all four of its neighbours are free.
        auxGrabDelegate _test_adj = delegate (int x, int y, string type)
        {
            if (board.outOfLimits(x, y))
            {
                return true;
            }

            DORLERIO_GameObject _adj_obj = board.getObjectAt(x, y);
            if (_adj_obj == null)
            {
                return true;
            }

            JSONObject _dont_affect_adj = _adj_obj.getDetail("dont_affect_non_touching");
            if ((_dont_affect_adj != null && _dont_affect_adj.b) || _adj_obj.type == type)
            {
                return true;
            }

            return false;
        };

        DORLERIO_GameObject _the_obj = null;

        tested_object_that_cant_be_grabbed = false;
        for (int t = 0; t < _max_dist; t++)
        {
            _dest_x += game.directions[_grab_direction]["x"];
            _dest_y += game.directions[_grab_direction]["y"];

            if (board.outOfLimits(_dest_x, _dest_y))
            {
                break;
            }

            _the_obj = board.getObjectAt(_dest_x, _dest_y);
            if (_the_obj != null)
            {
                if (_the_obj.canBeGrabbedBy(this, _grab_direction))
                {
                    if ((bool)_the_obj.getDetail("grab_if_not_touching"))
                    {
                        if(_test_adj(_dest_x - 1, _dest_y, _the_obj.type) && _test_adj(_dest_x + 1, _dest_y, _the_obj.type) && _test_adj(_dest_x, _dest_y - 1, _the_obj.type) && _test_adj(_dest_x, _dest_y + 1, _the_obj.type))
                        {
                            break;
                        }
                        tested_object_that_cant_be_grabbed = true;
                        _the_obj = null;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    _the_obj = null;
                    tested_object_that_cant_be_grabbed = true;
                }
            }
        }

        if (_the_obj != null)
        {
            while (_the_obj.the_parent != null)
            {
                _the_obj = _the_obj.the_parent;
            }
        }

        return _the_obj;
    }

    /// <summary>
    /// Energy and the carry counters only change in normal and tutorial modes. Elsewhere addEnergy
    /// and incrementCarryHurt do nothing.
    /// </summary>
    public bool energyCanChange()
    {
        return (game.game_mode == "normal" || game.game_mode == "tutorial");
    }

    public void cheatEnergy(float _amount)
    {
        addEnergy(_amount, new EnergyEvent("cheat", "cheat"));
    }

    public void npcEnergy(float _amount)
    {
        addEnergy(_amount, new EnergyEvent("npc", "npc"));
    }

    public void enemyDamage(float _amount, string _damage_id, string _type)
    {
        addEnergy(_amount, new EnergyEvent(_damage_id, _type));
    }

    /// <summary>
    /// Ignores zero amounts and modes where energy cannot change. Losses are deepened by the
    /// increase_damage_pts boost before being recorded. Example: a loss of 2 with
    /// increase_damage_pts 1 becomes -3. With energy 22 this drops to 19, which crosses 20 and
    /// fires the LOW_ENERGY tutorial action; it also adds 3 to energy_since_last_unlock and to
    /// total_energy_used.
    /// </summary>
    void addEnergy(float _amount, EnergyEvent _reason = null)
    {
        if (!energyCanChange())
        {
            return;
        }

        if (_amount == 0)
        {
            return;
        }

        // add increase damage pts when loosing energy has context
        if (_amount < 0)
        {
            _amount -= Main.boosts.getBoostsProperties("increase_damage_pts");
        }

        // A null reason is recorded as "unknown", so every change leaves an entry for dieNow.
        if (_reason == null)
        {
            _reason = new EnergyEvent("unknown", "unknown");
        }

        _reason.amount = _amount;
        energy_reasons.Add(_reason);

        if (energy > 20 && energy + _amount <= 20)
        {
            board.tutorialAction("LOW_ENERGY");
        }
        
        // The setter caps the sum at max_energy, and the floor at 0 is applied right after. The
        // floating number shows the requested amount, not the amount that was clamped.
        energy += _amount;
        if (_amount != 0)
        {
            playEnergyChangeFX(_amount);
        }

        if (energy < 0)
        {
            energy = 0;
        }

        if (_amount < 0)
        {
            playHurtFX(_amount);

            // Subtracting a negative amount adds the loss to both totals as a positive whole
            // number.
            game.energy_since_last_unlock -= Convert.ToInt32(_amount);
            game.total_energy_used -= Convert.ToInt32(_amount);
        }

        game.the_ui.update();

        Main.scribing.trackEnergyChange(Convert.ToInt32(_amount));
    }

    /// <summary>
    /// Rescue energy is only granted while below max_energy_after_rescue, and the result is capped
    /// there. Example: with a cap of 50, energy 45 and 10 per rescue, the sum of 55 is cut to 50.
    /// Outside normal and tutorial modes addEnergy is a no-op, so nothing changes.
    /// </summary>
    public void addEnergyForRescuing()
    {
        if (energy < Assets.getConfig("max_energy_after_rescue").f)
        {
            addEnergy(Assets.getConfig("energy_per_rescue").f, new EnergyEvent("rescue", "rescue"));
            if (energy > Assets.getConfig("max_energy_after_rescue").f)
            {
                energy = Assets.getConfig("max_energy_after_rescue").f;
            }
        }
    }

    /// <summary>
    /// The hurt tint that is currently running, or null. It is kept so that a new hit can cancel
    /// it.
    /// </summary>
    private ProceduralAnimationFunction playHurtFX_animation;
    /// <summary>
    /// Stops the tint and removes the color transform from both the hero sprite and the UI energy
    /// graphic, so no tint is left over.
    /// </summary>
    private void removeHurtFX()
    {
        if (playHurtFX_animation != null)
        {
            playHurtFX_animation.removeListeners();

            if (playHurtFX_animation.sprite != null)
            {
                playHurtFX_animation.sprite.removeColorTransform();
            }

            if (game != null && game.the_ui != null && game.the_ui.ui_energy_gfx != null)
            {
                game.the_ui.ui_energy_gfx.removeColorTransform();
            }

            playHurtFX_animation = null;
        }
    }

    /// <summary>
    /// Only called with losses, as the assert states. Any tint already running is cancelled first,
    /// so overlapping hits restart the flash. The tint strength is 90 × sin(π × pos), where pos
    /// rises by 0.1 × speed per frame. Example: at speed 1 it peaks at 90 on frame 5 and ends on
    /// frame 10.
    /// </summary>
    private void playHurtFX(float _hurtAmount)
    {
        Funcs.assert(_hurtAmount < 0);

        game.the_ui.showEnergyFadein();

        removeHurtFX();

        float _pos = 0;
        playHurtFX_animation = new ProceduralAnimationFunction(game.pa_extra,
            the_sprite,
            delegate (float _speed)
            {
                _pos += _speed * 0.1f;
                if (_pos >= 1)
                {
                    removeHurtFX();
                }
                else
                {
                    float _val = 90 * Mathf.Sin(_pos * 3.1415927f);
                    if (playHurtFX_animation.sprite != null)
                    {
                        Funcs.myColorTransform(playHurtFX_animation.sprite, Convert.ToInt32(_val), Convert.ToInt32(_val), Convert.ToInt32(_val));

                    }
                    if (game != null && game.the_ui != null && game.the_ui.ui_energy_gfx != null)
                    {
                        Funcs.myColorTransform(game.the_ui.ui_energy_gfx, Convert.ToInt32(_val), Convert.ToInt32(_val), Convert.ToInt32(_val));
                    }
                }
            });
    }


    /// <summary>
    /// Positive amounts get an explicit "+". Negative amounts already carry their "-", and zero
    /// prints as "0".
    /// </summary>
    private string formatEnergyStr(float _amount)
    {
        return _amount > 0 ? "+" + _amount : _amount.ToString();
    }

    private GFXSprite energy_spr;
    /// <summary>
    /// Creates the container sprite on first use as a child of the hero. A change with the same
    /// sign as the label still accepting merges is added into that label. Example: -1 then -2
    /// within 0.1 s show "-3", while a later +5 starts a new label. Gains and losses use different
    /// colors.
    /// </summary>
    private void playEnergyChangeFX(float _amount)
    {
        float _text_px_size = 60.0f;

        int _color = _amount > 0 ? 0x33AA33 : 0xAA3333;

        if (energy_spr == null)
        {
            energy_spr = GFXSprite.GetGFXSprite("Energy Sprite");
            addChild(energy_spr);
        }

        if (last_shown_energy_txt != null && Funcs.areSameSign(last_shown_energy, _amount))
        {
            last_shown_energy += _amount;
            last_shown_energy_txt.text = formatEnergyStr(last_shown_energy);
            return;
        }

        string _dsp_txt = formatEnergyStr(_amount);

        GFXTextField _txt = Funcs.createQuickText(
            _dsp_txt, 0.0f, 0.0f, 100.0f, 600.0f, (uint)_color, _text_px_size * 0.85f, "Severina", "center"
        );
        _txt.x = -0.7f;
        _txt.y = 1.3f;
        energy_spr.addChild(_txt);

        last_shown_energy = _amount;
        last_shown_energy_txt = _txt;

        // Closes the merge window after 0.1 s. It only clears the merge target if no newer label
        // has replaced it in the meantime.
        var blink_sequence = DOTween.Sequence();
        blink_sequence.SetDelay(0.1f);
        blink_sequence.OnComplete(() =>
        {
            if (last_shown_energy_txt == _txt)
            {
                last_shown_energy_txt = null;
                last_shown_energy = 0;
            }
        });
        blink_sequence.Play();

        // Each label rises 0.9 units while fading to transparent over 1 s, linearly, and is then
        // disposed.
        var anim_sequence = DOTween.Sequence();
        anim_sequence.SetEase(Ease.Linear);
        anim_sequence.Append(DOTween.To(() => _txt.y, z => _txt.y = z, _txt.y + .9f, 1f));
        anim_sequence.Insert(0, DOTween.To(() => _txt.alpha, x => _txt.alpha = x, 0, 1f));
        anim_sequence.SetId(_txt);
        anim_sequence.OnComplete(() =>
        {
            _txt.dispose();
        });
        anim_sequence.Play();
    }

    /// <summary>
    /// Called every update: it copies the hero's horizontal scale onto the container of the
    /// floating numbers.
    /// </summary>
    public void fixRisingTextPositions()
    {
        if (energy_spr != null)
        {
            energy_spr.scaleX = scaleX;
        }
    }

    /// <summary>
    /// Takes the object from any other holder first, then adds it to items, starts its floating,
    /// and plays its grab sound if it has one. A kid in the start room says its pickup line. Grab
    /// energy applies only when the energy_when_grabbed detail reads true as a bool; a negative
    /// value also plays the hurt. The method ends by handing the object its new holder, glowing the
    /// hero and updating adjacencies.
    /// </summary>
    public void grabOneObject(DORLERIO_GameObject _gobject, string _grab_direction = null)
    {
        if (_gobject.grabed_by != null && _gobject.grabed_by != this)
        {
            _gobject.grabed_by.clearItem(_gobject);
        }

        Main.scribing.trackGrab(_gobject.type);
        items.Add(_gobject);
        _gobject.startFloating();

        bool _object_grab_sound_played = false;

        string grab_sound_id = "Grab_" + _gobject.type;
        if (Sounds.isSound(grab_sound_id))
        {
            _object_grab_sound_played = true;
            Sounds.play(grab_sound_id);
        }

        if (_gobject.type == "kid" && _gobject.game.isStartRoom())
        {
            _gobject.showChatter("saved_pickup", -1, -1, true);
        }

        // change energy if exists
        if (_gobject.getDetail("energy_when_grabbed") != null && _gobject.getDetail("energy_when_grabbed").b)
        {
            addEnergy(_gobject.getDetail("energy_when_grabbed").f, new EnergyEvent("grabbing", _gobject.type));
            if (Funcs.JSONToInt(_gobject.getDetail("energy_when_grabbed")) < 0)
            {
                if (!_object_grab_sound_played)
                {
                    Sounds.play("Hurt_When_Grabbed");
                }

                game.hurtAnimation();
            }
            game.the_ui.update();
        }

        _gobject.grabbedBy(this, _grab_direction);
        glowOn();

        game.updateAdjancencies();
    }

    /// <summary>
    /// The object, or its parent one level up, must be in items, since its index is removed without
    /// a check. It stops floating, leaves the hero's items and moves to a random board.
    /// </summary>
    public void teleportOneObject(DORLERIO_GameObject _gobject)
    {
        // get topmost object
        if (_gobject.the_parent != null)
            _gobject = _gobject.the_parent;

        _gobject.stopFloating(false);
        items.RemoveAt(items.IndexOf(_gobject));
        _gobject.moveToRandomBoard();
    }

    /// <summary>
    /// Hands the top object to releasedBy at the given cell after removing it from items. The
    /// hero's glow goes out when nothing is left.
    /// </summary>
    public void releaseOneObject(DORLERIO_GameObject _gobject, int _cell_x, int _cell_y)
    {
        // get topmost object
        if (_gobject.the_parent != null)
            _gobject = _gobject.the_parent;

        _gobject.stopFloating(false);
        items.RemoveAt(items.IndexOf(_gobject));
        _gobject.releasedBy(this, _cell_x, _cell_y);

        if (numItems() == 0)
        {
            glowOff();
        }
    }

    /// <summary>
    /// Removes the top object from items before pushedBy sends it _max_dist cells toward
    /// _push_direction. The glow goes out when the last item is gone.
    /// </summary>
    public void pushOneObject(DORLERIO_GameObject _gobject, string _push_direction, int _max_dist)
    {
        // get topmost object
        if (_gobject.the_parent != null)
            _gobject = _gobject.the_parent;

        _gobject.stopFloating(true);
        Sounds.playIfExists("Push_" + _gobject.type, string.Empty);
        items.RemoveAt(items.IndexOf(_gobject));
        _gobject.pushedBy(this, _push_direction, _max_dist);

        if (numItems() == 0)
        {
            glowOff();
        }
    }

    /// <summary>
    /// Returns the side of the hero that the object occupies, or "none" unless it is an orthogonal
    /// neighbour or it has no tile. Cell y grows downward, so y + 1 is "down".
    /// </summary>
    public string getPushDirection(DORLERIO_GameObject _test_object, DORLERIO_GameObject _hero)
    {
        if (_test_object == null || _test_object.tile == null)
        {
            return "none";
        }

        if (_test_object.tile.cell_x == _hero.tile.cell_x - 1 && _test_object.tile.cell_y == _hero.tile.cell_y)
        {
            return "left";
        }
        else if (_test_object.tile.cell_x == _hero.tile.cell_x + 1 && _test_object.tile.cell_y == _hero.tile.cell_y)
        {
            return "right";
        }
        else if (_test_object.tile.cell_y == _hero.tile.cell_y + 1 && _test_object.tile.cell_x == _hero.tile.cell_x)
        {
            return "down";
        }
        else if (_test_object.tile.cell_y == _hero.tile.cell_y - 1 && _test_object.tile.cell_x == _hero.tile.cell_x)
        {
            return "up";
        }
        else
        {
            return "none";
        }
    }

    /// <summary>
    /// Only runs with empty hands. It hides every grab marker on the board, then marks the first
    /// object tryToGrabObject finds in each of the four directions within
    /// max_distance_for_grabbing.
    /// </summary>
    public void showObjectsItCanGrab()
    {
        if (numItems() != 0)
        {
            return;
        }

        foreach (DORLERIO_GameObject board_obj in board.objects_list)
        {
            board_obj.hideItCanBeGrabbed();
        }

        DORLERIO_GameObject _the_obj;

        // check all 4 directions around
        List<string> _grab_directions = new List<string>() { "left", "right", "up", "down" };

        foreach (string _grab_direction in _grab_directions)
        {
            _the_obj = tryToGrabObject(tile.cell_x, tile.cell_y, _grab_direction, Funcs.JSONToInt(Assets.getConfig("max_distance_for_grabbing")));
            if (_the_obj != null)
            {
                _the_obj.showItCanBeGrabbed();
            }
        }
    }

    /// <summary>
    /// With empty hands it tries all four directions and grabs every object found, so up to four
    /// objects can be picked up at once. The fail sound plays only when nothing was grabbed and
    /// some direction met an ungrabbable object. With items in hand the same action throws them.
    /// The death check afterwards catches grabs that cost energy.
    /// </summary>
    public void grab()
    {
        if (game.waitingForAnimations() || energy <= 0)
        {
            return;
        }

        if (numItems() == 0)
        {
            DORLERIO_GameObject _the_obj;

            // check all 4 directions around
            List<string> _grab_directions = new List<string>() { "left", "right", "up", "down" };
            bool _some_grab_direction_failed_grabbing = false;

            foreach (string _grab_direction in _grab_directions)
            {
                _the_obj = tryToGrabObject(tile.cell_x, tile.cell_y, _grab_direction, Funcs.JSONToInt(Assets.getConfig("max_distance_for_grabbing")));
                if (_the_obj != null)
                {
                    grabOneObject(_the_obj, _grab_direction);
                }

                if(tested_object_that_cant_be_grabbed)
                {
                    _some_grab_direction_failed_grabbing = true;
                }
            }

            if(numItems() != 0)
            {
                Sounds.play("Pick_Up_Variants");

                string anim_id = "pickup";
                if (isWeak())
                {
                    anim_id = "weak_pickup";
                }

                requestAnimation(anim_id, 1);
                board.tutorialAction("GRAB_OBJECTS");
            } else if (_some_grab_direction_failed_grabbing)
            {
                Sounds.play("Pick_Up_Fail");
            }
        }
        else
        {
            launchCarriedItems();
        }

        testDie();
    }

    /// <summary>
    /// Pushable items are pushed out and drop out of items, so index i stays in place for the next
    /// one; unpushable items are stepped over with i++. Example: carrying two items where one
    /// cannot be pushed leaves i = 1. That item stays carried and num_steps_carrying keeps its
    /// value, so CanDrop still refuses.
    /// </summary>
    private void launchCarriedItems()
    {
        Sounds.play("Throw_Variants");
        board.tutorialAction("LAUNCH_OBJECTS");

        string anim_id = "throw";

        if (isWeak())
        {
            anim_id = "weak_throw";
        }

        requestAnimation(anim_id, 1);

        // release items
        int i = 0;
        while (items.Count - i > 0)
        {
            DORLERIO_GameObject item = items[i];
            if (item.canBePushedBy(this))
            {
                string _push_direction = getPushDirection(item, this);
                // An item that is not next to the hero as a whole takes its direction from the
                // first of its children that is.
                if (_push_direction == "none")
                {
                    foreach (DORLERIO_GameObject _the_child in item.the_childs)
                    {
                        _push_direction = getPushDirection(_the_child, this);
                        if (_push_direction != "none")
                        {
                            break;
                        }
                    }
                }

                if (item.the_parent != null)
                {
                    Main.error("trying to put an object that has parent");
                }

                // An item's own distance_when_pushed overrides the config value
                // max_distance_for_launching.
                int _max_distance_when_pushed = Funcs.JSONToInt(Assets.getConfig("max_distance_for_launching"));
                if (item.getDetail("distance_when_pushed") != null)
                {
                    _max_distance_when_pushed = Funcs.JSONToInt(item.getDetail("distance_when_pushed"));
                }
                pushOneObject(item, _push_direction, _max_distance_when_pushed);
            }
            else
            {
                i++;
            }
        }

        // Grab markers reappear only if the hands are now empty, because showObjectsItCanGrab
        // returns early otherwise.
        showObjectsItCanGrab();

        num_steps_hurt_carrying = 0;
        if (i == 0)
        {
            num_steps_carrying = 0;
        }
    }

    /// <summary>
    /// Chooses a gender 50/50 the first time and stores it. When the reveal animation ends, it
    /// picks a random combination for that gender, applies it and stores the resulting parts for
    /// later sessions. Unity's Random.value can return exactly 1, so the index is clamped. Example:
    /// 4 combinations and a value of 1.0 give (int)4, which Min turns into 3.
    /// </summary>
    public void reveal(DORLERIO_GameObject.AnimationDoneDelegate _animation_done = null)
    {
        if (Main.npcs.getNPCState("$hero")["gender"] == null)
        {
            if (UnityEngine.Random.value > .5f)
            {
                Main.npcs.getNPCState("$hero").SetField("gender", "f");
            }
            else
            {
                Main.npcs.getNPCState("$hero").SetField("gender", "m");
            }
        }

        requestAnimation("reveal", 1, 0, 0, delegate ()
    {
        JSONObject available_combinations;

        if (Main.npcs.getNPCState("$hero")["gender"].str == "f")
        {
            available_combinations = getDetail("female_combinations");
        }
        else
        {
            available_combinations = getDetail("male_combinations");
        }

        int random_index = Mathf.Min((int)(available_combinations.list.Count * UnityEngine.Random.value), Mathf.Max(0, available_combinations.list.Count - 1));
        JSONObject available_combination = available_combinations[random_index];

        // A forced reveal looks through both lists merged and falls back to the first combination
        // when the offset runs past the end. The stored gender follows the list the chosen
        // combination came from.
        if (forceReveal)
        {
            available_combinations = Funcs.mergeObjects(getDetail("female_combinations"), getDetail("male_combinations"));
            if (available_combinations.Count > forceRevealOffset)
            {
                available_combination = available_combinations[forceRevealOffset];
            }
            else
            {
                available_combination = available_combinations[0];
            }

            if (getDetail("female_combinations").list.IndexOf(available_combination) != -1)
            {
                Main.npcs.getNPCState("$hero")["gender"].str = "f";
            }
            else
            {
                Main.npcs.getNPCState("$hero")["gender"].str = "m";
            }

            forceRevealOffset++;
            forceReveal = false;
        }

        doGfx(available_combination.str);

        // save these parts for next time
        Main.npcs.getNPCState("$hero")["parts"] = extra_parts;

        if (_animation_done != null)
        {
            _animation_done.Invoke();
        }
    });
    }

    /// <summary>
    /// Waits until the options menu has closed, then teleports to the configured start room. The
    /// teleport is tracked only when moveToRoom accepted it in normal mode; the first flag tells
    /// whether the teleport teaching stage was still below 3.
    /// </summary>
    public void moveBackHome(bool _from_options_menu)
    {
        CallbacksList.CallbackDelegate _TODO = delegate ()
        {
            int _new_room_x = Funcs.JSONToInt(Assets.getConfig("start_room_x"));
            int _new_room_y = Funcs.JSONToInt(Assets.getConfig("start_room_y"));
            if (moveToRoom(_new_room_x, _new_room_y) && game != null && game.game_mode == "normal")
            {
                Main.scribing.trackTeleport(Main.teleport_teach_state < 3, _from_options_menu);
            }
        };

        Main.closeOptionsMenu(_TODO);
    }

    /// <summary>
    /// Drops every item on the cell it already occupies. CanDrop(true) may show the "must throw"
    /// feedback first. Each release removes items[0], so the loop ends once the list is empty.
    /// </summary>
    public void dropCarriedItemsWithoutThrowing()
    {
        if (!CanDrop(true))
        {
            return;
        }

        Main.can_show_drop_hint = false;
        Main.scribing.incrementDrop();

        while (items.Count > 0)
        {
            releaseOneObject(items[0], items[0].tile.cell_x, items[0].tile.cell_y);
        }

        // Uses the static Instance rather than this; the two are the same object when only one
        // hero exists.
        Instance.setIdleAnimation();
    }

    /// <summary>
    /// Returns false, before changing anything, if any carried type has no empty cell on the board.
    /// Each type is checked on its own, so cells are not reserved. Otherwise it throws what it can,
    /// then places each item that is still held on an empty cell or teleports it away, and returns
    /// true. In the start room, rescue_this items other than "needy_kid" become fixed in place and
    /// are counted as rescued.
    /// </summary>
    public bool dropCarriedItemsInCurrentRoom()
    {
        Point _cell = null;

        foreach (DORLERIO_GameObject releasing_obj in items)
        {
            _cell = board.findEmptyCell(true, releasing_obj.type);
            if (_cell == null)
            {
                return false;
            }
        }

        if (numItems() > 0)
        {
            launchCarriedItems();
        }

        while (items.Count > 0)
        {
            DORLERIO_GameObject _the_obj = items[0];
            _cell = board.findEmptyCell(true, _the_obj.type);

            if (_cell != null && _the_obj.getDetail("rescue_this") != null && _the_obj.getDetail("rescue_this").b && _the_obj.game.isStartRoom() && _the_obj.type != "needy_kid")
            {
                _the_obj.setDetail("can_carry_between_rooms", new JSONObject(false));
                _the_obj.setDetail("can_walk_over", new JSONObject(false));
                _the_obj.incObjectRescued(false);
            }

            if (_cell != null)
            {
                releaseOneObject(_the_obj, Convert.ToInt32(_cell.x), Convert.ToInt32(_cell.y));
            }
            else
            {
                teleportOneObject(_the_obj);
            }
        }

        return true;
    }

    /// <summary>
    /// The pending room move waiting for the counter to settle. While it is set, further moveToRoom
    /// calls are refused.
    /// </summary>
    private ProceduralAnimation wait_for_crafting = null;

    /// <summary>
    /// Refuses while a teleport is playing or one is already pending, and refuses if the hands
    /// cannot be emptied. Otherwise it schedules the move and returns true. The move runs only
    /// after waiting_important_animation has been 0 or less for three frames in a row. Example:
    /// counts 0, 0, 0 fire on the third frame; a count of 1 in between starts the wait again.
    /// </summary>
    public bool moveToRoom(int _new_room_x, int _new_room_y, bool _no_animate = false)
    {
        if(is_playing_tp_animation || wait_for_crafting != null)
        {
            return false;
        }
        bool _could_release_everything = dropCarriedItemsInCurrentRoom();

        if(!_could_release_everything)
        {
            return false;
        }

        Hero self = this;

        DORLERIO_GameObject.AnimationDoneDelegate doMove = delegate ()
        {
            // Scheduled moves are dropped once the victory sequence is playing or has played.
            if(game.playing_victory_sequence || game.victory_sequence_played)
            {
                return;
            }

            // At teleport teaching stage 2 the target is always room (0,0), cell (4,6), whatever
            // was requested.
            if(Main.teleport_teach_state == 2)
            {
                self.animateTpToRoom(0, 0, 4, 6);
            }
            else
            {
                Board _current_board = Board.createEmptyBoard(self.game);
                DORLERIO_GameObject.world_generation_stage = true;
                self.game.world.load(_current_board, _new_room_x, _new_room_y, false, true);
                // If the target room has no empty cell for the hero, the scheduled move does
                // nothing even though moveToRoom returned true.
                Point _cell = _current_board.findEmptyCell(false, self.type, null, null, true);
                if (_cell != null)
                {
                    self.animateTpToRoom(_new_room_x, _new_room_y, Convert.ToInt32(_cell.x), Convert.ToInt32(_cell.y), _no_animate);
                }
                _current_board.destroy();
                DORLERIO_GameObject.world_generation_stage = false;
            }
        };

        int not_waiting = 0;
        wait_for_crafting = new ProceduralAnimationFunction(game.pa_important, this, delegate (float _speed)
        {
            if(Main.game.waiting_important_animation <= 0)
            { 
                not_waiting++;
            }
            else
            {
                not_waiting = 0;
            }

            if(not_waiting > 2)
            {
                wait_for_crafting.removeListeners();
                wait_for_crafting = null;
                doMove();
            }
        });

        return true;
    }

    /// <summary>
    /// True from the start of the teleport animation until finishTeleport runs. moveToRoom refuses
    /// while it is set.
    /// </summary>
    bool is_playing_tp_animation = false;

    /// <summary>
    /// Without animation it changes room at once. Otherwise it holds the counter and input and
    /// plays "teleport"; finishTeleport releases both and changes room. A per-frame watch stops
    /// itself if the game was reset, and calls finishTeleport if the sprite leaves the teleport
    /// animation early, so input is not left blocked.
    /// </summary>
    private void animateTpToRoom(int _room_x, int _room_y, int _cell_x, int _cell_y, bool _no_animate = false)
    {
        if(_no_animate)
        {
            game.changeRoom(_room_x, _room_y, _cell_x, _cell_y, true);
        }
        else
        {
            is_playing_tp_animation = true;

            game.waiting_important_animation++;
            game.game_controls.ignoreInput();
            Game _game = game; // closure

            ProceduralAnimation wait_for_animation = null;

            GenericAnimationSprite.AnimationDelegate finishTeleport = delegate ()
            {
                // The flag makes finishTeleport run its body once even though both the animation
                // callback and the watch can call it.
                if (is_playing_tp_animation)
                {
                    is_playing_tp_animation = false;
                    if (wait_for_animation != null)
                    {
                        wait_for_animation.removeListeners();
                        wait_for_animation = null;
                    }

                    // if game was reset in the middle of animation
                    if(_game == null)
                    {
                        _game = Main.game;
                    }

                    if(_game == null)
                    {
                        return;
                    }

                    _game.waiting_important_animation--;
                    _game.game_controls.acceptInput();

                    _game.changeRoom(_room_x, _room_y, _cell_x, _cell_y, true);
                }

                _game = null;
            };

            requestAnimation("teleport", 1, 0, 0, finishTeleport);

            Sounds.play("Teleport_Away");

            wait_for_animation = new ProceduralAnimationFunction(game.pa_important, this, delegate (float _speed)
            {
                // if the game was resetted (from the debug options menu for example)
                if (Main.game == null || Main.game.hero == null || Main.game.hero.the_ani_sprite == null)
                {
                    wait_for_animation.removeListeners();
                    wait_for_animation = null;
                }
                // if somehow the animation was broken, force the end of it
                else if (Main.game.hero.the_ani_sprite.getCurrentAnimation() != "teleport")
                {
                    wait_for_animation.removeListeners();
                    wait_for_animation = null;
                    finishTeleport();
                }
            });
        }
    }

    /// <summary>
    /// Skips the object that was hinted last. The hint id includes the state only when hints exist
    /// for that state. Used hint indexes are kept per id, so pickRandomNonRepeating avoids
    /// repeating a hint until its list is used up.
    /// </summary>
    private void hintBumpedObject(DORLERIO_GameObject _gobject)
    {
        if (current_hint_object == _gobject)
        {
            return;
        }

        current_hint_object = _gobject;

        string _type = _gobject.type;
        string _state = current_hint_object.getSpecialState();
        if (!Assets.objectTextHints(_type, _state))
        {
            return;
        }

        string object_id = _type;
        if (Assets.objectTextHintHasState(_type, _state))
        {
            object_id += "_with_state_" + _state;
        }

        List<int> used_hints = new List<int>();
        if (hint_object_seen.ContainsKey(object_id))
        {
            used_hints = hint_object_seen[object_id];
        }
        JSONObject list_of_hints = Assets.objectTextHints(_type, _state);
        if (list_of_hints.Count == 0)
        {
            return;
        }
        int chosen_one = Funcs.pickRandomNonRepeating(list_of_hints.list, ref used_hints);
        hint_object_seen[object_id] = used_hints;

        game.the_ui.hint(list_of_hints[chosen_one].str, _gobject, -1);
    }

    /// <summary>
    /// Does nothing outside the tutorial. At state 1 it plays the parent's story: the hero and the
    /// parent are shown on a white overlay with a dialog, and the state becomes 2 when the dialog
    /// closes. Any other state shows the repeat chatter. Each nested callback checks the mode
    /// again, since the player may have left the tutorial while an animation or dialog was running.
    /// </summary>
    private void interactFirstTutorialRoom(DORLERIO_GameObject _obj)
    {
        if (Main.game.game_mode != "tutorial")
        {
            return;
        }

        if(Funcs.JSONToInt(_obj.getDetail("tutorial_1_state")) == 1)
        {
            // NPC.interacting stays set for the whole story, which also makes setIdleAnimation
            // reset its variation history. It is cleared in the dialog's close callback.
            NPC.interacting = true;
            _obj.hideExclamation();
            game.the_weather.fadeOutAmbientSound("Parent_sob_tutorial_1");
            board.temporarlyChangeFloorText(string.Empty, -9999, -9999, 1000, 0x31675E);
            _obj.the_ani_sprite.playAnimation("trip_to_idle", 1, 0, 0, delegate ()
            {
                if(Main.game.game_mode != "tutorial")
                {
                    return;
                }

                // A parent left of the hero calls faceLeft, provided it has a Flip behaviour.
                if (_obj.tile.cell_x < Main.game.hero.tile.cell_x)
                {
                    if(_obj.hasBehaviorType("Flip"))
                    {
                        (_obj.getBehaviourOfType("Flip") as Flip).faceLeft(_obj);
                    }
                }
                _obj.game.the_ui.showWhite();
                _obj.game.the_ui.addWhiteObject(_obj.game.hero);
                _obj.game.the_ui.addWhiteObject(_obj);
                _obj.game.the_ui.showDialog(Assets.translate("tutorial_parent_story"), _obj, null, null, delegate ()
                {
                    if(Main.game.game_mode != "tutorial")
                    {
                        return;
                    }
                    
                    JSONObject new_state = new JSONObject(2);
                    new_state.i = 2;
                    _obj.setDetail("tutorial_1_state", new_state);
                    _obj.game.the_ui.hideWhite();
                    NPC.interacting = false;
                }, null, 0, 18);
            });
        }
        else
        {
            _obj.game.the_ui.showChatter(_obj, Assets.translate("tutorial_parent_repeat"));
        }
    }
}
