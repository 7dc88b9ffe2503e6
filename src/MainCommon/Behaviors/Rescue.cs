/*
 * Reunites a rescuer object with nearby objects whose type is listed in rescue_types. On each loop
 * and on tryToRescue, a flood fill starts from the rescuer's cell and spreads through four-way
 * neighbours. Each cell is visited once, and the fill continues only through cells holding
 * rescuable objects. Each rescued object is placed in the world at a free cell of the configured
 * start room, or else swapped with a suitable existing object there. A heart animation then
 * removes it from the board. The first one rescued walks to the rescuer and both hug, then the
 * rescuer shrinks away; later ones wait a growing delay. game and rescuer are per-check state read
 * by the animation callbacks.
 */
using System.Collections.Generic;

public class Rescue : Behavior {
    List<string> rescue_types;

    Game game;

    int total_rescued_so_far;

    float rescuer_pos_x;

    float rescuer_pos_y;

    DORLERIO_GameObject rescuer;

    /// <summary>
    /// Visited cells, keyed by x then y. The table is reset on each check, so a cell is processed
    /// at most once per flood fill.
    /// </summary>
    Dictionary<int, Dictionary<int,int>> tested_cells = new Dictionary<int, Dictionary<int, int>>();

    public Rescue(JSONObject _rescue_types)
    {
        rescue_types = Funcs.JSONToList<string>(_rescue_types);
    }

