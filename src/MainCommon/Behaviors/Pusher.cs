/*
 * When this object is pushed, it pushes the line of objects in front of it, up to max_to_push
 * objects and up to pusher_distance cells. Objects are gathered outward from the pusher. Gathering
 * stops at an empty cell, a cant_be_pushed object, a hero carrying items, a wall or a door. The
 * largest distance every gathered object can move is then found step by step, and all of them are
 * moved that far at fast speed.
 */
using System.Collections.Generic;

public class Pusher : Behavior {
    public int pusher_distance = 1;

    public int max_to_push = 1;

    public Pusher (JSONObject _dist, JSONObject _max_to_push)
    {
        // Both values are taken from JSON through JSONToInt, replacing the field initializers of
        // 1.
        pusher_distance = Funcs.JSONToInt(_dist);

        max_to_push = Funcs.JSONToInt(_max_to_push);
    }

    public override void afterPushed(DORLERIO_GameObject _gobject, string _direction, int _distance, bool _pushed_by_player, bool _charge_push = false)
    {
        List<DORLERIO_GameObject> _objects_to_move = new List<DORLERIO_GameObject>();

        int _acc = 0;

        while (_objects_to_move.Count < max_to_push)
        {
            // _acc counts the cells already covered by gathered objects along the push axis, so
            // each probe starts just past the previous object.
            int _dest_x = _gobject.tile.cell_x + _gobject.game.directions[_direction]["x"] * (_acc + 1);
            int _dest_y = _gobject.tile.cell_y + _gobject.game.directions[_direction]["y"] * (_acc + 1);

            DORLERIO_GameObject _dest_obj = Main.game.board.getObjectAt(_dest_x, _dest_y);

            if (_dest_obj == null)
            {
                break;
            }

            // cant_be_pushed is read from the object in the cell before resolving to its root; the
            // hero, wall and door checks below use the root.
            if (_dest_obj.getDetail("cant_be_pushed") != null && _dest_obj.getDetail("cant_be_pushed").b)
            {
                break;
            }

            while (_dest_obj.the_parent != null)
            {
                _dest_obj = _dest_obj.the_parent;
            }

            if (string.Equals(_dest_obj.type, "hero"))
            {
                if (_dest_obj.items.Count > 0)
                {
                    break;
                }
            }

            if (string.Equals(_dest_obj.type, "wall") || string.Equals(_dest_obj.type, "door"))
            {
                break;
            }

            _objects_to_move.Add(_dest_obj);

            // Advances by the root object's size along the push axis. For example, if the first
            // object is 2 wide and pushed sideways, _acc goes from 0 to 2, so the next probe is 3
            // cells from the pusher.
            _acc += (string.Equals(_direction, "left") || string.Equals(_direction, "right")) ?
                        _dest_obj.getPartsWidth() : _dest_obj.getPartsHeight();
        }

        if (_objects_to_move.Count > 0)
        {
            // how much we can move them

            int _move_dist = 0;
            bool _keep_pushing = true;

            // Grows the distance one cell at a time while every gathered object can move that far,
            // passing the whole list to canMove.
            while (_keep_pushing && _move_dist < pusher_distance)
            {
                // Checks from the farthest object back. The first object that cannot move ends the
                // search, keeping the last distance all of them could reach.
                for (int _i = _objects_to_move.Count - 1; _i >= 0; _i--)
                {
                    DORLERIO_GameObject _the_obj = _objects_to_move[_i];

                    if (!_the_obj.canMove(_direction, (_move_dist + 1), _objects_to_move))
                    {
                        _keep_pushing = false;

                        break;
                    }
                }

                if (_keep_pushing)
                {
                    _move_dist += 1;
                }
            }

            if (_move_dist != 0)
            {
                // Moves the objects farthest-first. Each calls pushedDone at the end of its move
                // unless it has left the board by then.
                for (int _i = _objects_to_move.Count - 1; _i >= 0; _i--)
                {
                    // The delegate is invoked immediately, so _i still holds this iteration's
                    // index when it is read.
                    nonReturnDelegate _move_it = delegate ()
                    {
                        DORLERIO_GameObject _the_obj = _objects_to_move[_i];

                        float _speed = _gobject.game.fast_speed;

                        _the_obj.moveDirection(_direction, _move_dist, _speed, delegate
                        {
                            if (_the_obj.tile != null)
                            {
                                _the_obj.pushedDone(_direction, _move_dist, _pushed_by_player);
                            }
                        }, _gobject.game.pa_important);
                    };

                    _move_it();
                }
            }
        }
    }

    delegate void nonReturnDelegate();
}
