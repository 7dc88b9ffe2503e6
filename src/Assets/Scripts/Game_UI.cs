/*
 * Builds and animates the popup panels on the UI layer: trophy details, boost details, the
 * timed-mode score card, and the fade-out after the dark house. The trophy and boost panels are
 * built the same way. Each clears its previous panel, centers a background, and places the object
 * image, title and text using positions from Main.getCoords. It then either gives a two-option
 * SimpleMenu to game_controls or enters a "skip" state, and finally grows the panel in with a
 * 20-tick scale animation. In the skip state a waiting flag is raised after a DOTween delay, and
 * the completion callback is kept in a field for whatever ends the wait. Texture work inside each
 * builder is bracketed by Assets.cacheDisposableTextures(true) and (false).
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public partial class Game_UI : GFXSprite {

	/// <summary>
	/// Opens the trophy popup for _gobj. Without _npc_variant it offers ban/unban and cancel, or a
	/// "can't ban more" skip prompt. With _npc_variant it shows only the gift text and skip prompt.
	/// _animation_done is only called through the skip paths here.
	/// </summary>
	public void showTrophyInfo(DORLERIO_GameObject _gobj, bool _npc_variant = false, GameUICallback _animation_done = null) {
		// Tears down any trophy popup that is still showing, so the reused trophy_info container
		// never holds two panels.
		hideTrophyInfo(null);

		Assets.cacheDisposableTextures(true);
		
		// The trophy_info container is created once and reused. Later calls only add a new back
		// holder into it.
		if (trophy_info == null) {
			trophy_info = GFXSprite.GetGFXSprite("UI Trophy Info");
			layer_ui.addChild(trophy_info);
		}

		Sounds.play("Item_Info", false, 0.0f, 1.0f, true, null);
		
		GFXSprite _back_holder = GFXSprite.GetGFXSprite("UI Trophy Info Back");
		trophy_info.addChild(_back_holder);

		Point _center = Funcs.centerScreenPos();
		_back_holder.x = _center.x;
		_back_holder.y = _center.y;
		
		GenericAnimationSprite _back = Assets.getGenericGfx(Main.maybeWiden("ui_award_info"));
		_back_holder.addChild(_back);
		
		_back.x = 0;
		_back.y = 0;

		GFXSprite _sprite_holder = GFXSprite.GetGFXSprite("UI Trophy Info Sprite Holder");
		_back.addChild(_sprite_holder);
		// Offsets are scaled by Main.getScaleX/Y and divided by 100. The y value is negated, the
		// same as every other y conversion in this file.
		_sprite_holder.x = 88 * Main.getScaleX() / 100;
		_sprite_holder.y = 96 * Main.getScaleY() / -100;
		
		GenericAnimationSprite _gsprite = Assets.getOneFrameCachedImage(_gobj.type, 2);
		_sprite_holder.addChild(_gsprite);
		_gsprite.resetRegistering();

		// Box the trophy image must fit in. At a scale of 100 this is 115 by 110.
		float maxw = 115 * Main.getScaleX() / 100;
		float maxh = 110 * Main.getScaleY() / 100;
		
		// Per-axis shrink factors, then the smaller one is used for both axes so the aspect ratio
		// is kept. Example: a 230x55 image gives x=0.5 and y=1, so both become 0.5 and the image
		// is 115x27.5. Small images keep a factor of 1, so they are never enlarged.
		float scalestupid_x = 1;
		if (_gsprite.width > maxw) {
			scalestupid_x = maxw / _gsprite.width;
		}
		float scalestupid_y = 1;
		if (_gsprite.height > maxh) {
			scalestupid_y = maxh / _gsprite.height;
		}
		if (scalestupid_x < scalestupid_y) {
			scalestupid_y = scalestupid_x;
		}else{
			scalestupid_x = scalestupid_y;
		}
		
		_gsprite.scaleX = scalestupid_x;
		_gsprite.scaleY = scalestupid_y;
		
		// Offsets the image by half its reported size so it sits centered on the sprite holder.
		_gsprite.x = -_gsprite.width / 2;
		_gsprite.y = _gsprite.height / 2;
		
		string _trophy_name = _gobj.type;

		// The title is only created when the trophy has non-empty title text.
		if (!string.IsNullOrEmpty(Assets.objectTextTrophyTitle(_trophy_name))) {
			var l = Main.getCoords("trophy_title");
			// Config x/y are converted to hundredths, with y negated. Width and height are passed
			// through unchanged.
			GFXTextField _title = Funcs.createQuickText(Assets.objectTextTrophyTitle(_trophy_name), l.x/100, l.y/-100, l.width, l.height, 0x6F4927, 22 * Main.getScaleX(), Assets.REGULAR_FONT, "center");
			_back.addChild(_title);
		}

		var dl = Main.getCoords("trophy_description");
		float _text_y = dl.y;
		// The description is skipped only when its text equals string.Empty.
		if (Assets.objectTextDescription(_trophy_name) != string.Empty) {
			GFXTextField _description = Funcs.createQuickText(Assets.objectTextDescription(_trophy_name), dl.x/100, -_text_y/100, dl.width, dl.height, 0x6F4927, 15 * Main.getScaleX(), Assets.REGULAR_FONT, "left");
			_back.addChild(_description);
			_text_y += _description.textHeight + 5 * Main.getScaleY();
		}

		
		if (!_npc_variant) {
			var ol = Main.getCoords("trophy_options");
			float _menu_x = ol.x/100;
			float _menu_y = ol.y/-100;

			// The ban toggle reads the trophy_obj field when it fires, not when this delegate is
			// created. trophy_obj is assigned just below, before the menu exists.
			SimpleMenu.EscapeFunction _menu_action = delegate {
				game.hero.banOrUnbanObject(trophy_obj);
				hideTrophyInfo(null);
			};

			SimpleMenu.EscapeFunction _menu_cancel = delegate {
				hideTrophyInfo(null);
			};

			int _option_width = ol.width;

			// Clears the object's glow, hop and "unseen" highlight once it has been inspected.
			trophy_obj = _gobj;
			trophy_obj.glowOff();
			trophy_obj.stopHopping();
			trophy_obj.setDetail("unseen_highlight", new JSONObject(false));

			// The menu is shown if the trophy is already banned, so unbanning is always possible,
			// or if the ban count is below max_bans. Example: with max_bans 3 and 3 objects
			// banned, an unbanned trophy falls to the "can't ban more" branch.
			if (Main.trophies.isBannedObject(trophy_obj.type) || (!Main.trophies.isBannedObject(trophy_obj.type) && Main.trophies.numBannedObjects() < game.getSpecialVar("max_bans"))) {
                var cl_ = Main.getCoords("award_selection");
                GFXSprite _menu_back = Assets.getGenericGfx(Main.maybeWiden("ui_award_selection"));
                _menu_back.name = "Boost Sprite Holder";
				_menu_back.x = cl_.x/100;
				_back.addChild(_menu_back);

				GFXSprite _window = Funcs.nineGridSprite(_option_width, 23 * Main.getScaleY(), "boostinfobutton_tile");

				// The cancel delegate is also the menu's escape function, so backing out behaves
				// the same as picking Cancel.
				trophy_menu = new SimpleMenu(_back, _window, _menu_cancel, 0, 2 * Main.getScaleY() / 100);
                string option_text2 = Assets.translate("trophy_menu_ban");
                // The first option's label follows the current ban state: unban if banned,
                // otherwise ban.
                if (Main.trophies.isBannedObject(trophy_obj.type))
                {
                    option_text2 = Assets.translate("trophy_menu_unban");
                }
				trophy_menu.addOption(option_text2, _menu_x, _menu_y, new DORLERIO_MenuOption.MenuTriggered(_menu_action), Assets.REGULAR_FONT, (int)(20 * Main.getScaleX()), _option_width, "center", 0xFFFFFF, 0x000000);
				// The second option sits 0.48 × scaleY below the first.
				trophy_menu.addOption(Assets.translate("trophy_menu_cancel"), _menu_x, _menu_y - 0.4f * Main.getScaleY() * 1.2f, new DORLERIO_MenuOption.MenuTriggered(_menu_cancel), Assets.REGULAR_FONT, (int)(20 * Main.getScaleX()), _option_width, "center", 0xFFFFFF, 0x000000);

				// Routes input to this menu until something else is made current.
				game.game_controls.setCurrentMenu(trophy_menu);
			}else{
				// Mayor.interacting stays true until the skip callback runs. That callback clears
				// the flag before calling _animation_done.
				Mayor.interacting = true;
				skipWithText("trophy_menu_cant_ban_more", _back, delegate {
					Mayor.interacting = false;
					if (_animation_done != null) {
						_animation_done();
					}
				}, true);
			}
		}else{
			// In the NPC variant the caller's callback is stored directly for the skip, with no
			// menu.
			skipWithText("npc_after_new_level_and_npc_gifts_house_item", _back, _animation_done, true);
		}

		trophy_info.visible = true;

		// Grow-in animation. The holder starts at scale 0, and each tick adds 0.05 to _pos, so the
		// animation lasts 20 ticks. Scale follows a sine-decelerating curve from 0.1 to 1.
		float _pos = 0;
		_back_holder.scaleX = _back_holder.scaleY = 0;
		ProceduralAnimationFunction _ani = null;
		_ani = new ProceduralAnimationFunction(game.pa_extra, _back_holder, delegate(float _f) {
			
			_pos += 0.05f;
			if (_pos > 1.0f) {
				_pos = 1.0f;
			}
			_back_holder.scaleY = _back_holder.scaleX = PA_Funcs.interpolationSineDeceleration(0.1f, 1.0f, _pos);
			
			// Each child of _back that has a Canvas is moved 0.001 on x per tick, about 0.02 in
			// total over the animation.
			for(int i = 0; i < _back.gameObject.transform.childCount; i++) {
				var c = _back.gameObject.transform.GetChild(i).GetComponent<Canvas>();
				if(c != null){
					Vector3 position = c.transform.localPosition;
					position.x += 0.001f;
					c.transform.localPosition = position;
				}
			}

			if (trophy_menu != null) {
				trophy_menu.JiggleOptions();
			}
			
			// Snaps the scale to exactly 1 and detaches the listener so the function stops
			// running.
			if (_pos >= 1.0f) {
				_back_holder.scaleY = _back_holder.scaleX = 1;
				_ani.removeListeners();
			}
		}, null, null);
		
		Assets.cacheDisposableTextures(false);
	}

	/// <summary>
	/// Enters the skip state for either the trophy or the boost panel, chosen by _is_trophy. The
	/// callback is stored at once, but the matching waiting flag is only raised after a one-second
	/// delay. It also adds the call-to-action triangle and, if _text_name is non-empty, a caption.
	/// </summary>
	private void skipWithText(string _text_name, GFXSprite _back, GameUICallback _animation_done, bool _is_trophy) {
		var delayedSequence = DOTween.Sequence();
		delayedSequence.SetDelay(1f);
		delayedSequence.OnComplete(delegate {
			if (_is_trophy) {
				trophy_is_waiting_for_skip = true;
			}else{
				boost_is_waiting_for_skip = true;
			}
		});
		delayedSequence.Play();

		// The stored callback replaces whatever was stored for that panel type before.
		if (_is_trophy) {
			trophy_skip_animation_done = _animation_done;
		}else{
			boost_skip_animation_done = _animation_done;
		}

		GFXSprite _call_to_action_container = getCallToActionTriangle();
		_back.addChild(_call_to_action_container);
		var f = Main.getCoords("call_to_action");
		// The call_to_action coordinates are used as given, without the /100 conversion applied
		// elsewhere.
		_call_to_action_container.x = f.x;
		_call_to_action_container.y = f.y;

        if (!string.IsNullOrEmpty(_text_name))
        {
            // The caption's layout key and its translation key are the same string.
            var c = Main.getCoords(_text_name);
            GFXTextField _textfield = Funcs.createQuickText(Assets.translate(_text_name), c.x, c.y, c.width, c.height, 0x6F4927, 18 * Main.getScaleX(), Assets.REGULAR_FONT, "center");
            _back.addChild(_textfield);
        }
	}

	/// <summary>
	/// Opens the boost popup for _gobj. It lists every configured boost property and either offers
	/// equip/cancel or enters the skip state. This depends on _npc_variant, the table the boost
	/// came from, free boost slots and whether the boost is autoselected.
	/// </summary>
	public void showBoostInfo(DORLERIO_GameObject _gobj, DORLERIO_GameObject _table_obj = null, bool _npc_variant = false, GameUICallback _animation_done = null, bool _hide_caption = false) {

		// Caching is switched on before the previous panel is hidden, the reverse of
		// showTrophyInfo's order.
		Assets.cacheDisposableTextures(true);
        
		hideBoostInfo(null);
		if (boost_info == null) {
			boost_info = GFXSprite.GetGFXSprite("UI Boost Info");
			layer_ui.addChild(boost_info);
		}

		Sounds.play("Item_Info", false, 0.0f, 1.0f, true, null);

		GFXSprite _back_holder = GFXSprite.GetGFXSprite("UI Boost Info Back Holder");
		boost_info.addChild(_back_holder);
		
		Point _center = Funcs.centerScreenPos();
		_back_holder.x = _center.x;
		_back_holder.y = _center.y;

		// _back holds a background container. The selection artwork goes into that same container,
		// through extramenu, only when a menu is actually shown.
		GFXSprite _back = GFXSprite.GetGFXSprite("UI Boost Info Back");

		GFXSprite _background_image_container = GFXSprite.GetGFXSprite("UI Boost Info Background Image Container");

        GenericAnimationSprite bg_image = Assets.getGenericGfx(Main.maybeWiden("ui_award_info"));
        _background_image_container.addChild(bg_image);

		_back.addChild(_background_image_container);

		_back_holder.addChild(_back);
		
		_back.x = 0;
		_back.y = 0;

		GameUICallback extramenu = delegate {
            var cl_ = Main.getCoords("award_selection");
            GFXSprite _background_image_container_menu = Assets.getGenericGfx(Main.maybeWiden("ui_award_selection"));

            _background_image_container_menu.x = cl_.x;
            _background_image_container.addChild(_background_image_container_menu);
        };

		GFXSprite _boost_holder = GFXSprite.GetGFXSprite("Boost Sprite Holder");
		_back.addChild(_boost_holder);
		_boost_holder.x = 88 * Main.getScaleX()/100;
		_boost_holder.y = 96 * Main.getScaleY()/-100;

		// The image comes from the object's "gfx" detail and, unlike the trophy image, is not
		// fitted to a box.
		GenericAnimationSprite _gsprite = Assets.getGenericSprite(_gobj.getDetail("gfx").str, "cached", true);
		_boost_holder.addChild(_gsprite);
		_gsprite.resetRegistering();
		
		_gsprite.x = -_gsprite.width / 2;
		_gsprite.y = _gsprite.height / 2;

		string _boost_name = _gobj.type;

		var l = Main.getCoords("trophy_title");
		// The title height is a fixed 75 rather than the configured height.
		GFXTextField _title = Funcs.createQuickText(Assets.objectTextBoostTitle(_boost_name), l.x/100, l.y/-100, l.width, 75, 0x6F4927, 22 * Main.getScaleX(), Assets.REGULAR_FONT, "center");
		_back.addChild(_title);

		var dl = Main.getCoords("trophy_description");
		float _text_y = dl.y;
		
		// The boost must exist in the object_types config and define "boosts". If not, an error is
		// reported and the method returns before any menu, animation or boost_obj assignment.
		var allboosts = Assets.getConfig("object_types");
		if (!allboosts.HasField(_boost_name)) {
			Main.error("boost object type " + _boost_name + " is not defined", true);
			return;
		}
		var boost_db = allboosts[_boost_name];

		if (!boost_db.HasField("boosts")) {
			Main.error("boost object type " + _boost_name + " doesnt have boosts defined", true);
            return;
		}

		var _boosts = boost_db["boosts"];

		// Each boost property becomes a text line with its integer value substituted, followed by
		// a dotted separator. Example at scale 1: a line of height 20 advances _text_y by 25, then
		// the dots add their own height plus 15.
		foreach (var _boostkey in _boosts.keys) {
            Main.boosts.checkIfValidBoostProperty(_boostkey, "boost info: boost type " + _boost_name);
			GFXTextField _description = Funcs.createQuickText(Assets.translate("boost_property_" + _boostkey, new List<string>() { _boosts[_boostkey].i.ToString() }), dl.x/100, -_text_y/100, dl.width+5, dl.height+15, 0x6F4927, 15 * Main.getScaleX(), Assets.REGULAR_FONT, "left");
			_back.addChild(_description);
			_text_y += _description.textHeight + 5 * Main.getScaleY();
			
			// Wide UI uses a longer run of dots to span the wider panel.
			GFXTextField _dots = Funcs.createQuickText(Main.useWideUI() ? ". . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . ." : ". . . . . . . . . . . . . . . . . . . . . . . . . . .", dl.x/100, -_text_y/100, dl.width, 30 * Main.getScaleX() + 5, 0x6F4927, 15 * Main.getScaleX(), Assets.REGULAR_FONT, "center");
			_back.addChild(_dots);
            _dots.x = dl.x/100;
			_text_y += _dots.textHeight + 15 * Main.getScaleY();
		}

		var ol = Main.getCoords("trophy_options");
		float _menu_x = ol.x/100;
		float _menu_y = ol.y/-100;

		// Equip closes the panel, then adds or removes the boost through the hero. In boost_room
		// mode outside an NPC interaction it only refreshes room data. Otherwise it records the
		// boost name and runs the stored skip callback once, then clears it.
		DORLERIO_MenuOption.MenuTriggered _menu_action = delegate {

			hideBoostInfo(null);

			game.hero.addOrRemoveBoost(boost_obj, 0, 0, _table_obj);
			
			if (game.game_mode == "boost_room" && !NPC.interacting) {
				Main.updateBoostRoomData(null);
			} else {
				Main.boosts.all_boosts.Add(_boost_name);

				if (boost_skip_animation_done != null) {
					boost_skip_animation_done();
				}
				boost_skip_animation_done = null;
			}
		};
		

		// Cancel always closes the panel. During an NPC interaction it also adds the boost to the
		// room if it is not already owned, so declining equip still grants the gift, then runs the
		// stored callback once.
		DORLERIO_MenuOption.MenuTriggered _menu_cancel = delegate {
			hideBoostInfo(null);

			if (NPC.interacting) {
				if (!Main.boosts.hasBoost(_boost_name)) {
					Main.boosts.addBoostToRoom(_boost_name);
				}

				if (boost_skip_animation_done != null) {
					boost_skip_animation_done();
				}
				boost_skip_animation_done = null;
			}
		};

		int _option_width = ol.width;


		// This branch calls groupType() on _table_obj, so non-NPC callers must supply the table
		// object.
		if (!_npc_variant) {
			if (_table_obj.groupType() == "BOOST_TABLE") {
				// With a free slot under max_boosts the equip menu is shown. When slots are full,
				// only the "can't equip more" prompt is shown. Tables that are not boost tables
				// get a skip with no caption.
				if (Main.boosts.numBoostsInUse() < game.getSpecialVar("max_boosts")) {
					GFXSprite _window = Funcs.nineGridSprite(_option_width, ol.height, "boostinfobutton_tile");

					boosts_menu = new SimpleMenu(_back, _window, new SimpleMenu.EscapeFunction(_menu_cancel), 0, 2 * Main.getScaleY() / 100);
					boosts_menu.addOption(Assets.translate("boost_menu_equip"), _menu_x, _menu_y, _menu_action, Assets.REGULAR_FONT, (int)(20 * Main.getScaleX()), _option_width, "center", 0xFFFFFF, 0x000000);
					boosts_menu.addOption(Assets.translate("boost_menu_cancel"), _menu_x, _menu_y - 0.4f * Main.getScaleY() * 1.2f, _menu_cancel, Assets.REGULAR_FONT, (int)(20 * Main.getScaleX()), _option_width, "center", 0xFFFFFF, 0x000000);

					game.game_controls.setCurrentMenu(boosts_menu);

						extramenu();
				}else{
					skipWithText("boost_menu_cant_equip_more", _back, _animation_done, false);
				}
			} else {
				skipWithText(null, _back, _animation_done, false);
			}
		}else{
			// The callback is stored before branching, so both the skip path and the menu options
			// can reach it.
			boost_skip_animation_done = _animation_done;
			// The NPC gift skips the menu when the caption is hidden, all slots are used, or the
			// boost is autoselected. Otherwise the player chooses to equip or cancel.
			if (_hide_caption || Main.boosts.numBoostsInUse() >= game.getSpecialVar("max_boosts") || Main.boosts.isBoostAutoselected(_boost_name)) {
				var delayedSequence = DOTween.Sequence();
				delayedSequence.SetDelay(1f);
				delayedSequence.OnComplete(delegate {
					boost_is_waiting_for_skip = true;
				});
				delayedSequence.Play();

				GFXSprite _call_to_action_container = getCallToActionTriangle();
				_back.addChild(_call_to_action_container);
				var f = Main.getCoords("call_to_action");
				_call_to_action_container.x = f.x;
				_call_to_action_container.y = f.y;

				// In the skip path the gifted boost is added to the room unless already owned.
				if (!Main.boosts.hasBoost(_boost_name)) {
					Main.boosts.addBoostToRoom(_boost_name);	
				}
				
				// When slots are full the caption still appears. It is suppressed only when hidden
				// or autoselected.
				if (!_hide_caption && !Main.boosts.isBoostAutoselected(_boost_name)) {
					GFXTextField _textfield = Funcs.createQuickText(Assets.translate("receive_boost_caption"), -40 * Main.getScaleX() / 100, 224 * Main.getScaleY() / -100, _back.width, 30 * Main.getScaleX(), 0x6F4927, 18 * Main.getScaleX(), Assets.REGULAR_FONT, "center");
					_back.addChild(_textfield);
				}
			}else{
				GFXSprite _window = Funcs.nineGridSprite(_option_width, ol.height, "boostinfobutton_tile");

				boosts_menu = new SimpleMenu(_back, _window, new SimpleMenu.EscapeFunction(_menu_cancel), 0, 2 * Main.getScaleY() / 100);
				boosts_menu.addOption(Assets.translate("boost_menu_equip"), _menu_x, _menu_y, _menu_action, Assets.REGULAR_FONT, (int)(20 * Main.getScaleX()), _option_width, "center", 0xFFFFFF, 0x000000);
				boosts_menu.addOption(Assets.translate("boost_menu_cancel"), _menu_x, _menu_y - 0.4f * Main.getScaleY() * 1.2f, _menu_cancel, Assets.REGULAR_FONT, (int)(20 * Main.getScaleX()), _option_width, "center", 0xFFFFFF, 0x000000);

				game.game_controls.setCurrentMenu(boosts_menu);

				extramenu();
			}
		}

		boost_info.visible = true;

		// boost_obj is set after the menu is built but before any option can fire, which is why
		// the equip delegate can read it.
		boost_obj = _gobj;
		if (!_npc_variant) {
			boost_obj.glowOn();
			boost_obj.stopHopping();
			boost_obj.setDetail("unseen_highlight", new JSONObject(false));
			boost_obj.startFloating();
		}

		float _pos = 0;
		_back_holder.scaleX = _back_holder.scaleY = 0;
		ProceduralAnimationFunction _ani = null;
		// Same 20-tick grow-in as the trophy panel, run on pa_important instead of pa_extra.
		_ani = new ProceduralAnimationFunction(game.pa_important, _back_holder, delegate(float _f) {
			
			_pos += 0.05f;
			if (_pos > 1.0f) {
				_pos = 1.0f;
			}
			_back_holder.scaleY = _back_holder.scaleX = PA_Funcs.interpolationSineDeceleration(0.1f, 1.0f, _pos);
			
			for(int i = 0; i < _back.gameObject.transform.childCount; i++) {
				var c = _back.gameObject.transform.GetChild(i).GetComponent<Canvas>();
				if(c != null){
					Vector3 position = c.transform.localPosition;
					position.x += 0.001f;
					c.transform.localPosition = position;
				}
			}

			if (boosts_menu != null){
				boosts_menu.JiggleOptions();
			}
			
			if (_pos >= 1.0f) {
				_back_holder.scaleY = _back_holder.scaleX = 1;
				_ani.removeListeners();
				_ani = null;
			}
		}, null, null);
		
		Assets.cacheDisposableTextures(false);
	}

	/// <summary>
	/// Shows the timed-mode score card and stores _animation_done in timed_scoring_done once the
	/// card is ready to be skipped. The count, time and score arguments are replaced by values read
	/// from the game, so the values passed in are not used.
	/// </summary>
	public void doTimedScoring(GameUICallback _animation_done = null, int _num_kids_rescued = 0, int _total_kids = 0, int _seconds_remaining = 0, int _score = 0) {
		isLeaderboardScoring = true;
		_num_kids_rescued = Main.game.objects_rescued;
		_total_kids = Main.game.world.objects_to_rescue;
		_seconds_remaining = (int)Main.game.hero.energy;
		// Remaining time only counts when every object was rescued.
		if (_num_kids_rescued < _total_kids) {
			_seconds_remaining = 0;
		}
		// Example: with 10 per second, 100 per kid, 45 energy left and 3 of 3 rescued, the score
		// is 450 + 300 = 750. With 2 of 3 it is 0 + 200 = 200.
		_score = Funcs.JSONToInt(Assets.getConfig("timed_score_per_second")) * _seconds_remaining + Funcs.JSONToInt(Assets.getConfig("timed_score_per_kid")) * _num_kids_rescued;

		Doctor.interacting = true;

		timed_score = _score;
		Main.scribing.trackYearWin(9999);
        // Timing base. Each fade lasts 0.2 × 6 = 1.2 s, and the rows start at 1.2 s and 2.4 s.
        float seconds = 6;
		_timed_scoring_container = GFXSprite.GetGFXSprite("UI Timed Scoring Container");
        _timed_scoring_container.y += 20 * Main.getScaleX()/-100;
		layer_ui.addChild(_timed_scoring_container);
		
		_timed_scoring_container.alpha = 0;
		var _container_tween = skipTween(_timed_scoring_container, 0.2f * seconds, delegate {
			return _timed_scoring_container.alpha;
		}, delegate (float x) {
			_timed_scoring_container.alpha = x;
		}, 1, true);
		_container_tween.SetEase(Ease.Linear);

		GenericAnimationSprite _gravestone = Assets.getGenericSprite("ui_bubble_grave", "cached", true, 1f);
        _gravestone.x = 120 * Main.getScaleX() / 100;
		_gravestone.y = 85 * Main.getScaleX() / -100;
		_timed_scoring_container.addChild(_gravestone);

		GenericAnimationSprite _rescued_dialog = Assets.getGenericSprite("ui_timedmode_dialogicon", "cached", true, 1f);
		_rescued_dialog.x = 300 * Main.getScaleX() / 100;
		_rescued_dialog.y = 100 * Main.getScaleX() / -100;
		_timed_scoring_container.addChild(_rescued_dialog);
		
		// The label and the count use the same rectangle, one left-aligned and one right-aligned,
		// so they share a row.
		GFXTextField _tf1 = Funcs.createQuickText(Assets.translate("timed_num_kids_rescued"), 160 * Main.getScaleX() / 100, 175 * Main.getScaleX() / -100, 688, 30 * Main.getScaleX(), 0x294142, 20 * Main.getScaleX(), Assets.REGULAR_FONT, "left");
		_timed_scoring_container.addChild(_tf1);
		_tf1.alpha = 0;
		var _tf1_tween = skipTween(_tf1, 0.2f * seconds, delegate {
			return _tf1.alpha;
		}, delegate (float x) {
			_tf1.alpha = x;
		}, 1, true);
		_tf1_tween.SetDelay(0.2f * seconds);
		_tf1_tween.SetEase(Ease.Linear);
		
		GFXTextField _tf2 = Funcs.createQuickText(_num_kids_rescued + "/" + _total_kids, 160 * Main.getScaleX() / 100, 175 * Main.getScaleX() / -100, 688, 30 * Main.getScaleX(), 0x294142, 20 * Main.getScaleX(), Assets.REGULAR_FONT, "right");
		_timed_scoring_container.addChild(_tf2);
		_tf2.alpha = 0;
		var _tf2_tween = skipTween(_tf2, 0.2f * seconds, delegate {
			return _tf2.alpha;
		}, delegate (float x) {
			_tf2.alpha = x;
		}, 1, true);
		_tf2_tween.SetDelay(0.2f * seconds);
		_tf2_tween.SetEase(Ease.Linear);

		GFXTextField _tf5 = Funcs.createQuickText(Assets.translate("timed_score"), 360 * Main.getScaleX() / 100, 275 * Main.getScaleX() / -100, _gravestone.width+280 * Main.getScaleX(), 30 * Main.getScaleX(), 0x294142, 20 * Main.getScaleX(), Assets.REGULAR_FONT, "left");
		_timed_scoring_container.addChild(_tf5);
		_tf5.alpha = 0;
		var _tf5_tween = skipTween(_tf5, 0.2f * seconds, delegate {
			return _tf5.alpha;
		}, delegate (float x) {
			_tf5.alpha = x;
		}, 1, true);
		_tf5_tween.SetDelay(0.4f * seconds);
		_tf5_tween.SetEase(Ease.Linear);

        GFXTextField _tf6 = Funcs.createQuickText(_score + "", 160 * Main.getScaleX() / 100, 275 * Main.getScaleX() / -100, _gravestone.width + 80 * Main.getScaleX(), 30 * Main.getScaleX(), 0x294142, 20 * Main.getScaleX(), Assets.REGULAR_BOLD_FONT, "right");
        _timed_scoring_container.addChild(_tf6);
		_tf6.alpha = 0;
		var _tf6_tween = skipTween(_tf6, 0.2f * seconds, delegate {
			return _tf6.alpha;
		}, delegate (float x) {
			_tf6.alpha = x;
		}, 1, true);
		_tf6_tween.SetDelay(0.4f * seconds);
		_tf6_tween.SetEase(Ease.Linear);
		// Once the last row has faded in, the call-to-action is added and placed through the
		// call_to_action_arrow field. After another 0.2 s the skip flag is raised and the callback
		// stored.
		_tf6_tween.OnComplete(delegate {
			_timed_scoring_container.addChild(getCallToActionTriangle());
            call_to_action_arrow.x = 285 * Main.getScaleX() / 100;
            call_to_action_arrow.y = 324 * Main.getScaleX() / -100;

			var delayedSequence = DOTween.Sequence();
			delayedSequence.SetDelay(0.2f);
			delayedSequence.OnComplete(delegate {
				_timed_scoring_waiting_for_skip = true;
				timed_scoring_done = _animation_done;
			});
			delayedSequence.Play();
		});
	}

	/// <summary>
	/// Fades the score card out over 0.5 s and destroys it. If a new leaderboard score is pending,
	/// a cutscene announces it first and the pending value is cleared. Doctor.interacting is reset
	/// before _animation_done in both branches.
	/// </summary>
	public void hideTimedScoring(GameUICallback _animation_done) {
		// Go away scoring
		DOTween.To(delegate {
			return _timed_scoring_container.alpha;
		}, delegate(float x) {
			_timed_scoring_container.alpha = x;
		}, 0, 0.5f).SetEase(Ease.Linear).OnComplete(delegate {
			_timed_scoring_container.destroy();
			if (Main.scribing.new_leaderboard_score != null) {
				Main.game.the_ui.showCutScene(Assets.translate("leaderboard_notification", new List<string>(){Assets.translate("leaderboard_name_" + Main.scribing.new_leaderboard_score)}),  delegate{
					Doctor.interacting = false;
					_animation_done();	
				});
				Main.scribing.new_leaderboard_score = null;
			}else{
				Doctor.interacting = false;
				_animation_done();
			}
		}).SetId(_timed_scoring_container);	
	}
	
	/// <summary>
	/// Fades the dark house container out: 0.5 s when _dark_house_text is set, 2 s otherwise. Then
	/// it builds dark_house_callback, which sets hero_sad and fades a white overlay before calling
	/// _animation_done.
	/// </summary>
	public void hideDarkHouse(GameUICallback _animation_done) {
		DOTween.To(delegate {
			return _dark_house_container.alpha;
		}, delegate(float x) {
			_dark_house_container.alpha = x;
		}, 0, _dark_house_text != null ? 0.5f : 2f).OnComplete(delegate {
			dark_house_callback = delegate {
				Main.game.the_ui.hero_sad = true;

				dark_house_callback = null;
				GFXSprite _container = GFXSprite.GetGFXSprite("Hide Dark House Container");
				Main.game.the_ui.layer_ui_effects.addChild(_container);
				
				GFXSprite _overlay = createWhiteLayer();
				_container.addChild(_overlay);

				// With text, the overlay starts invisible and its fade has length 0. Without text
				// it fades from fully white to clear over 2.5 s.
				_overlay.alpha = _dark_house_text != null ? 0 : 1;

				DOTween.To(delegate {
					return _overlay.alpha;
				}, delegate(float x) {
					_overlay.alpha = x;
				}, 0, _dark_house_text != null ? 0 : 2.5f).SetEase(Ease.Linear).OnComplete(delegate {
					_container.dispose();
					
					if (_animation_done != null) {
						_animation_done();
					}

					// hero_sad is only reset in the text case. In the other case it stays true
					// after this callback.
					if (_dark_house_text != null) {
						Main.game.the_ui.hero_sad = false;
					}
				}).SetId(_overlay);
			};
			
			// With text the callback runs at once. Otherwise it is left in dark_house_callback
			// while the boost room is scheduled for the next frame.
			if (_dark_house_text != null) {
				dark_house_callback();
			}else{
				Main.boostRoomOnNextFrame();
			}
		}).SetId(_dark_house_container);	
	}
}