    /// <summary>
    /// Returns the number of objects rescued in the connected group reached from this cell.
    /// _ignore_this_one lets the starting cell, the rescuer's own, skip the candidate checks while
    /// still spreading to its neighbours.
    /// </summary>
    private int recursiveRescue(Board _board, int _cell_x, int _cell_y, bool _ignore_this_one = false)
    {
        if (_board.outOfLimits(_cell_x, _cell_y))
        {
            return 0;
        }

        if (!tested_cells.ContainsKey(_cell_x))
        {
            tested_cells[_cell_x] = new Dictionary<int, int>();
        }
        else
        {
            if (tested_cells[_cell_x].ContainsKey(_cell_y))
            {
                return 0;
            }
        }

        // Marked as visited before the object is examined, so a rejected cell is not retried when
        // reached from another neighbour.
        tested_cells[_cell_x][_cell_y] = 1;

        int _r = 0;

        if (!_ignore_this_one)
        {
            DORLERIO_GameObject _obj = _board.getObjectAt(_cell_x, _cell_y);

            if (_obj == null)
            {
                return 0;
            }

            bool _do_it = false;

            foreach (string _type in rescue_types)
            {
                if (string.Equals(_obj.type, _type))
                {
                    _do_it = true;
                    break;
                }
            }

            if (!_do_it)
            {
                return 0;
            }

            // Objects the hero is holding are left alone.
            if (game.hero.hasItem(_obj))
            {
                return 0;
            }

            if (_obj.used_in_rescued_animation)
            {
                return 0;
            }

            if (_obj.grabed_by != null)
            {
                return 0;
            }

            if (_obj.is_moving_please_ignore)
            {
                return 0;
            }

            _r = 1;
            total_rescued_so_far += 1;

            // Flagged before relocation, so later checks skip this object.
            _obj.used_in_rescued_animation = true;

            int _rx = Funcs.JSONToInt(Assets.getConfig("start_room_x"));
            int _ry = Funcs.JSONToInt(Assets.getConfig("start_room_y"));

            if (string.Equals(_obj.type, "needy_kid"))
            {
                // After needyKidToNormalKid, the object now at this cell is fetched again and
                // flagged, and that object is the one carried forward.
                _obj = _obj.needyKidToNormalKid();

                _obj = _board.getObjectAt(_cell_x, _cell_y);

                _obj.used_in_rescued_animation = true;
            }

            _obj.setDetail("can_carry_between_rooms", new JSONObject(false));
            _obj.glowOff();
            _obj.hideItCanBeGrabbed();
            _obj.already_matched = true;

            // If no start-room cell can be found, the carry and matched flags are restored and
            // this cell contributes nothing, including to its neighbours.
            if (!rescueToBoard(_obj,game,_board,_rx,_ry))
            {
                _obj.setDetail("can_carry_between_rooms", new JSONObject(true));
                _obj.already_matched = false;

                return 0;
            }

            // Raised once per rescued object; rescueDone's heart callback lowers both counters.
            game.waiting_important_animation += 1;
            game.waiting_parent_rescue_animation += 1;

            game.hero.setIdleAnimation(-1, string.Empty);

            Main.log("kid " + total_rescued_so_far);

            DORLERIO_GameObject _rescued_obj = _obj;

            _rescued_obj.makeInert();

            // The offset puts the rescued object on the rescuer's left (-1) when it starts further
            // left, otherwise on the right. The two sprites are turned to face each other using
            // new Flip instances built from each existing Flip's flip_reverse.
            int _offset_modifier = 1;

            if (_rescued_obj.tile.cell_x < rescuer.tile.cell_x)
            {
                _offset_modifier = -1;

                if (_rescued_obj.hasBehaviorType("Flip"))
                {
                    Flip _flip = (Flip)_rescued_obj.getBehaviourOfType("Flip");

                    new Flip(_flip.flip_reverse).faceLeft(_rescued_obj);
                }

                if (rescuer.hasBehaviorType("Flip"))
                {
                    Flip _flip = (Flip)rescuer.getBehaviourOfType("Flip");

                    new Flip(_flip.flip_reverse).faceRight(rescuer);
                }
            }
            else
            {
                if (_rescued_obj.hasBehaviorType("Flip"))
                {
                    Flip _flip = (Flip)_rescued_obj.getBehaviourOfType("Flip");

                    new Flip(_flip.flip_reverse).faceRight(_rescued_obj);
                }

                if (rescuer.hasBehaviorType("Flip"))
                {
                    Flip _flip = (Flip)rescuer.getBehaviourOfType("Flip");

                    new Flip(_flip.flip_reverse).faceLeft(rescuer);
                }
            }

            PA_Group _pa_group = game.pa_important;

            // Only the first rescue of a check plays the full scene. The rescuer goes inert and
            // turns happy, and the rescued object walks to half a cell beside it, then both play
            // matching hug animations.
            if (total_rescued_so_far == 1)
            {
                rescuer.glowOff();
                rescuer.hideItCanBeGrabbed();
                rescuer.makeInert();

                rescuer.the_ani_sprite.playAnimation("turn_happy");
                _rescued_obj.the_ani_sprite.playAnimation("walk");

                new ProceduralAnimationMove(_pa_group, _rescued_obj, rescuer_pos_x + Main.game.board.cell_width / 2.0f / 100.0f * _offset_modifier, rescuer_pos_y, game.generic_speed / 2.0f, delegate
                {
                    // Raised again for the hug. The rescued object's hug completion lowers this
                    // pair, leaving the first pair for rescueDone.
                    game.waiting_important_animation += 1;
                    game.waiting_parent_rescue_animation += 1;

                    var _rescuer_variations = rescuer.the_ani_sprite.getVariations("hug");

                    string _hug_animation = _rescuer_variations[(int)(UnityEngine.Random.value * _rescuer_variations.Count)];

                    rescuer.the_ani_sprite.playAnimation(_hug_animation, 1, 0, 0, delegate
                    {
                        rescuer.requestAnimation("hug_idle");

                        // After the hug, the rescuer shrinks to zero and is removed. rescuer is
                        // then cleared, so no later callback may read it.
                        new ProceduralAnimationScale(_pa_group, rescuer, 0, 0, 15, delegate
                        {
                            if (rescuer.board != null)
                            {
                                rescuer.board.removeObject(rescuer);
                            }

                            if (rescuer.game != null)
                            {
                                rescuer.game.updateAdjancencies();
                            }

                            rescuer = null;
                        });
                    });

                    new ProceduralAnimationMove(_pa_group, _rescued_obj, rescuer_pos_x + 0.35f * Main.getScaleX() * _offset_modifier, rescuer_pos_y - 0.02f * Main.getScaleY(), game.generic_speed / 2.0f);

                    var _variations = _rescued_obj.the_ani_sprite.getVariations("hug");

                    // The rescued object's hug is the variation at the same index as the
                    // rescuer's, so both variation lists must line up in order and length.
                    string _animation = _variations[_rescuer_variations.IndexOf(_hug_animation)];

                    _rescued_obj.the_ani_sprite.playAnimation(_animation, 1, 0, 0, delegate
                    {
                        game.waiting_important_animation -= 1;
                        game.waiting_parent_rescue_animation -= 1;

                        _rescued_obj.requestAnimation("hug_idle");

                        rescueDone(0,_rescued_obj,_pa_group);
                    });
                });
            }
            else
            {
                _rescued_obj.requestAnimation("happy1");

                // Later rescues skip the walk and hug. The delay grows with the count: the second
                // one rescued waits 55 + 2×10 = 75 updates.
                rescueDone(55 + total_rescued_so_far*10,_rescued_obj,_pa_group);
            }
        }

        _r += recursiveRescue(_board, _cell_x + 1, _cell_y);
        _r += recursiveRescue(_board, _cell_x - 1, _cell_y);
        _r += recursiveRescue(_board, _cell_x, _cell_y - 1);
        _r += recursiveRescue(_board, _cell_x, _cell_y + 1);

        return _r;
    }

