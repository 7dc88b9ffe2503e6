/*
 * When a potion object is pushed, it targets the cell just beyond it in the push direction. It
 * resolves the object there to its root parent and, unless that is a wall, a door, marked
 * cant_be_potioned, or multi-part while only_apply_to_1x1 is set, copies its configured properties
 * and behaviors onto it. Unconsumable potions apply at once. Consumable ones fade their shadow and
 * play a break animation if one exists. After half a second they apply the effects and leave the
 * board, relocating when eternal or else being removed.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;

public class Potion : Behavior {
    public List<JSONObject> add_behaviors;
    public JSONObject add_properties;
    public bool unconsumable;
    public bool only_apply_to_1x1;

    public Potion (JSONObject _add_behaviors, JSONObject _add_propoerties, JSONObject _unconsumable, JSONObject _only_apply_to_1x1)
    {
        // _add_behaviors is dereferenced without a null check, unlike the two flags below, which
        // stay false when absent.
        add_behaviors = _add_behaviors.list;

        add_properties = _add_propoerties;

        if (_unconsumable != null)
        {
            unconsumable = _unconsumable.b;
        }

        if (_only_apply_to_1x1 != null)
        {
            only_apply_to_1x1 = _only_apply_to_1x1.b;
        }
    }

    public override void afterPushed(DORLERIO_GameObject _gobject, string _direction, int _distance, bool _pushed_by_player, bool _charge_push = false)
    {
        // The target cell is the potion's current tile offset by the game's direction table entry
        // for _direction.
        int _dest_x = _gobject.tile.cell_x + _gobject.game.directions[_direction]["x"];
        int _dest_y = _gobject.tile.cell_y + _gobject.game.directions[_direction]["y"];

        DORLERIO_GameObject _dest_obj = Main.game.board.getObjectAt(_dest_x, _dest_y);

        if (_dest_obj == null)
        {
            return;
        }

        // Parts of multi-cell objects are resolved to their root, so type and detail checks apply
        // to the whole object.
        while (_dest_obj.the_parent != null)
        {
            _dest_obj = _dest_obj.the_parent;
        }

        if (string.Equals(_dest_obj.type, "wall") || string.Equals(_dest_obj.type, "door"))
        {
            return;
        }

        if (_dest_obj.getDetail("cant_be_potioned") != null && _dest_obj.getDetail("cant_be_potioned").b)
        {
            return;
        }

        // A non-empty parts list marks a multi-cell object, which is rejected when
        // only_apply_to_1x1 is set.
        if (only_apply_to_1x1 && _dest_obj.getDetail("parts") != null && _dest_obj.getDetail("parts").list.Count > 0)
        {
            return;
        }

        // Plays a sound named after the potion's type, falling back to the default activation
        // sound.
        Sounds.playIfExists("Potion_Activate_" + _gobject.type, "Potion_Activate_default_sound");

        if (unconsumable)
        {
            applyEffects(_dest_obj);
        }
        else
        {
            Game _game = _gobject.game;

            // Keeps the important-animation counter raised for the 0.5 s delay. The OnComplete
            // below lowers it even when the potion has left the board, so the count stays
            // balanced.
            _game.waiting_important_animation += 1;

            DOTween.To(() => _gobject.shadow.alpha, delegate (float x) {
                _gobject.shadow.alpha = x;
            }, 0, 0.5f).SetEase(Ease.Linear).SetId<Tween>(_gobject);

            if (_gobject.the_ani_sprite.isAnimation("break"))
            {
                _gobject.the_ani_sprite.playAnimation("break", 1, 0, 0, null);
            }

            DOTween.Sequence().SetDelay(0.5f).OnComplete(delegate
            {
                // If the potion was removed from the board during the delay, the effects are
                // skipped but the counter is still lowered.
                if (_gobject != null && _gobject.tile != null)
                {
                    applyEffects(_dest_obj);

                    _game = _gobject.game;

                    if (_gobject.getDetail("eternal") != null && _gobject.getDetail("eternal").b)
                    {
                        _gobject.moveToRandomBoard();
                    }
                    else
                    {
                        Main.game.board.removeObject(_gobject);
                    }

                    // Adjacencies are recomputed because the potion's cell is now vacated.
                    _game.updateAdjancencies(false);
                }

                _game.waiting_important_animation -= 1;

            }).Play();
        }
    }

    /// <summary>
    /// A destroyed target gets nothing. Otherwise it is bumped, add_properties is merged into
    /// extra_details key by key (overwriting existing keys), and add_behaviors is attached.
    /// </summary>
    private void applyEffects(DORLERIO_GameObject _dest_obj)
    {
        if (_dest_obj.destroyed)
            return;

        _dest_obj.requestAnimation("bump", 1, 0, 0, null, false, true);

        if (add_properties != null && add_properties.list != null)
        {
            if (_dest_obj.extra_details == null)
            {
                _dest_obj.extra_details = new JSONObject();
            }

            foreach (string _key in add_properties.keys)
            {
                _dest_obj.extra_details.SetField(_key, add_properties[_key]);
            }
        }

        if (add_behaviors != null)
        {
            _dest_obj.addExtraBehaviors(add_behaviors);
        }
    }
}
