using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public partial class Game_UI : GFXSprite{

	/// <summary>
	/// Cancels whatever is running, then builds a storm effect in layer_ui_effects: a white overlay
	/// and a looping storm animation, both starting invisible. After a 2 second delay the overlay
	/// fades to 0.5 and the storm to 1 over 2.5 seconds, and the hero turns sad. Two listeners then
	/// wait: the end of the dialog fades the effect out over 4 seconds, while a cancel fades it out
	/// in 1 second.
	/// </summary>
	public void doStatusEffectStorm(){
		// This runs before the listeners at the end of the method are added, so any cancel it
		// dispatches cannot reach this effect's own cancel handler.
		cancelStatusEffects();
		GFXSprite _container = GFXSprite.GetGFXSprite("Status Effect Storm");
		layer_ui_effects.addChild(_container);
		// The sequence has no tweens, so it works only as a timer: its OnComplete fires once the 2
		// second delay has passed.
		Sequence _sequence = DOTween.Sequence();
		GFXSprite _overlay = createWhiteLayer(0);
		_container.addChild(_overlay);
		_overlay.alpha = 0;
		GenericAnimationSprite _storm = Assets.getGenericGfx("fx_event_storm");
		_storm.alpha = 0;
		_container.addChild(_storm);
		_storm.playVariations("idle");
		_sequence.SetDelay(2).OnComplete(()=>{
			hero_sad = true;
			DOTween.To(()=>_overlay.alpha,x=>_overlay.alpha = x,0.5f,2.5f).SetEase(Ease.Linear).SetId(_overlay);
			DOTween.To(()=>_storm.alpha,x=>_storm.alpha = x,1,2.5f).SetEase(Ease.Linear).SetId(_storm);
		});
		_sequence.Play();
		// The storm is placed from the hero's local position; the y offsets add up to -0.5. For
		// example, a hero at (1, 3) puts the storm at (-1.7, 2.5).
		_storm.x = Main.game.hero.transform.localPosition.x - 2.7f;
		_storm.y = -2.7f + Main.game.hero.transform.localPosition.y + 2.2f;

		// Both are declared as null first so each lambda can refer to itself and to the other when
		// removing listeners.
		DORLERIO_EventDispatcher.Callback _f = null;
		DORLERIO_EventDispatcher.Callback _f2 = null;
		// Dialog-end path: it removes only itself at once. The cancel listener stays registered
		// until the 4 second fade finishes, and hero_sad clears right away rather than after the
		// fade.
		_f = new DORLERIO_EventDispatcher.Callback(()=>{
			_dialog_over_dispatcher.removeEventListener("_",_f);
			DOTween.To(()=>_container.alpha,x=>_container.alpha = x,0,4).SetEase(Ease.Linear).OnComplete(()=>{
				// The fade completes seconds later, so the layer is checked before the container
				// is detached from it.
				if(layer_ui_effects != null){
					layer_ui_effects.removeChild(_container);
				}
				_cancel_effect_dispatcher.removeEventListener("_",_f2);
			}).SetId(_container);
			hero_sad = false;
		});
		// Cancel path: it drops both listeners at once, so neither handler can run again, then
		// fades the container out in 1 second.
		_f2 = new DORLERIO_EventDispatcher.Callback(()=>{
			_dialog_over_dispatcher.removeEventListener("_",_f);
			_cancel_effect_dispatcher.removeEventListener("_",_f2);
			DOTween.To(()=>_container.alpha,x=>_container.alpha = x,0,1).SetEase(Ease.Linear).OnComplete(()=>{
				if(layer_ui_effects != null){
					layer_ui_effects.removeChild(_container);
				}
			}).SetId(_container);
			hero_sad = false;
		});
		_dialog_over_dispatcher.addEventListener("_",_f);
		_cancel_effect_dispatcher.addEventListener("_",_f2);
	}
	/// <summary>
	/// With _text null, it shows the grave bubble holding the shared death_lover NPC's portrait,
	/// name and text, and fades a white overlay to full over 2.5 seconds after a 2 second delay.
	/// With _text given, it uses the other bubble, no portrait, an empty name and the given text,
	/// and the overlay tween stays at 0. In both cases the skip flag and _animation_done are stored
	/// only after that tween completes.
	/// </summary>
	public void doStatusEffectDarkHouse(TweenCallback _animation_done = null,string _text = null){
		cancelStatusEffects();
		_dark_house_text = _text;
		_dark_house_container = GFXSprite.GetGFXSprite("Status effect dark house");
		layer_ui.addChild(_dark_house_container);
		GenericAnimationSprite _bubble_sprite = Assets.getGenericSprite((_text != null) ? "ui_bubble_grave_2" : "ui_bubble_grave");
		_dark_house_container.addChild(_bubble_sprite);
		if(_text == null){
			GFXSprite _portrait = createPortrait(Main.npcs.getNPCState("$shared")["death_lover"]["type"].str);
			// Pixel offsets are scaled and divided by 100 to get world units; y divides by -100,
			// which flips its sign. With scale 1 this gives x 1.48 and y 0.08.
			_portrait.x = 148f * Main.getScaleX() / 100;
			_portrait.y = -8f * Main.getScaleY() / -100;
			_bubble_sprite.addChild(_portrait);
		}
		// Centres the bubble on screen. With a screen width of 1920 and a bubble width of 4, x is
		// 9.6 - 2 = 7.6.
		_bubble_sprite.x = (Main.getScreenWidth() / 2f) / 100f  - (_bubble_sprite.width / 2f);
		_bubble_sprite.y = (Main.getScreenHeight() / 2f) / -100f + (_bubble_sprite.height / 2f);
		// The bubble's size is multiplied back by 100 for the text box, and the font size follows
		// the x scale.
		GFXTextField _name = Funcs.createQuickText((_text != null) ? string.Empty : Main.npcs.getNPCState("$shared")["death_lover"]["name"].str,0,115 * Main.getScaleY() / -100f,_bubble_sprite.width * 100f,_bubble_sprite.height * 100f,0x294142,26 * Main.getScaleX(),Assets.REGULAR_BOLD_FONT,"center");
		// The text is placed below the name. With a scale of 1 the name's y is -1.15, so a
		// textHeight of 30 puts the text at -1.15 + 0.3 = -0.85.
		GFXTextField _text_field = Funcs.createQuickText((_text != null) ? _text : Main.npcs.getNPCState("$shared")["death_lover"]["text"].str,0,_name.y - _name.textHeight / -100f,_bubble_sprite.width * 100f,_bubble_sprite.height * 100f,0x294142,18 * Main.getScaleX(),Assets.REGULAR_FONT,"center");
		_bubble_sprite.addChild(_name);
		_bubble_sprite.addChild(_text_field);
		GFXSprite _container = GFXSprite.GetGFXSprite("Dark House Container");
		layer_ui_effects.addChild(_container);
		GFXSprite _overlay = createWhiteLayer(0);
		_container.addChild(_overlay);
		_overlay.alpha = 0;
		Main.game.the_ui.hero_sad = true;
		Sequence _sequence = DOTween.Sequence();
		_sequence.SetDelay((_text != null) ? 0.5f : 2f).OnComplete(()=>{
			DOTween.To(()=>_overlay.alpha,x=>_overlay.alpha = x,(_text != null) ? 0 : 1,(_text != null) ? 0.5f : 2.5f).SetEase(Ease.Linear).OnComplete(()=>{
				// The callback is not invoked here; it is only stored next to the flag for later
				// use.
				dark_house_waiting_for_skip = true;
				dark_house_skip_animation_done = _animation_done;
			}).SetId(_overlay);
		});
		_sequence.Play();
	}
	/// <summary>
	/// Fades a white overlay to full after 2 seconds and does not touch hero_sad. When the dialog
	/// ends or the effect is cancelled, the overlay is forced to full and the whole container fades
	/// out, over 2.5 seconds or 1 second.
	/// </summary>
	public void doStatusEffectDarkAlone(){
		cancelStatusEffects();
		GFXSprite _container = GFXSprite.GetGFXSprite("Status Effect Dark Alone");
		layer_ui_effects.addChild(_container);
		GFXSprite _overlay = createWhiteLayer(0);
		_container.addChild(_overlay);
		_overlay.alpha = 0;
		Sequence _sequence = DOTween.Sequence();
		_sequence.SetDelay(2).OnComplete(()=>{
			DOTween.To(()=>_overlay.alpha,x=>_overlay.alpha = x,1,2.5f).SetEase(Ease.Linear).SetId(_overlay);
		});
		_sequence.Play();

		DORLERIO_EventDispatcher.Callback _f = null;
		DORLERIO_EventDispatcher.Callback _f2 = null;
		_f = new DORLERIO_EventDispatcher.Callback(()=>{
			_dialog_over_dispatcher.removeEventListener("_",_f);
			// Forcing the overlay to full means the fade-out starts from a full overlay even if
			// the dialog ended during the delay or the fade-in.
			_overlay.alpha = 1;
			DOTween.To(()=>_container.alpha,x=>_container.alpha = x,0,2.5f).SetEase(Ease.Linear).OnComplete(()=>{
				if(layer_ui_effects != null){
					layer_ui_effects.removeChild(_container);
				}
				_cancel_effect_dispatcher.removeEventListener("_",_f2);
			}).SetId(_container);
		});
		_f2 = new DORLERIO_EventDispatcher.Callback(()=>{
			_dialog_over_dispatcher.removeEventListener("_",_f);
			_cancel_effect_dispatcher.removeEventListener("_",_f2);
			_overlay.alpha = 1;
			DOTween.To(()=>_container.alpha,x=>_container.alpha = x,0,1).SetEase(Ease.Linear).OnComplete(()=>{
				if(layer_ui_effects != null){
					layer_ui_effects.removeChild(_container);
				}
			}).SetId(_container);
		});
		_dialog_over_dispatcher.addEventListener("_",_f);
		_cancel_effect_dispatcher.addEventListener("_",_f2);
	}
	/// <summary>
	/// The container is added empty; the additive overlay and the vignette go straight onto
	/// layer_ui_effects. Both fade in over 5 seconds after 2 seconds, and teardown fades and
	/// removes each one separately.
	/// </summary>
	public void doStatusEffectGrayWorld(){
		cancelStatusEffects();
		GFXSprite _container = GFXSprite.GetGFXSprite("Status Effect Grey World");
		layer_ui_effects.addChild(_container);
		GFXSprite _overlay = createWhiteLayer(9363);
		_overlay.blendMode = "add";
		_overlay.alpha = 0;
		DOTween.To(()=>_overlay.alpha,x=>_overlay.alpha = x,0.3f,5).SetEase(Ease.Linear).SetDelay(2).SetId(_overlay);
		layer_ui_effects.addChild(_overlay);
		// The last three arguments are hex byte values divided by 0xff, giving fractions from 0 to
		// 1. The float cast keeps the division from becoming integer division, which would give 0.
		GFXSprite _overlay_vignete = getEventEffectColor(0,0,0,(float)0x5c / 0xff,(float)0x6a / 0xff,(float)0x9a / 0xff);
		layer_ui_effects.addChild(_overlay_vignete);
		Main.game.adaptBigLayer(_overlay_vignete,false,true);
		_overlay_vignete.alpha = 0;
		DOTween.To(()=>_overlay_vignete.alpha,x=>_overlay_vignete.alpha = x,1,5).SetEase(Ease.Linear).SetDelay(2).SetId(_overlay_vignete);
		hero_sad = true;

		DORLERIO_EventDispatcher.Callback _f = null;
		DORLERIO_EventDispatcher.Callback _f2 = null;
		_f = new DORLERIO_EventDispatcher.Callback(()=>{
			_dialog_over_dispatcher.removeEventListener("_",_f);
			DOTween.To(()=>_overlay.alpha,x=>_overlay.alpha = x,0,4).SetEase(Ease.Linear).OnComplete(()=>{
				if(layer_ui_effects != null){
					layer_ui_effects.removeChild(_overlay);
				}
				_cancel_effect_dispatcher.removeEventListener("_",_f2);
				_overlay_vignete.removeFiltersChildren();
				hero_sad = false;
			}).SetId(_overlay);
			DOTween.To(()=>_overlay_vignete.alpha,x=>_overlay_vignete.alpha = x,0,4).SetEase(Ease.Linear).OnComplete(()=>{
				if(layer_ui_effects != null){
					layer_ui_effects.removeChild(_overlay_vignete);
					// Only the vignette is disposed; the overlay is just detached.
					_overlay_vignete.dispose();
				}
			}).SetId(_overlay_vignete);
		});
		_f2 = new DORLERIO_EventDispatcher.Callback(()=>{
			_dialog_over_dispatcher.removeEventListener("_",_f);
			_cancel_effect_dispatcher.removeEventListener("_",_f2);
			DOTween.To(()=>_overlay.alpha,x=>_overlay.alpha = x,0,1).SetEase(Ease.Linear).OnComplete(()=>{
				if(layer_ui_effects != null){
					layer_ui_effects.removeChild(_overlay);
				}
				hero_sad = false;
				_overlay_vignete.removeFiltersChildren();
			}).SetId(_overlay);
			DOTween.To(()=>_overlay_vignete.alpha,x=>_overlay_vignete.alpha = x,0,1).SetEase(Ease.Linear).OnComplete(()=>{
				if(layer_ui_effects != null){
					layer_ui_effects.removeChild(_overlay_vignete);
					_overlay_vignete.dispose();
				}
			}).SetId(_overlay_vignete);
		});
		_dialog_over_dispatcher.addEventListener("_",_f);
		_cancel_effect_dispatcher.addEventListener("_",_f2);
	}
	/// <summary>
	/// Eight lanes of hearts scroll inside an inner container that starts one screen height up. The
	/// four front lanes use full scale, spacing scaleX and speed 0.15*scaleX. The four back lanes
	/// use half scale, 0.8*scaleX spacing, speed 0.2*scaleX and are shifted 70 px.
	/// </summary>
	public void doStatusEffectHearts(){
		cancelStatusEffects();
		GFXSprite _container = GFXSprite.GetGFXSprite("Status Effect Hearts");
		GFXSprite _container_container = GFXSprite.GetGFXSprite("Status Effect Hearts Container");
		_container_container.addChild(_container);
		layer_ui_white.addChild(_container_container);
		_container.y = -Main.getScreenHeight() / 100f;
		int _count_per_side = 4;
		for(int _i = 0; _i < _count_per_side; _i++){
			// With a scale of 1, the front lanes start at x -0.7, 0.5, 1.7 and 2.9, which become
			// 2.3, 3.5, 4.7 and 5.9 after addLane adds 3.
			addLane(_container,1,Main.getScaleX(),((int)(_i * 120) - 70) * Main.getScaleX() / 100f,0.15f * Main.getScaleX());
		}
		for(int _i = 0; _i < _count_per_side; _i++){
			addLane(_container,0.5f,0.8f * Main.getScaleX(),(int)(_i * 120)  * Main.getScaleX() / 100f,0.20f * Main.getScaleX());
		}
		DOTween.To(()=> _container.alpha,x=>_container.alpha = x,1,2.5f).SetEase(Ease.Linear).SetDelay(2).SetId(_container);

		DORLERIO_EventDispatcher.Callback _f = null;
		DORLERIO_EventDispatcher.Callback _f2 = null;
		_f = new DORLERIO_EventDispatcher.Callback(()=>{
			_dialog_over_dispatcher.removeEventListener("_",_f);
			DOTween.To(()=>_container_container.alpha,x=>_container_container.alpha = x,0,2.5f).SetEase(Ease.Linear).OnComplete(()=>{
				// After this, each lane's frame callback returns early once its gameObject reads
				// as null.
				_container_container.dispose();
				_container = null;
				_cancel_effect_dispatcher.removeEventListener("_",_f2);
			}).SetId(_container_container);
		});
		_f2 = new DORLERIO_EventDispatcher.Callback(()=>{
			_dialog_over_dispatcher.removeEventListener("_",_f);
			_cancel_effect_dispatcher.removeEventListener("_",_f2);
			DOTween.To(()=>_container_container.alpha,x=>_container_container.alpha = x,0,1).SetEase(Ease.Linear).OnComplete(()=>{
				_container_container.dispose();
				_container = null;
			}).SetId(_container_container);
		});
		_dialog_over_dispatcher.addEventListener("_",_f);
		_cancel_effect_dispatcher.addEventListener("_",_f2);
	}
	/// <summary>
	/// Detaches the portrait asset's mask part by replacing it with null, then tints it. The colour
	/// is split into bytes 0 to 255, so 0x336699 gives 51, 102 and 153.
	/// </summary>
	private GFXSprite getMask(GenericAnimationSprite _character_sprite,uint _color){
		GenericAnimationSprite _portrait_sprite = Assets.getGenericGfx("ui_portrait_leveling_conversation");
		GFXSprite _mask = _portrait_sprite.getPart("ui_portrait_leveling_conversation_mask");
		_portrait_sprite.replacePart("ui_portrait_leveling_conversation_mask",null);
		_mask.setColorTransform(0,0,0,(float)(((uint)0xff0000 & _color) >> 16 ),(float)(((uint)0x00ff00 & _color) >> 8),(float)(((uint)0x0000ff & _color)));
		return _mask;
	}
	/// <summary>
	/// Only creates and positions the heart; the caller adds it to a parent.
	/// </summary>
	private GFXSprite addHeart(float _scale,float _x,float _y,float _speed){
		GenericAnimationSprite _heart_red_sprite = Assets.getGenericGfx("heart");
		_heart_red_sprite.scaleX = _heart_red_sprite.scaleY = _scale;
		_heart_red_sprite.x = _x;
		_heart_red_sprite.y = _y;
		return _heart_red_sprite;
	}
	/// <summary>
	/// Fills one column with enough hearts to cover the screen plus two spares, then moves the
	/// column every frame by speed times the seconds elapsed.
	/// </summary>
	private void addLane(GFXSprite _container,float _scale,float _spacing,float _x,float _speed){
		_x += 3;
		GFXSprite _lane_container = GFXSprite.GetGFXSprite("UI Lane Container");
		_container.addChild(_lane_container);
		// For example, a screen height of 1080 and a spacing of 1 give floor(10.8) + 2 = 12
		// hearts, at y 0.5, 1.5 and so on up to 11.5.
		int _howmany_hearts = (int)(Mathf.Floor(Main.getScreenHeight() / 100f / _spacing) + 2);
		List<GFXSprite> _heart_sprites = new List<GFXSprite>();
		for(int _i = 0; _i < _howmany_hearts; _i++){
			_heart_sprites.Add(addHeart(_scale,_x,_i * _spacing + _spacing / 2,_speed));
			_lane_container.addChild(_heart_sprites[_heart_sprites.Count - 1]);
		}
		int _old_time = Funcs.getTimer();
		CallbacksList.CallbackDelegate animationTimer = null;
		animationTimer = ()=>{
			if(_lane_container == null || _lane_container.gameObject == null){
				return;
			}
			int _current_time = Funcs.getTimer();
			// Funcs.getTimer is read as milliseconds, so the difference is divided by 1000 to get
			// seconds.
			float _diff_time = (float)(_current_time - _old_time) / 1000f;
			_old_time = _current_time;
			_lane_container.y += _speed * _diff_time;
			// The hearts repeat every spacing, so a whole-spacing step looks the same. For
			// example, y -1.3 with spacing 1 becomes -0.3.
			while(_lane_container.y < -_spacing){
				_lane_container.y += _spacing;
			}
		};
		// The callback is keyed to the shared parent passed in, not to this lane's own container.
		Main.addEnterFrameEvent(_container,animationTimer);
	}

	/// <summary>
	/// Builds an NPC portrait: the NPC's state is looked up by name from its type id, and its
	/// sprite is built from the stored parts. The sprite is enlarged 1.5 times, set to frame 1,
	/// clipped by the frame's mask part and mirrored. The caller positions the returned container.
	/// </summary>
	public GFXSprite createPortrait(string _npc_type = "npc_girl_flower"){
		GFXSprite _container = GFXSprite.GetGFXSprite("UI Portrait " + _npc_type);
		GenericAnimationSprite _portrait_sprite = Assets.getGenericGfx("ui_portrait_leveling_conversation");
		_container.addChild(_portrait_sprite);
		GFXSprite _mask = _portrait_sprite.getPart("ui_portrait_leveling_conversation_mask");
		JSONObject _npc_state = Main.npcs.getNPCState(NPC.IDToName(_npc_type));
		GenericAnimationSprite _npc_sprite = DORLERIO_GameObject.createSpriteFromParts(_npc_type,_npc_state["parts"]);
		_npc_sprite.width *= 1.5f;
		_npc_sprite.height *= 1.5f;
		_npc_sprite.setFrame(1);
		_npc_sprite.mask = _mask;
		_npc_sprite.x = 40 * Main.getScaleX() / 100;
		_npc_sprite.y = 125 * Main.getScaleY() / -100;
		// Mirroring happens after the 1.5 times resize, so the flip keeps the enlarged size.
		_npc_sprite.scaleX *= -1;
		_container.addChild(_npc_sprite);
		return _container;
	}
}