    /// <summary>
    /// Counts _delay down once per update of a function animation. When the count runs out, it
    /// stops listening, shrinks the object and shows a heart at the object's screen position. When
    /// the heart finishes, it records the rescue, restores the grab, mole and push flags, lowers
    /// the waiting counters and removes the object from the board.
    /// </summary>
    void rescueDone(int _delay,DORLERIO_GameObject _rescued_obj, PA_Group _pa_group)
    {
        ProceduralAnimationFunction _ani_delay = null;

        _ani_delay = new ProceduralAnimationFunction(_pa_group, _rescued_obj, delegate (float param)
        {
            // Post-decrement compares the old value, so a delay of 0 fires on the first update and
            // 75 on the 76th.
            if (_delay-- <= 0)
            {
                // Listeners are removed first so the countdown fires only once.
                _ani_delay.removeListeners();

                ProceduralAnimationScale _ani = new ProceduralAnimationScale(_pa_group, _rescued_obj, 0, 0, 15);

                float _x = _rescued_obj.x + Main.game.board.x + Main.game.board.tiles_layer.x + -0.3f;
                float _y = _rescued_obj.y + Main.game.board.y + Main.game.board.tiles_layer.y + 0.5f;

                game.the_ui.showHeartAnimation(_x, _y, delegate
                {
                    _rescued_obj.incObjectRescued(true);

                    _rescued_obj.setDetail("can_grab", new JSONObject(true));
                    _rescued_obj.setDetail("cant_be_moled", new JSONObject(false));
                    _rescued_obj.setDetail("cant_be_pushed", new JSONObject(false));

                    game.waiting_important_animation -= 1;
                    game.waiting_parent_rescue_animation -= 1;

                    if (_rescued_obj.board != null)
                    {
                        _rescued_obj.board.removeObject(_rescued_obj);
                    }

                    if (_rescued_obj.game != null)
                    {
                        _rescued_obj.game.updateAdjancencies();
                    }
                });
            }
        });
    }

