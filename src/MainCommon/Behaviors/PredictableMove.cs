/*
 * Moves an object one cell at a time by a rule chosen by move_type. The rule is one of: bounce
 * along the horizontal or vertical axis, switch axis when trapped, or wall-follow by turning left
 * or right. Each loop adds speed to accumulated_steps, and a move happens only once the total
 * reaches 1; for example, speed 0.5 moves every other loop. When the current direction is blocked,
 * up to four directions are tried, with the move_type rule choosing each next one. Move type,
 * direction and the step fraction are saved and restored.
 */
using System.Collections.Generic;

public class PredictableMove : Behavior {
    private string move_type;

    private string direction;

    public float speed;

    public float accumulated_steps = UnityEngine.Random.value;

    public PredictableMove (JSONObject _move_type, JSONObject _speed)
    {
        move_type = _move_type.str;

        // Default speed of 1 moves on every loop; a missing or zero _speed keeps this value.
        speed = 1;

        if (_speed != null && _speed.f != 0)
        {
            speed = _speed.f;
        }

        pickInitDirection();
    }

    public void pickInitDirection()
    {
        if (string.Equals(move_type, "horizontal"))
        {
            direction = (Funcs.randomNumber(0, 1) > 0) ? "left" : "right";
        }
        else if (string.Equals(move_type, "vertical"))
        {
            direction = (Funcs.randomNumber(0, 1) > 0) ? "up" : "down";
        }
        else
        {
            List<string> _directions = new List<string>
            {
                "left",
                "right",
                "up",
                "down"
            };

            // Other move types start in any of the four directions. Unknown types are logged but
            // still get a direction, and loop reports them again in its default case.
            direction = _directions[Funcs.randomNumber(0, _directions.Count - 1)];

            if (!string.Equals(move_type, "switch_if_trapped") &&
                !string.Equals(move_type, "turn_left") &&
                !string.Equals(move_type, "turn_right"))
            {
                Main.error("unknown move type for StraightMove: " + move_type);
            }
        }
    }

    public override void loop(DORLERIO_GameObject _gobject)
    {
        if (_gobject.grabed_by != null)
        {
            return;
        }

        if (_gobject.hasBehaviorType("Stunned"))
        {
            return;
        }

        // Checked before accumulating, so a turn in which the object was already moved adds no
        // progress.
        if (_gobject.hasMovedThisTurn())
        {
            return;
        }

        accumulated_steps += speed;

        if (accumulated_steps < 1)
        {
            return;
        }

        // Only one step is spent per loop, so any excess carries over. For example, speed 1.5
        // starting at 0.2 gives 1.7, a move, and 0.7 left; the next loop gives 2.2, a move, and
        // 1.2 left.
        accumulated_steps --;

        // A null direction, such as one restored from save data without a value, is replaced by a
        // fresh initial pick.
        if (direction == null)
        {
            pickInitDirection();
        }

        // At most four attempts. Each failed attempt changes direction according to move_type
        // before retrying, and the loop stops after the first successful move.
        for (int _i = 0; _i < 4; _i++)
        {
            if (_gobject.canMove(direction, 1, new List<DORLERIO_GameObject>()))
            {
                _gobject.moveDirection(direction, 1, _gobject.game.generic_speed, null, _gobject.game.pa_extra);
                _gobject.setMovedThisTurn();

                break;
            }

            switch (move_type)
            {
                case "horizontal":
                case "vertical":
                    // Horizontal and vertical simply reverse, so the attempts alternate between
                    // the two ends of one axis.
                    direction = _gobject.game.getOpositeDirection(direction);
                    break;

                case "switch_if_trapped":
                    // The first failure reverses direction. A later failure means both ends of the
                    // axis are blocked, so move_type is rewritten to the other axis, making the
                    // switch last for future loops.
                    if (_i == 0)
                    {
                        direction = _gobject.game.getOpositeDirection(direction);
                    }
                    else
                    {
                        if (direction == "up" || direction == "down")
                        {
                            move_type = "horizontal";
                            direction = (Funcs.randomNumber(0, 1) == 1) ? "left" : "right";
                        }
                        else
                        {
                            move_type = "vertical";
                            direction = (Funcs.randomNumber(0, 1) == 1) ? "up" : "down";
                        }
                    }
                    break;

                case "turn_left":
                    // Turns left. If that is blocked too, two right turns leave it facing right of
                    // the heading it had before this turn.
                    direction = _gobject.game.getTurnLeft(direction);

                    if (!_gobject.canMove(direction, 1, new List<DORLERIO_GameObject>()))
                    {
                        direction = _gobject.game.getTurnRight(direction);
                        direction = _gobject.game.getTurnRight(direction);
                    }
                    break;

                case "turn_right":
                    // Mirror of turn_left: tries right first, and if blocked ends up facing left
                    // of the previous heading.
                    direction = _gobject.game.getTurnRight(direction);

                    if (!_gobject.canMove(direction, 1, new List<DORLERIO_GameObject>()))
                    {
                        direction = _gobject.game.getTurnLeft(direction);
                        direction = _gobject.game.getTurnLeft(direction);
                    }
                    break;

                default:
                    Main.error("unknown movement type " + move_type);
                    break;
            }
        }
    }

    public override JSONObject addSaveData(DORLERIO_GameObject _gobject, JSONObject _gameobj)
    {
        // accumulated_steps is written onto the object's own save record. Move type and direction
        // go into the behavior's data, which is merged with the base save data.
        _gameobj.SetField("accumulated_steps", accumulated_steps);

        JSONObject _savedata = new JSONObject();

        _savedata.AddField("move_type", move_type);
        _savedata.AddField("direction", direction);

        return Funcs.mergeObjects(_savedata, base.addSaveData(_gobject, _gameobj));
    }

    public override void getLoadData(DORLERIO_GameObject _gobject, JSONObject _gameobj, JSONObject _behaviorobj)
    {
        base.getLoadData(_gobject, _gameobj, _behaviorobj);

        if (_gameobj.HasField("accumulated_steps"))
        {
            accumulated_steps = _gameobj.GetField("accumulated_steps").f;
        }

        if (_behaviorobj != null)
        {
            // Saved behavior data overrides the constructor's move type and its randomly picked
            // direction.
            move_type = _behaviorobj["move_type"].str;
            direction = _behaviorobj["direction"].str;
        }
    }
}
