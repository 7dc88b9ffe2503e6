/*
 * Plays scripted UI animations for Game_UI. The first is a three-stage "light together" scene: it
 * fades to white, changes rooms, rebuilds a gathering on the board, plays walk and kiss
 * animations, moves to a second room and ends on a translated cut scene. The others float resource
 * icons between the screen and the inventory bar while changing resource counts, float an item
 * image to the hero, fade out the cut scene, and fly a heart toward a fixed point. Each step
 * starts from the previous tween's OnComplete, so steps run strictly in order. The room-change
 * stages are parked in do_light_together_callback and do_light_together_callback2, and they do not
 * continue until those delegates are invoked.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;


public partial class Game_UI : GFXSprite
{
    public void doLightTogether(DORLERIO_GameObject _gobject_lt, GameUICallback _animation_done = null)
    {
        // The flag stays true through every stage and is cleared only when the final cut scene is
        // dismissed. Code that checks doingLightTogether sees the whole sequence as busy.
        doingLightTogether = true;
        this.cancelStatusEffects();

        // The container lives on the effects layer, so the white overlay covers the board and the
        // normal UI. The overlay starts at alpha 0 so the first tween fades it in over 0.6s.
        GFXSprite _container = GFXSprite.GetGFXSprite("Do Light Together");
        this.layer_ui_effects.addChild(_container);

        GFXSprite _overlay = this.createWhiteLayer();
        _container.addChild(_overlay);
        _overlay.alpha = 0.0f;

        // Only the type string is kept. Every later stage creates fresh objects of this type on
        // the new boards instead of reusing _gobject_lt.
        string _gobj_type = _gobject_lt.type;

        DOTween.To(() =>
        {//Open
            return _overlay.alpha;
        }, (float x) =>
        {
            _overlay.alpha = x;
        }, 1.0f, 0.6f).SetEase(Ease.Linear).SetId(_overlay).OnComplete(() =>
        {
            // The room change is only requested here. Stage 2 is stored in
            // do_light_together_callback and does not run until that field is invoked.
            Main.bandStandRoomOnNextFrame();


            do_light_together_callback = delegate
            {//Do the procedure (LT 2)
                // Clearing the field first means a later call through do_light_together_callback
                // cannot replay this stage.
                do_light_together_callback = null;
                doingLightTogether = true;

                GFXSprite _container_2 = GFXSprite.GetGFXSprite("Do Light Together Container 2");
                // Later stages reach the UI through Main.game.the_ui rather than the captured
                // instance.
                Main.game.the_ui.layer_ui_effects.addChild(_container_2);

                GFXSprite _overlay_2 = this.createWhiteLayer();
                _container_2.addChild(_overlay_2);
                // The second overlay starts fully opaque, so removing and placing board objects
                // below happens while the screen is white.
                _overlay_2.alpha = 1.0f;

                // Every object of these types is cleared from the current board through its own
                // board reference. The scene can then place its own copies at fixed cells without
                // duplicates.
                List<DORLERIO_GameObject> _npcs = Main.game.board.getObjectsOfTheseTypes(new List<string>() { "npc_girl_flower", "npc_girl_nature", "npc_girl_archer", "npc_boy_yodel", "npc_boy_hunter", "npc_boy_prodigy", "mayor", "musician_fiddle", "musician_lute", "musician_wind", "doctor" });
                foreach (DORLERIO_GameObject _npc in _npcs)
                {
                    _npc.board.removeObject(_npc);
                }

                // The real hero is hidden, and a separate "hero" object is created at (6,5) to act
                // in the scene.
                Main.game.hero.visible = false;

                // The musicians stand in row 3 at x = 8, 7, 6 and the mayor stands at (7,4),
                // behind the couple.
                DORLERIO_GameObject _singer_fiddle = Main.game.board.createObjectAt(8, 3, "musician_fiddle");
                DORLERIO_GameObject _singer_tuba = Main.game.board.createObjectAt(7, 3, "musician_lute");
                DORLERIO_GameObject _singer_ocarina = Main.game.board.createObjectAt(6, 3, "musician_wind");

                DORLERIO_GameObject _singer_mayor = Main.game.board.createObjectAt(7, 4, "mayor");


                DORLERIO_GameObject _hero = Main.game.board.createObjectAt(6, 5, "hero");

                // The partner is placed at (8,5), two cells right of the scene hero at (6,5). The
                // walk tweens later close part of that gap from both sides.
                DORLERIO_GameObject _kiss_npc = Main.game.board.createObjectAt(8, 5, _gobj_type);
                // The partner's NPC name is read now because the final cut scene text needs its
                // display name.
                string _kiss_npc_name = (_kiss_npc.getBehaviourOfType("NPC") as NPC).name;

                List<DORLERIO_GameObject> _all_npcs = new List<DORLERIO_GameObject>();

                // The three girls go in column 5 (rows 6 to 8) and are mirrored with scaleX *= -1
                // so they face the couple. The three boys in column 9 keep their default facing.
                DORLERIO_GameObject _girl_flower = Main.game.board.createObjectAt(5, 6, "npc_girl_flower");
                _girl_flower.scaleX *= -1.0f;
                _all_npcs.Add(_girl_flower);

                DORLERIO_GameObject _girl_nature = Main.game.board.createObjectAt(5, 7, "npc_girl_nature");
                _girl_nature.scaleX *= -1.0f;
                _all_npcs.Add(_girl_nature);

                DORLERIO_GameObject _girl_archer = Main.game.board.createObjectAt(5, 8, "npc_girl_archer");
                _girl_archer.scaleX *= -1.0f;
                _all_npcs.Add(_girl_archer);

                DORLERIO_GameObject _boy_yodel = Main.game.board.createObjectAt(9, 6, "npc_boy_yodel");
                _all_npcs.Add(_boy_yodel);

                DORLERIO_GameObject _boy_hunter = Main.game.board.createObjectAt(9, 7, "npc_boy_hunter");
                _all_npcs.Add(_boy_hunter);

                DORLERIO_GameObject _boy_prodigy = Main.game.board.createObjectAt(9, 8, "npc_boy_prodigy");
                _all_npcs.Add(_boy_prodigy);

                // Every guest loops idle1. A guest is hidden with alpha 0 when it has the
                // partner's type, because the partner already stands at (8,5). It is also hidden
                // when its NPC name is not in getAliveFriends(). The kiss completion later uses
                // alpha to pick the guests that were shown.
                foreach (DORLERIO_GameObject _npc in _all_npcs)
                {
                    _npc.requestAnimation("idle1", 0);
                    if (_npc.type == _gobj_type)
                    {
                        _npc.alpha = 0.0f;
                    }
                    if (NPC.getAliveFriends().IndexOf((_npc.getBehaviourOfType("NPC") as NPC).name) == -1)
                    {
                        _npc.alpha = 0.0f;
                    }
                }

                // The white overlay fades out over 0.6s. The 3s sequence after it gives the player
                // time to see the gathering.
                DOTween.To(() =>
                {//Close
                    return _overlay_2.alpha;
                }, (float x) =>
                {
                    _overlay_2.alpha = x;
                }, 0.0f, 0.6f).SetEase(Ease.Linear).SetId(_overlay_2).OnComplete(() =>
                {
                    // The sequence has no tweens, so it acts as a timer: OnComplete fires once the
                    // 3s delay has passed.
                    Sequence _seq = DOTween.Sequence();
                    _seq.SetDelay(3.0f);
                    _seq.OnComplete(() =>
                    {
                        _hero.requestAnimation("walk", 0);
                        _kiss_npc.requestAnimation("walk", 0);

                        // The step is cell_width / 100 * 100 / 190, which equals cell_width / 190.
                        // For cell_width 190, the hero moves 1 unit right in 0.7s.
                        DOTween.To(() =>
                        {
                            return _hero.x;
                        }, (float x) =>
                        {
                            _hero.x = x;
                        }, _hero.x + (Main.game.board.cell_width / 100f * 100f / 190f), 0.7f).SetEase(Ease.Linear).SetId(_hero);

                        // The partner moves the same cell_width / 190 to the left, written in a
                        // different order. Both meet by the same amount from either side.
                        DOTween.To(() =>
                        {
                            return _kiss_npc.x;
                        }, (float x) =>
                        {
                            _kiss_npc.x = x;
                        }, _kiss_npc.x + -(Main.game.board.cell_width * (100) / 100f / 190f), 0.7f).SetEase(Ease.Linear).SetId(_kiss_npc);


                        // The 0.7s delay matches the walk tweens, so the kiss starts as the
                        // walking ends.
                        Sequence _s = DOTween.Sequence();
                        _s.SetDelay(0.7f);
                        _s.OnComplete(() =>
                        {
                            _hero.requestAnimation("kiss", 1);
                            // The completion delegate is passed only with the partner's kiss. When
                            // it runs, both actors switch to kiss_idle and every guest with
                            // nonzero alpha loops happy3.
                            _kiss_npc.requestAnimation("kiss", 1, 0, 0, delegate
                            {
                                _hero.requestAnimation("kiss_idle", 0);
                                _kiss_npc.requestAnimation("kiss_idle", 0);

                                foreach (DORLERIO_GameObject _npc in _all_npcs)
                                {
                                    // The shown guests are found by alpha != 0 because the hidden
                                    // ones were set to exactly 0.0f above.
                                    if (_npc.alpha != 0.0f)
                                    {
                                        _npc.requestAnimation("happy3", 0);
                                    }
                                }
                            });

                            // After a 3s delay, the screen fades back to white over 2s. This tween
                            // starts alongside the kiss, not after it, so it needs the delay.
                            DOTween.To(() =>
                            {//Open
                                return _overlay_2.alpha;
                            }, (float x) =>
                            {
                                _overlay_2.alpha = x;
                            }, 1.0f, 2.0f).SetEase(Ease.Linear).SetDelay(3.0f).SetId(_overlay_2).OnComplete(() =>
                            {
                                // The second room is initialised and its switch requested. Stage 3
                                // is parked in do_light_together_callback2, just as stage 2 was.
                                Main.initBoostRoom();
                                Main.boostRoomOnNextFrame();

                                do_light_together_callback2 = delegate
                                {
                                    // Clearing the field first stops a later invocation from
                                    // rerunning stage 3.
                                    do_light_together_callback2 = null;
                                    GFXSprite _container_3 = GFXSprite.GetGFXSprite("Do Light Together Container 3");
                                    Main.game.the_ui.layer_ui_effects.addChild(_container_3);

                                    GFXSprite _overlay_3 = this.createWhiteLayer();
                                    _container_3.addChild(_overlay_3);
                                    _overlay_3.alpha = 1.0f;

                                    // Cell (6,6) is emptied by moving every occupant to the board
                                    // at (room_x, room_y). The loop ends only once
                                    // getObjectAt(6,6) returns null, so moveToBoard must take each
                                    // occupant off this board.
                                    while (Main.game.board.getObjectAt(6, 6) != null)
                                    {
                                        DORLERIO_GameObject _npc = Main.game.board.getObjectAt(6, 6);
                                        _npc.moveToBoard(Main.game.room_x, Main.game.room_y);
                                    }
                                    // A fresh partner of the captured type is created at the
                                    // cleared cell. It is the object that interacts once the scene
                                    // ends.
                                    DORLERIO_GameObject _new_npc = Main.game.board.createObjectAt(6, 6, _gobj_type);

                                    DOTween.To(() =>
                                    {//Close
                                        return _overlay_3.alpha;
                                    }, (float x) =>
                                    {
                                        _overlay_3.alpha = x;
                                    }, 0.0f, 3.0f).SetEase(Ease.Linear).SetId(_overlay_3).OnComplete(() =>
                                    {
                                        // The cut scene text comes from the "after_wedding" key
                                        // with the partner's display name as its single argument.
                                        Main.game.the_ui.showCutScene(Assets.translate("after_wedding", new List<string>() { NPC.getDisplayname(_kiss_npc_name) }), delegate
                                        {
                                            // The busy flag is cleared before interact() runs, so
                                            // the interaction is not treated as part of the
                                            // sequence. _animation_done fires last.
                                            doingLightTogether = false;

                                            _new_npc.interact();
                                            if (_animation_done != null)
                                            {
                                                _animation_done();
                                            }
                                        }, false);
                                    });
                                };
                            });
                        });
                        _s.Play();
                    });
                    _seq.Play();
                });
            };
        });


    }

    //Game Center ----------------------
    public void showLeaderboards(int _leaderboard_id, bool _everyone_mode = true, GameUICallback _animation_done = null, bool _tween = false)
    {
        // Every parameter is ignored; each call opens the leaderboards through
        // GameCenterHelper.ShowLeaderboards().
        GameCenterHelper.ShowLeaderboards();
    }
    //----------------------------------


    //Inventory -------------------------
    public void floatInventoryItemToPos(string _inventory_type, int _add_resource_amount, float _target_x, float _target_y, GameUICallback _animation_done = null)
    {
        // The inventory is greyed for the whole flight and ungreyed only when the icon has faded
        // out.
        this.greyInventory();

        // The lowercased type builds both keys. For "Wood" the source is
        // resource_list["wood_sprite"] and the icon is "ui_icon_resource_wood".
        GenericAnimationSprite _source = (this.resource_list[_inventory_type.ToLower() + "_sprite"] as GenericAnimationSprite);
        // The icon is stored in the shared float_sprite field, and the tween closures read that
        // field on every call. A later floatInventoryItemToPos or floatItemToHero call that
        // replaces it redirects these tweens to the newer sprite.
        this.float_sprite = Assets.getGenericGfx("ui_icon_resource_" + _inventory_type.ToLower());

        layer_ui.addChild(this.float_sprite);


        // Both endpoints are converted into layer_ui's local space. The source is taken from the
        // inventory sprite's world position and the target from the given world coordinates.
        Vector3 _p = layer_ui.transform.InverseTransformPoint(_source.transform.position);
        Point _start = new Point(_p.x, _p.y);
        Vector3 _p2 = new Vector3(_target_x, _target_y);
        Vector3 _q = layer_ui.transform.InverseTransformPoint(_p2);
        Point _dest = new Point(_q.x, _q.y);

        this.float_sprite.x = _start.x;
        this.float_sprite.y = _start.y;

        // The resource is added at once, before any animation. floatInventoryItemFromPos adds it
        // only when its animation ends.
        Main.resources.addResource(_inventory_type, _add_resource_amount);

        // The icon first grows to 1.5 over 0.3s with OutSine. When that ends, it shrinks to 0.5,
        // moves to the target and fades to 0, all over the same 0.3s.
        this.skipTween(this.float_sprite, 0.3f, delegate { return this.float_sprite.scaleX; }, delegate (float x) { this.float_sprite.scaleX = x; }, 1.5f, true).SetEase(Ease.OutSine);
        this.skipTween(this.float_sprite, 0.3f, delegate { return this.float_sprite.scaleY; }, delegate (float x) { this.float_sprite.scaleY = x; }, 1.5f, true).SetEase(Ease.OutSine).OnComplete(delegate
        {
            this.skipTween(this.float_sprite, 0.3f, delegate { return this.float_sprite.scaleX; }, delegate (float x) { this.float_sprite.scaleX = x; }, 0.5f, true).SetEase(Ease.Linear).SetDelay(0f);
            this.skipTween(this.float_sprite, 0.3f, delegate { return this.float_sprite.scaleY; }, delegate (float x) { this.float_sprite.scaleY = x; }, 0.5f, true).SetEase(Ease.Linear).SetDelay(0f);
            this.skipTween(this.float_sprite, 0.3f, delegate { return this.float_sprite.x; }, delegate (float x) { this.float_sprite.x = x; }, _dest.x, true).SetEase(Ease.Linear).SetDelay(0f);
            this.skipTween(this.float_sprite, 0.3f, delegate { return this.float_sprite.y; }, delegate (float x) { this.float_sprite.y = x; }, _dest.y, true).SetEase(Ease.Linear).SetDelay(0f);
            this.skipTween(this.float_sprite, 0.3f, delegate { return this.float_sprite.alpha; }, delegate (float x) { this.float_sprite.alpha = x; }, 0f, true).SetEase(Ease.Linear).SetDelay(0f).OnComplete(delegate
            {
                this.unGreyInventory(delegate
                {
                    // The parent check skips removal when the sprite has already been detached, so
                    // removeChild is called only on a child that is attached.
                    if (this.float_sprite.parent)
                        this.layer_ui.removeChild(this.float_sprite);

                    if (_animation_done != null)
                        _animation_done();
                }, false, true);
            });
        }); ;
    }

    public void floatInventoryItemFromPos(string _inventory_type, int _add_resource_amount, float _from_x, float _from_y, GameUICallback _animation_done = null)
    {
        // A zero amount changes nothing and shows nothing. The callback runs immediately so
        // callers can chain calls the same way.
        if (_add_resource_amount == 0)
        {
            if (_animation_done != null)
                _animation_done();

            return;
        }

        // Each call bumps the shared counter and keeps its own value. At the end, only the most
        // recent call ungreys and hides the inventory. Calls that have been overtaken just remove
        // their sprite, so an earlier flight cannot hide the bar under a later one.
        int _control = ++this.control;

        GenericAnimationSprite _source = (this.resource_list[_inventory_type.ToLower() + "_sprite"] as GenericAnimationSprite);
        // A fresh container is created per call, so overlapping calls each animate their own
        // sprite. This differs from floatInventoryItemToPos.
        GFXSprite _float_sprite = GFXSprite.GetGFXSprite("Float Inventory Sprite");

        layer_ui.addChild(_float_sprite);

        GenericAnimationSprite _float_image = Assets.getGenericGfx("ui_icon_resource_" + _inventory_type.ToLower());
        _float_sprite.addChild(_float_image);

        Vector3 _p2 = new Vector3(_from_x, _from_y);
        _float_sprite.scaleX = 0.5f;
        _float_sprite.scaleY = 0.5f;
        // The start is given in world coordinates and assigned to transform.position. The icon
        // begins at half size and invisible.
        _float_sprite.transform.position = _p2;
        _float_sprite.alpha = 0f;

        // The sound plays "Eat_" plus the type, with "Eat_Generic" as the fallback name.
        Sounds.playIfExists("Eat_" + _inventory_type, "Eat_Generic");

        // Phase 1 takes 0.5s: the icon grows to 1, fades in and rises by its image height.
        this.skipTween(_float_sprite, 0.5f, delegate
        {
            return _float_sprite.scaleX;
        }, delegate (float x)
        {
            _float_sprite.scaleX = x;
        }, 1f, true);
        this.skipTween(_float_sprite, 0.5f, delegate
        {
            return _float_sprite.scaleY;
        }, delegate (float x)
        {
            _float_sprite.scaleY = x;
        }, 1f, true);
        this.skipTween(_float_sprite, 0.5f, delegate
        {
            return _float_sprite.alpha;
        }, delegate (float x)
        {
            _float_sprite.alpha = x;
        }, 1f, true);

        this.skipTween(_float_sprite, 0.5f, () => {
            return _float_sprite.y;
        }, (float x) => {
            _float_sprite.y = x;
        }, _float_sprite.y + _float_image.height, true).OnComplete(() => {
            // The move to the inventory is wrapped in a delegate so it can run either immediately
            // or after showInventory finishes.
            CallbackCallback next = (Game_UI.GameUICallback _done) => {
                // The destination is read only when next runs, after the inventory is shown, so it
                // uses the icon's current on-screen position.
                Vector3 _p = layer_ui.transform.InverseTransformPoint(_source.transform.position);
                Point _dest = new Point(_p.x, _p.y);

                // After a 1s hold, the icon flies to the inventory icon over 0.5s while growing to
                // 1.3. It then pulses to 1.5 and back to 1.0 over 0.25s each. The timeline is 0.5
                // + 1 + 0.5 + 0.25 + 0.25 = 2.5s, not counting showInventory.
                this.skipTween(_float_sprite, 0.5f, () => {
                    return _float_sprite.x;
                }, (float x) => {
                    _float_sprite.x = x;
                }, _dest.x, true).SetDelay(1f);
                this.skipTween(_float_sprite, 0.5f, () => {
                    return _float_sprite.y;
                }, (float x) => {
                    _float_sprite.y = x;
                }, _dest.y, true).SetDelay(1f);

                this.skipTween(_float_sprite, 0.5f, () => {
                    return _float_sprite.scaleX;
                }, (float x) => {
                    _float_sprite.scaleX = x;
                }, 1.3f, true).SetDelay(1f);
                this.skipTween(_float_sprite, 0.5f, () => {
                    return _float_sprite.scaleY;
                }, (float x) => {
                    _float_sprite.scaleY = x;
                }, 1.3f, true).SetDelay(1f).OnComplete(() => {
                    this.skipTween(_float_sprite, 0.25f, () => {
                        return _float_sprite.scaleX;
                    }, (float x) => {
                        _float_sprite.scaleX = x;
                    }, 1.5f, true);
                    this.skipTween(_float_sprite, 0.25f, () => {
                        return _float_sprite.scaleY;
                    }, (float x) => {
                        _float_sprite.scaleY = x;
                    }, 1.5f, true).OnComplete(() => {
                        this.skipTween(_float_sprite, 0.25f, () => {
                            return _float_sprite.scaleX;
                        }, (float x) => {
                            _float_sprite.scaleX = x;
                        }, 1.0f, true);
                        this.skipTween(_float_sprite, 0.25f, () => {
                            return _float_sprite.scaleY;
                        }, (float x) => {
                            _float_sprite.scaleY = x;
                        }, 1.0f, true).OnComplete(() => {
                            // The resource is credited only after the pulse ends, so the count
                            // changes as the icon lands.
                            Main.resources.addResource(_inventory_type, _add_resource_amount);

                            GameUICallback nextNext = delegate {
                                // safeRemoveChild handles the sprite's removal from layer_ui, and
                                // the caller's callback runs after it.
                                Funcs.safeRemoveChild(this.layer_ui, _float_sprite);
                                if (_done != null) {
                                    _done();
                                }
                            };
                            if (_control == this.control)
                                this.unGreyInventory(
                                    delegate {
                                        this.hideInventory();
                                        nextNext();
                                    }, false, false
                                );
                            else
                                nextNext();
                        });
                    });
                });
            };

            // When the inventory is hidden, it is shown first and next waits for that. Otherwise
            // the flight continues at once.
            this.greyInventory();
            if (!this.showing_inventory) {
                this.showInventory(delegate {
                    next(_animation_done);
                });
                return;
            }

            next(_animation_done);
        });
    }

    public void floatItemToHero(string _type, float _from_x, float _from_y, GameUICallback _animation_done = null)
    {
        // The container is stored in the shared float_sprite field that floatInventoryItemToPos
        // also uses.
        this.float_sprite = GFXSprite.GetGFXSprite("Float Item to Hero Sprite");

        layer_ui.addChild(float_sprite);

        // The image is a cached single frame looked up by the item type.
        GenericAnimationSprite _float_image = Assets.getOneFrameCachedImage(_type);
        this.float_sprite.addChild(_float_image);

        // The hero's position is converted into layer_ui's local space once, at the start. If the
        // hero moves during the flight, the icon does not follow.
        Vector3 _p = layer_ui.transform.InverseTransformPoint(this.game.hero.transform.position);
        Point _target = new Point(_p.x, _p.y);
        float_sprite.scaleX = 0.2f;
        float_sprite.scaleY = 0.2f;
        Vector3 _p2 = new Vector3(_from_x, _from_y);
        float_sprite.transform.position = _p2;
        float_sprite.alpha = 0;

        // The icon grows from 0.2 to 0.75 in 0.2s. Over 0.4s it fades in and rises by its image
        // height.
        this.skipTween(this.float_sprite, 0.2f, delegate { return this.float_sprite.scaleX; }, delegate (float x) { this.float_sprite.scaleX = x; }, 0.75f, true);
        this.skipTween(this.float_sprite, 0.2f, delegate { return this.float_sprite.scaleY; }, delegate (float x) { this.float_sprite.scaleY = x; }, 0.75f, true);
        this.skipTween(this.float_sprite, 0.4f, delegate { return this.float_sprite.alpha; }, delegate (float x) { this.float_sprite.alpha = x; }, 1f, true);
        this.skipTween(this.float_sprite, 0.4f, delegate
        {
            return this.float_sprite.y;
        }, delegate (float x)
        {
            this.float_sprite.y = x;
        }, this.float_sprite.y + _float_image.height, true).OnComplete(delegate
        {
            // Over 0.4s it moves to the hero while shrinking to 0.5, then fades out over 0.5s
            // before it is removed.
            this.skipTween(this.float_sprite, 0.4f, delegate
            {
                return this.float_sprite.x;
            }, delegate (float x)
            {
                this.float_sprite.x = x;
            }, _target.x, true);
            this.skipTween(this.float_sprite, 0.4f, delegate
            {
                return this.float_sprite.y;
            }, delegate (float x)
            {
                this.float_sprite.y = x;
            }, _target.y, true);
            this.skipTween(this.float_sprite, 0.4f, delegate { return this.float_sprite.scaleX; }, delegate (float x) { this.float_sprite.scaleX = x; }, 0.5f, true);
            this.skipTween(this.float_sprite, 0.4f, delegate { return this.float_sprite.scaleY; }, delegate (float x) { this.float_sprite.scaleY = x; }, 0.5f, true).OnComplete(delegate
            {
                this.skipTween(this.float_sprite, 0.5f, delegate {
                    return this.float_sprite.alpha;
                }, delegate (float x) {
                    this.float_sprite.alpha = x;
                }, 0f, true).OnComplete(() =>
                {
                    layer_ui.removeChild(float_sprite);

                    if (_animation_done != null)
                        _animation_done();
                });
            });
        });
    }
    //-----------------------------------

    public void hideCutScene(GameUICallback _animation_done = null)
    {
        // While a multi-line cut scene still has text pending, hiding only advances to the next
        // line and marks the scene as waiting for a skip. Nothing fades and _animation_done is not
        // called.
        if (this.multilineNextText != null)
        {
            this.cut_scene_waiting_for_skip = true;
            this.multilineNextText();
            return;
        }

        // The black layer and the back panel both fade to 0 over 0.2s with InExpo. Cleanup waits
        // for the back panel's tween.
        this.skipTween(this.cut_scene_black_layer, 0.2f, delegate
        {
            return this.cut_scene_black_layer.alpha;
        }, delegate (float x) {
            this.cut_scene_black_layer.alpha = x;
        }, 0f, true).SetEase(Ease.InExpo);
        this.skipTween(this.cut_scene_back, 0.2f, delegate
        {
            return this.cut_scene_back.alpha;
        }, delegate (float x) {
            this.cut_scene_back.alpha = x;
        }, 0f, true).SetEase(Ease.InExpo).OnComplete(delegate
        {
            // Each removal is guarded by null checks and then nulls its field, so a second call
            // that reaches this point skips the removal.
            if (this.cut_scene_container != null && this.layer_ui != null)
            {
                Funcs.safeRemoveChild(this.layer_ui, this.cut_scene_container);
                this.cut_scene_container = null;
            }
            if (this.cut_scene_overlay != null && this.cut_scene_back != null)
            {
                Funcs.safeRemoveChild(this.cut_scene_back, this.cut_scene_overlay);
                this.cut_scene_overlay = null;
            }
            if (_animation_done != null)
                _animation_done();
        });
    }

    public void showHeartAnimation(float start_x, float start_y, GameUICallback callback = null)
    {
        // The heart starts at scale 0 at the given layer_ui position. It first scales up, then
        // slides and fades.
        GenericAnimationSprite _heart = Assets.getGenericGfx("heart");
        _heart.scaleX = 0.0f;
        _heart.scaleY = 0.0f;
        this.layer_ui.addChild(_heart);
        _heart.x = start_x;
        _heart.y = start_y;

        // The field is declared first so the slide delegate can detach its own animation. It is
        // assigned only when the scale-up finishes, before the delegate first runs.
        ProceduralAnimationFunction _ani_heart_move = null;

        float _pos = 0.0f;
        // Progress comes from the captured _pos counter, not from _f. Each call adds 0.05, so the
        // slide ends on the 20th call, and the clamp stops it from passing 1.
        ProceduralAnimationFunction.proceduralAnimationDelegate customSlideAnimation = delegate (float _f) {

                _pos += 0.05f;
                if (_pos > 1.0f) _pos = 1.0f;

                // The end point scales with the screen. With getScaleX() 100 the heart ends at x =
                // 535, and with getScaleY() 100 at y = -25.
                _heart.x = PA_Funcs.interpolationSineDeceleration(start_x, 535.0f * Main.getScaleX() / 100.0f, _pos);
                _heart.y = PA_Funcs.interpolationSineDeceleration(start_y, 25.0f * Main.getScaleY() / -100.0f, _pos);
                // Over the slide, alpha drops linearly from 1 to 0 while the scale eases from 1
                // down to 0.5.
                _heart.alpha = PA_Funcs.interpolationLinear(1.0f, 0.0f, _pos);

                _heart.scaleX = _heart.scaleY = PA_Funcs.interpolationSineDeceleration(1.0f, 0.5f, _pos);

                // At the end the listeners are removed so the slide stops, and the callback then
                // runs once.
                if (_pos >= 1.0f)
                {
                    if (_ani_heart_move != null)
                        _ani_heart_move.removeListeners();

                    if (callback != null)
                        callback();
                }
        };

        ProceduralAnimationFunction.proceduralAnimationDoneDelegate _callback = delegate {
            _ani_heart_move = new ProceduralAnimationFunction(Main.game.pa_extra, _heart, customSlideAnimation);
        };
        // The heart scales up first, to 1.0 on both axes with the argument 15. The done delegate
        // then starts the slide on Main.game.pa_extra.
        ProceduralAnimationScale _ani_fade = new ProceduralAnimationScale(Main.game.pa_extra, _heart, 1.0f, 1.0f, 15, _callback);
    }
}