    /// <summary>
    /// Tries up to 1000 random cells in the start room, with x from 3 to width-4 and y from 3 to
    /// height-4 of the current board, looking for an empty world slot. Failing that, it tries 1000
    /// more for a cell holding a replaceable single-cell object. It removes that object from the
    /// world, recreates it on the current board at the rescued object's cell from its saved data,
    /// and puts the rescued object in the freed slot. Returns false only when both searches run
    /// out.
    /// </summary>
    private bool rescueToBoard(DORLERIO_GameObject _testobj, Game game, Board _board,int _rx,int _ry)
    {
        int _trys = 1000;

        int _tx = 0;

        int _ty = 0;

        while (_trys > 0)
        {
            _tx = Funcs.randomNumber(3, _board.board_width - 4);
            _ty = Funcs.randomNumber(3, _board.board_height - 4);

            if (game.world.getObjectAt(_rx, _ry, _tx, _ty) == null)
            {
                break;
            }

            _trys --;
        }

        // _trys is still positive only if the loop broke on finding an empty cell.
        if (_trys > 0)
        {
            game.world.setObjectAt(_testobj, _rx, _ry, _tx, _ty);
        }
        else
        {
            JSONObject _object_types = Assets.getConfig("object_types");

            _trys = 1000;

            while (_trys > 0)
            {
                _tx = Funcs.randomNumber(3, _board.board_width - 4);
                _ty = Funcs.randomNumber(3, _board.board_height - 4);

                JSONObject _obj = game.world.getObjectAt(_rx, _ry, _tx, _ty);

                string _type = _obj.GetField("type").str;

                // These types are never displaced.
                if (string.Equals(_type, "kid") ||
                    string.Equals(_type, "parent_dummy") ||
                    string.Equals(_type, "mayor") ||
                    string.Equals(_type, "door") ||
                    string.Equals(_type, "wall") ||
                    string.Equals(_type, "exclusion_zone") ||
                    string.Equals(_type, "berrybarrow") ||
                    string.Equals(_type, "lamppost_1") ||
                    string.Equals(_type, "lamppost_2"))
                {
                    _trys --;

                    continue;
                }

                JSONObject _o = _object_types[_type];

                // Types whose object_types entry has a non-empty parts list are multi-cell and are
                // skipped.
                if (_o != null && _o.HasField("parts"))
                {
                    JSONObject _parts = _o["parts"];

                    if (_parts.list.Count > 0)
                    {
                        _trys --;

                        continue;
                    }
                }

                game.world.removeObject(_rx, _ry, _obj);

                // The displaced object takes the rescued object's place on the current board and
                // is restored from its saved data.
                DORLERIO_GameObject _temp_obj = _board.createObjectAt(_testobj.tile.cell_x, _testobj.tile.cell_y, _type);
                _temp_obj.getLoadData(_obj["data"]);

                game.world.setObjectAt(_testobj, _rx, _ry, _tx, _ty);

                break;
            }
        }

        // In the fallback search, _trys is positive only after a successful swap.
        if (_trys > 0)
        {
            return true;
        }

        Main.warn("cant find where to place the rescued object");

        return false;
    }

    /// <summary>
    /// Returns how many objects were rescued. It does nothing for a grabbed rescuer, in the start
    /// room, or once the rescuer is already reunited. Otherwise it resets the per-check state and
    /// starts the flood fill at the rescuer's own cell.
    /// </summary>
    public int checkIfItHasSomethingToRescue(DORLERIO_GameObject _gobject)
    {
        if (_gobject.grabed_by != null)
        {
            return 0;
        }

        if (_gobject.game.isStartRoom())
        {
            return 0;
        }

        if (_gobject.used_in_rescued_animation == true)
        {
            return 0;
        }

        // recursiveRescue and the animation callbacks read game and rescuer, so they must be set
        // before the fill starts.
        game = _gobject.game;

        rescuer = _gobject;

        tested_cells = new Dictionary<int, Dictionary<int, int>>();

        total_rescued_so_far = 0;

        // The rescuer's position at check time is where the first rescued object walks to.
        rescuer_pos_x = _gobject.x;
        rescuer_pos_y = _gobject.y;

        int _r = recursiveRescue(Main.game.board, _gobject.tile.cell_x, _gobject.tile.cell_y, true);

        if (_r != 0)
        {
            Sounds.play("Parent_Child_Reunion");

            // Flagged so that later loops return early while the hug plays.
            _gobject.used_in_rescued_animation = true;

            _gobject.the_ani_sprite.playAnimation("hug", 1, 0, 0, delegate
            {
                game.waiting_important_animation -= 1;

                _gobject.board.removeObject( _gobject);
                game.updateAdjancencies();
            });
        }

        return _r;
    }

    /// <summary>
    /// The check runs every loop; tryToRescue runs the same check on demand.
    /// </summary>
    public override void loop(DORLERIO_GameObject _gobject)
    {
        checkIfItHasSomethingToRescue(_gobject);
    }

    public override void tryToRescue(DORLERIO_GameObject _gobject)
    {
        checkIfItHasSomethingToRescue(_gobject);
    }
}
