/*
 * Each loop adds speed to accumulated_steps and, once the total reaches 1, spends one step trying
 * to move one cell in a random direction. A move that canMove allows is cancelled if the
 * destination is in the current room's black list. After that, any behavior on the object can veto
 * the move through shouldForceDisallowRandomMove. If the move is blocked, any behavior can force
 * it through shouldForceAllowRandomMove. Behaviors are notified before and after the move. A mayor
 * only wanders in menu mode, and sick NPCs and grabbed or stunned objects stay still.
 */
using System;
using System.Collections.Generic;

public class RandomMove : Behavior {
    public float speed;

    public JSONObject black_lists;

    public float accumulated_steps = UnityEngine.Random.value;

    public RandomMove(JSONObject _speed, JSONObject _black_lists)
    {
        // _speed must be non-null. No default is applied, so a value of 0 means the object never
        // moves.
        speed = _speed.f;

        black_lists = _black_lists;
    }

    public override JSONObject addSaveData(DORLERIO_GameObject _gobject, JSONObject _gameobj)
    {
        // Only the step fraction is saved, and it goes on the object's own record.
        _gameobj.SetField("accumulated_steps", accumulated_steps);

        return base.addSaveData(_gobject, _gameobj);
    }

    public override void getLoadData(DORLERIO_GameObject _gobject, JSONObject _gameobj, JSONObject _behaviorobj)
    {
        base.getLoadData(_gobject, _gameobj, _behaviorobj);

        if (_gameobj.HasField("accumulated_steps"))
        {
            accumulated_steps = _gameobj.GetField("accumulated_steps").f;
        }
    }

    public override void loop(DORLERIO_GameObject _gobject)
    {
        if (string.Equals(_gobject.type, "mayor") && !string.Equals(Main.game.game_mode, "menu"))
        {
            return;
        }

        NPC _npc = (NPC) _gobject.getBehaviourOfType("NPC");

        // hasBehaviorType is checked first, so isEffect is only called on objects that have an NPC
        // behavior.
        if (_gobject.hasBehaviorType("NPC") && _npc.isEffect("sick"))
        {
            return;
        }

        if (_gobject.grabed_by != null)
        {
            return;
        }

        if (_gobject.hasBehaviorType("Stunned"))
        {
            return;
        }

        accumulated_steps += speed;

        if (accumulated_steps < 1)
        {
            return;
        }

        accumulated_steps -= 1;

        // Unlike PredictableMove, the step is spent before the moved-this-turn check, so an
        // already-moved object still uses up its progress.
        if (_gobject.hasMovedThisTurn())
        {
            return;
        }

        //pick randomdirection

        List<string> _directions = new List<string>
        {
            "left",
            "right",
            "up",
            "down"
        };

        // Only one random direction is tried per step; if it is blocked, no other direction is
        // attempted.
        string _direction = _directions[Funcs.randomNumber(0, _directions.Count - 1)];

        bool _can_move = _gobject.canMove(_direction, 1, new List<DORLERIO_GameObject>());

        if (_can_move && black_lists != null)
        {
            // Black lists are keyed by room id, e.g. room 2,3 gives room_2_3. Each entry's x and y
            // are compared with the destination cell.
            string _room_id = "room_" + _gobject.game.room_x + "_" + _gobject.game.room_y;

            if (black_lists.HasField(_room_id))
            {
                List<JSONObject> _black_list = black_lists[_room_id].list;

                foreach (JSONObject _pos in _black_list)
                {
                    if (Funcs.JSONToInt(_pos["x"]) == _gobject.tile.cell_x + _gobject.game.directions[_direction]["x"] && Funcs.JSONToInt(_pos["y"]) == _gobject.tile.cell_y + _gobject.game.directions[_direction]["y"])
                    {
                        _can_move = false;
                    }
                }
            }
        }

        if (_can_move)
        {
            // check if someone wants to stop this
            foreach (Behavior _b in _gobject.behaviors)
            {
                if (_b.shouldForceDisallowRandomMove(_gobject, _direction))
                {
                    _can_move = false;
                    break;
                }
            }
        }

        if (!_can_move)
        {
            // check if someone wants to force this
            foreach (Behavior _b in _gobject.behaviors)
            {
                if (_b.shouldForceAllowRandomMove(_gobject, _direction))
                {
                    _can_move = true;
                    break;
                }
            }
        }

        if (_can_move)
        {
            foreach (Behavior _b in _gobject.behaviors) {
                _b.beforeRandomMove(_gobject, _direction);
            }

            _gobject.moveDirection(_direction, 1, _gobject.game.generic_speed, null, _gobject.game.pa_important);
            _gobject.setMovedThisTurn();

            foreach (Behavior _b in _gobject.behaviors)
            {
                _b.afterRandomMove(_gobject, _direction);
            }
        }
    }
}
