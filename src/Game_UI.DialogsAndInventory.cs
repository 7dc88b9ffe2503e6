using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public partial class Game_UI:GFXSprite
{
	/// <summary>
	/// Replaces any open dialog, builds the bubble and portrait below the screen, slides them in,
	/// then waits for handleSkip to close it through hideDialog with _animation_done.
	/// </summary>
	public void showDialog(string _str,DORLERIO_GameObject _gobject,string _animation = "talk",List<DialogOption> _options = null,GameUICallback _animation_done = null,string _fx = null,int _offset_y = 0,int _text_size = 18)
	{
		// An empty option list counts as no options, so the call-to-action triangle is shown and
		// the text wraps at the wider 350 width.
		if(_options != null && _options.Count ==0)
			_options = null;

		// kidRescuedAnimation passes null here and relies on this fallback to "talk".
		if(string.IsNullOrEmpty(_animation)) _animation = "talk";

		// Only one dialog at a time: the old one is torn down before dialog, center and
		// character_container are reassigned below.
		if(isDialog())
			hideDialog();
		_is_dialog = true;

		if(_fx != null)
		{
			hideWhite();
			doStatusEffect(_fx);
		}

		hideLowerLeftHud();

		dialog = GFXSprite.GetGFXSprite("UI Dialogue");
		layer_ui.addChild(dialog,true);

		center = GFXSprite.GetGFXSprite("UI Dialogue Center");
		dialog.addChild(center,true);
		dialog_back = Assets.getGenericGfx("ui_bubble_leveling_conversation");
		center.addChild(dialog_back,true);
		float _dialog_height = dialog_back.height;
		float _dialog_width = dialog_back.width;

		// Starts one full view height below (orthographicSize is half the view height), so the
		// bubble is off-screen before the slide-in. _offset_y is in hundredths of a unit, so 50
		// moves it by 0.5.
		center.y = -(2*Camera.main.orthographicSize + _offset_y/100f);

		// Horizontal position follows the vertical one: with orthographicSize 5 and no offset, y =
		// -10, so x = 10*2/3 - width/2, about 6.67 - width/2.
		center.x = -center.y*(2f/3f) - dialog_back.width/2;

		// With options the text moves 0.25 left and wraps at 300, leaving room for the options
		// box.
		GFXTextField centerText = createMultilineText(_str,dialog_back.width/2-((_options != null)?.25f:0),dialog_back.height/2,(_options != null) ? 300 : 350,false,_text_size);
		center.addChild(centerText,true);

		character_container = GFXSprite.GetGFXSprite("UI Dialogue Character Container");
		dialog.addChild(character_container,true);

		GenericAnimationSprite _character_container = Assets.getGenericGfx("ui_portrait_leveling_conversation");
		character_container.addChild(_character_container,true);
		GFXSprite _char_mask = _character_container.getPart("ui_portrait_leveling_conversation_mask");


		// _gobject must yield a GenericAnimationSprite copy, and its type must be a key in the
		// object_types config.
		GenericAnimationSprite _character_sprite = _gobject.createSpriteCopy(true) as GenericAnimationSprite;
		_character_sprite.scaleX = _character_sprite.scaleY = 1.5f;

        JSONObject objConfig = Assets.getConfig("object_types")[_gobject.type];

        if (objConfig.HasField("flip_reverse"))
        {
            _character_sprite.scaleX *= -1;
        }

        _character_sprite.mask = _char_mask;
		_character_sprite.scaleX *= -1;
		character_container.addChild(_character_sprite,true);
		_character_sprite.x = 0.4f*Main.getScaleX();
		_character_sprite.y = -1.25f*Main.getScaleY();

		DORLERIO_GameObject.replacePlaceholders(_character_sprite,_gobject);

		// With a transition animation, the character idles for 0.8s while the bubble slides in,
		// plays the transition once, then loops variations. The stage check skips this if the
		// dialog has closed meanwhile.
		if(_character_sprite.isAnimation("idle_to_"+_animation))
		{
			_character_sprite.playAnimation("idle1");

			skipTween(null,0.8f).OnComplete(
					delegate () {
						if(_character_sprite != null && _character_sprite.stage)
							_character_sprite.playAnimation("idle_to_"+_animation,1,0,0,()=>
			                {
								_character_sprite.playVariations(_animation);
							});
					}
				);
		}
		else if(_character_sprite.isAnimation(_animation))
			_character_sprite.playVariations(_animation);


		character_container.x = -3;
		// Only x is tweened for the portrait. Its y is set against where center ends up: center
		// finishes at start + height + 0.1*scaleY, and this sits 0.2*scaleY below that.
		character_container.y = center.y+_dialog_height-.1f*Main.getScaleY();


		dialog_options = _options;
		// The choice menu appears only when multilineNextText is null. Otherwise the triangle is
		// shown and dialog_options stays set.
		if(multilineNextText == null && dialog_options != null && dialog_options.Count > 0)
			showDialogChoice();
		else
		{
			GFXSprite _trianlge = getCallToActionTriangle();
			center.addChild(_trianlge,true);
			_trianlge.x = dialog_back.width/2-call_to_action_arrow.width+20*Main.getScaleX()/100;
			_trianlge.y = -2.516f;
		}

		dialog_skip_animation_done = _animation_done;

            skipTween(character_container, 0.7f, () => { return character_container.x; }, (float x) => { character_container.x = x; }, center.x - .335f, true);
            Tween _center_tween = skipTween(center, 0.7f, () => { return center.y; }, (float x) => { center.y = x; }, center.y + _dialog_height + .1f * Main.getScaleY(), true);
            _center_tween.OnComplete(delegate ()
            {
                center.y = Mathf.Round(center.y);
            });
        
		// Set last, so the next handleSkip closes this dialog and runs dialog_skip_animation_done.
		dialog_waiting_for_skip = true;
	}

	protected void showDialogChoice()
	{

		GFXSprite _options_container = GFXSprite.GetGFXSprite("Dialogue Options Container");
		_options_container.x = 10.35f;
		_options_container.y =  350*Main.getScaleY()/-100;
		dialog.addChild(_options_container,true);

		GenericAnimationSprite options_back = Assets.getGenericGfx("ui_bubble_leveling_response");
		_options_container.addChild(options_back, true);

		GFXSprite foreground = GFXSprite.GetGFXSprite("Dialogue Foreground");
		_options_container.addChild(foreground,true);


		float offsetX = .12f*Main.getScaleX();
		float offsetY = 45*Main.getScaleY();
		int width = (int)(160 * Main.getScaleX());
		int height = (int)(140 * Main.getScaleY());
		
		dialog_menu = new SimpleMenu(foreground,null,delegate(){
			
		});
		
		// Loops over a copy so the list in dialog_options can change or be cleared without
		// breaking the enumeration.
		List<DialogOption> dialog_options_copy = new List<DialogOption>(dialog_options);
		
		foreach(DialogOption _option in dialog_options_copy)
		{
			// A per-iteration local, so each callback is bound to its own option whatever the
			// compiler's foreach capture rules.
			DialogOption option = _option;
			
			
			// offsetY is in hundredths, and dividing by -100 turns it into a downward unit offset.
			// At scale 1 the options sit 0.45, 0.99 and 1.53 units down (a 54 step).
			DORLERIO_MenuOption r = dialog_menu.addOption(option.text,offsetX,offsetY/-100,delegate(){
				hideDialog(option.func);
			}
			, Assets.REGULAR_FONT, (int)(board.cell_width*.29f), width, "center", (uint)16777215, (uint)0, null, false, string.Empty);
			
			// There is a single selector, sized from the first option's selected text and 10
			// taller.
			if(dialog_menu.selector == null)
				dialog_menu.AddSelector(Funcs.nineGridSprite(r.textfield_selected.width,r.textfield_selected.height + 10,"speechboxbutton_tile"));
			
			offsetY+=45*1.2f*Main.getScaleY();
		}
		
		DOTween.To(()=>{return _options_container.x;},(float x)=>{_options_container.x = x;},_options_container.x = 10.35f,10f).SetId(_options_container);
		
		game.game_controls.setCurrentMenu(dialog_menu);
		// Consumed here, so a later dialog does not reuse these options.
		dialog_options = null;
	}

	/// <summary>
	/// Builds the inventory once and records the points that show and hide tween between.
	/// </summary>
	public void initInventory()
	{
		if(inventory_sprite == null)
		{
			inventory_sprite = createInventorySprite();
			
			Rect bounds = inventory_sprite_background.getBounds(inventory_sprite);
			
			inventory_sprite.x = (Main.getScreenWidth()/100-inventory_sprite_background.width)/2;
			inventory_sprite.y =  2*Camera.main.orthographicSize*-1;//beginning off-screen
			
			inventory_off_screen_point = new Point(inventory_sprite.x,inventory_sprite.y);
			// The on-screen point is raised by the background's height less 0.05*scaleY. x is the
			// same as off-screen, so the x tweens in show and hide move zero distance.
			inventory_on_screen_point = new Point(inventory_off_screen_point.x,inventory_off_screen_point.y+bounds.height -.05f*Main.getScaleY());
			
			layer_ui.addChild(inventory_sprite,true);
		}
	}
	public GFXSprite createInventorySprite()
	{
		GFXSprite _container = GFXSprite.GetGFXSprite("UI Inventory");
		
		inventory_sprite_background = Assets.getGenericGfx("ui_menu_resource");
		_container.addChild(inventory_sprite_background, true);
		
		float _start_x = .52f*Main.getScaleX();
		

		// resource_list keys are "<type>_sprite" and "<type>_text". greyInventory and
		// unGreyInventory look them up with ToLower, so resource types must be lowercase for those
		// lookups to match.
		foreach (string _type in DORLERIOResources.resource_types)
		{
			GenericAnimationSprite _resource = Assets.getGenericGfx("ui_icon_resource_" + _type);
			resource_list[_type + "_sprite"] = _resource;
			_container.addChild(_resource, true);
			
			_resource.x+= _start_x;
			_resource.y+= 86*Main.getScaleY()/-100;
			
			// The "x99" placeholder is overwritten at once by setInventoryText.
			GFXTextField _resource_text = Funcs.createQuickText("x99", 0, 0, 100*Main.getScaleX(),100*Main.getScaleY(),(uint)5146164,23*Main.getScaleY(),Assets.REGULAR_BOLD_FONT,"left");
			resource_list[_type + "_text"] = _resource_text;
			
			_container.addChild(resource_list[_type + "_text"], true);
			_resource_text.x = _resource.x+.5f;
			_resource_text.y = _resource.y+.21f*Main.getScaleY();
			
			_start_x+= .86f*Main.getScaleY();
		}
		
		inventory_resources = Main.resources;
		Main.resources.addEventListener(onInventoryChange);
		setInventoryText();
		
		return _container;
	}
	
	private void onInventoryChange()
	{
		setInventoryText();
	}
	
	public void setInventoryText()
	{
		foreach (string _type in DORLERIOResources.resource_types)
		{
			GFXTextField _resource_text = resource_list[_type + "_text"] as GFXTextField;
			_resource_text.text = "x" + Main.resources.getResource(_type);
		}
	}
	
	public void showInventory(GameUICallback _animation_done = null)
	{
		initInventory();
		hideLowerLeftHud();
		showing_inventory = true;
		inventory_sprite.visible = true;
		// Restores full icon alpha instantly, in case the inventory was greyed before.
		unGreyInventory(null,true);

		// animate slide out
		skipTween(inventory_sprite,0.3f,()=>{return inventory_sprite.x;},(float x)=>{inventory_sprite.x = x;},inventory_on_screen_point.x);

		Tween _activeTween = skipTween(inventory_sprite,0.3f,()=>{return inventory_sprite.y;},(float x)=>{inventory_sprite.y = x;},inventory_on_screen_point.y);
		
		_activeTween.OnComplete(()=>{
			inventory_sprite.visible = true;
			
			if(_animation_done != null)
				_animation_done();
		});

	}

	public void hideInventory()
	{
		showLowerLeftHud ();
		showing_inventory = false;
		hideInventoryOnStep = false;
		skipTween(inventory_sprite,0.3f,()=>{return inventory_sprite.y;},(float x)=>{inventory_sprite.y = x;},inventory_off_screen_point.y);
		
		Tween _activeTween = skipTween(inventory_sprite,0.3f,()=>{return inventory_sprite.x;},(float x)=>{inventory_sprite.x = x;},inventory_off_screen_point.x);
		
		_activeTween.OnComplete(()=>{
			inventory_sprite.visible = false;

		});

		unGreyInventory(null,true);
	}

	/// <summary>
	/// Flags hideInventoryOnStep only when this call opens the inventory, so an inventory that is
	/// already open stays open.
	/// </summary>
	public void showInventoryUntilStep()
	{
		if(!showing_inventory)
		{
			hideInventoryOnStep = true;	
			showInventory();
		}

	}

	//================================================================
	// Showing leaderboard selector
	//================================================================
	public void showLeaderboardsSelector()
	{
		GameCenterHelper.ShowLeaderboards();

	}
	public void greyInventory()
	{
		foreach (string _type in DORLERIOResources.resource_types)
		{
			GFXSprite _resource_sprite = resource_list[_type.ToLower() + "_sprite"] as GFXSprite;
			skipTween(_resource_sprite,.5f,()=>{return _resource_sprite.alpha;},(float x)=>{_resource_sprite.alpha = x;},.5f);
		}
	}
	public void unGreyInventory(GameUICallback _animation_done = null,bool _instant = false,bool _skippable = false)
	{
		foreach (string _type in DORLERIOResources.resource_types)
		{
			GFXSprite _resource_sprite = resource_list[_type.ToLower() + "_sprite"] as GFXSprite;
			skipTween(_resource_sprite,(_instant)?0:.5f,()=>{return _resource_sprite.alpha;},(float x)=>{_resource_sprite.alpha = x;},1f);
		}
		
		TweenCallback complete_callback = ()=>{if(_animation_done != null)_animation_done();};
		
		if(_skippable)
			skipTimer(_instant?0:.5f).OnComplete(complete_callback);
		else
		{
			Sequence ungreyInventory = DOTween.Sequence()
				.SetDelay(_instant?0:.5f)
					.OnComplete(complete_callback)
					.Play();
		}

	}
	
	/// <summary>
	/// The container is reused between calls. Child 0 is always the overlay layer, and everything
	/// after it is rebuilt each time.
	/// </summary>
	public void showCutScene(string _cut_scene_text,GameUICallback _animation_done = null,bool _bold = false)
	{
		//===================================================================
		// build cutscene container if it doesn't already exist
		//===================================================================
		if(cut_scene_container == null)
		{
			cut_scene_container = GFXSprite.GetGFXSprite("Cut Scene Container");
			
			cut_scene_black_layer = createWhiteLayer();
			cut_scene_container.addChild(cut_scene_black_layer,true);
		}
		
		//===================================================================
		// remove from container anything that's not the overlay
		//===================================================================
		while(cut_scene_container.numChildren != 1)
		{
			cut_scene_container.removeChildAt(1,true);
		}
		
		//===================================================================
		// build content
		//===================================================================
		cut_scene_back = Assets.getGenericGfx("ui_bubble_leveling_conversation");
		cut_scene_container.addChild(cut_scene_back,true);
		cut_scene_back_bounds = cut_scene_back.getBounds(cut_scene_container);
			
		layer_ui.addChild(cut_scene_container,true);
		
		cut_scene_back.addChild(getCallToActionTriangle(),true);
		
		// Goes through call_to_action_arrow because getCallToActionTriangle stores the new sprite
		// there.
		call_to_action_arrow.x = cut_scene_back_bounds.width/2-call_to_action_arrow.width+.2f*Main.getScaleX();
		call_to_action_arrow.y = -2.516f;
		
		// The overlay fades from 0 to 0.7 and the bubble from 0 to 1, each over 1s.
		cut_scene_black_layer.alpha = 0;
		cut_scene_back.x = -cut_scene_back_bounds.x;
		cut_scene_back.y = 150*Main.getScaleY()/-100;
		
		if(cut_scene_text_field != null)
			Funcs.safeRemoveChild(cut_scene_back,cut_scene_text_field);
		
		cut_scene_text_field = createMultilineText(_cut_scene_text,cut_scene_back_bounds.width/2,cut_scene_back_bounds.height/2-.4f,350,_bold);
		cut_scene_back.addChild(cut_scene_text_field,true);
		
		//===================================================================
		// animate in
		//===================================================================
		skipTween(cut_scene_black_layer,1f,()=>{return cut_scene_black_layer.alpha;},(float x)=>{cut_scene_black_layer.alpha = x;},.7f,true);
		
		cut_scene_back.alpha = 0;
		cut_scene_back.x = 0;
		
		skipTween(cut_scene_back,1f,()=>{return cut_scene_back.alpha;},(float x)=>{cut_scene_back.alpha = x;},1f,true);
		
		//===================================================================
		// setup for skip
		//===================================================================
		cut_scene_skip_animation_done = _animation_done;
		cut_scene_waiting_for_skip = true;
	}
	
	/// <summary>
	/// Only one arrow exists. The previous one has its tweens killed and is disposed, so a later
	/// dialog or cut scene takes the arrow from an earlier one.
	/// </summary>
	protected GFXSprite getCallToActionTriangle()
	{
		if(call_to_action_arrow != null)
		{
			DOTween.Kill(call_to_action_arrow);
			call_to_action_arrow.dispose();
		}
		
		call_to_action_arrow = GFXSprite.GetGFXSprite("Call to action sprite");
			
		GameObject icon = UnityEngine.Object.Instantiate(Main.main_instance.button_tap_prefab, Vector3.zero, Quaternion.identity) as GameObject;
		
		icon.transform.SetParent(call_to_action_arrow.gameObject.transform);

		Vector3 _pos = icon.transform.localPosition;
		_pos.x += .5f * Main.getScaleX();
		_pos.y -= .05f * Main.getScaleX();

		icon.transform.localPosition = _pos;
		
		return call_to_action_arrow;
	}
	
	/// <summary>
	/// Relies on showCutScene having just set cut_scene_back and the skip callback. The overlay
	/// goes on top of the new bubble.
	/// </summary>
	public void showGiftCutScene(string _cut_scene_text,DORLERIO_GameObject _character,string _animation = "talk",GameUICallback _animation_done = null)
	{
		showCutScene(_cut_scene_text,_animation_done);
		
		//===================================================================
		// add the overlay
		//===================================================================
		cut_scene_overlay = GFXSprite.GetGFXSprite("Cut Scene Overlay for Gift Scene");
		cut_scene_back.addChild(cut_scene_overlay,true);

		//===================================================================
		// add hero to overlay
		//===================================================================
		DORLERIO_GameObject _hero = new DORLERIO_GameObject("hero");
		cut_scene_overlay.addChild(_hero,true);
		_hero.the_ani_sprite.playAnimation("idle1");
		_hero.requestAnimation("talk",0,0,0,null,false,true);
		
		GenericAnimationSprite fire = Assets.getGenericGfx("flame");
		_hero.the_ani_sprite.replacePart("flame_placeholder",fire);
		fire.playAnimation("idle1");
		
		_hero.x = 3.7f*Main.getScaleX();
		_hero.y = 1.75f*Main.getScaleY()*-1;

		//===================================================================
		// add the character to the overlay
		//===================================================================
		GenericAnimationSprite _character_sprite = _character.createSpriteCopy(true) as GenericAnimationSprite;
	
		cut_scene_overlay.addChild(_character_sprite,true);
		
		if(_character_sprite.isAnimation(_animation))
			_character_sprite.playAnimation(_animation);
		
		_character_sprite.x = 4.4f*Main.getScaleX();
		_character_sprite.y = 1.75f*Main.getScaleY()*-1;
	}
	
	/// <summary>
	/// Shows one chatter at a time and returns while one is showing. It fades in for 1s, holds,
	/// fades out for 1s, then is destroyed.
	/// </summary>
	public void showChatter(DORLERIO_GameObject _gobject,string _text,float _shiftX = 0,float _shiftY = 0)
	{
		if(showing_chatter)
			return;
		showing_chatter = true;
		
		if(chatter_text_container == null)
			chatter_text_container = GFXSprite.GetGFXSprite("UI Chatter Container");
		
		GFXTextField chatter_text = Funcs.createQuickText(_text,0,0,board.cell_width*1.5f,board.cell_height*.35f*9,0,board.cell_width*.28f,Assets.REGULAR_FONT,"left");
		chatter_text_container.addChild(chatter_text,true);
		float _widest_line = chatter_text.width;
		// Uses the narrower of the field width and the preferred width, so short lines get a tight
		// bubble.
		if(chatter_text.preferredWidth < _widest_line)
			_widest_line = chatter_text.preferredWidth;
		chatter_text.x = (-_widest_line/2)/100;
		chatter_text.y = 0;
		
		float _extra_space = (chatter_text.textHeight-176)/50;
		if(_extra_space < 0) _extra_space = 0;
		
		GFXSprite _container = Funcs.nineGridSprite(_widest_line+20,chatter_text.textHeight+20,"speechbox_tile");
		// _shiftY gathers the bubble and pointer heights, and half of it lifts the chatter above
		// the object's top.
		_shiftY += _container.height;
		
		chatter_text_container.addChild(_container,true);
		_container.x = -_container.width/2;
		_container.y = 0.05f;
		
		GFXSprite _pointer = Assets.getGenericGfx("speechbox_tile_pointer");
		_shiftY += _pointer.height;
		
		chatter_text_container.addChild(_pointer,true);
		_pointer.x = 0;
		_pointer.y = 0.05f	-_container.height;


		Vector3 _chatter_pos = _gobject.gameObject.transform.position;
		_chatter_pos.x = _gobject.gameObject.transform.position.x+ _shiftX;
		_chatter_pos.y = _gobject.gameObject.transform.position.y+ _gobject.height + _shiftY/2;
		
		chatter_text_container.addChild(chatter_text,true);
		
		
		chatter_text_container.gameObject.transform.position = _chatter_pos;
		
		
		layer_ui.addChild(chatter_text_container,true);
		chatter_text_container.alpha = 0;
		
		// Runs every frame of each phase to follow the moving object. It stops following once the
		// object leaves the stage.
		TweenCallback update = ()=>{
			if(!_gobject.stage)
				return;

            _chatter_pos = _gobject.gameObject.transform.position;
            _chatter_pos.x = _gobject.gameObject.transform.position.x + _shiftX;
            _chatter_pos.y = _gobject.gameObject.transform.position.y + _gobject.height + _shiftY/2;
			
			chatter_text_container.addChild(chatter_text,true);
			
			
			chatter_text_container.gameObject.transform.position = _chatter_pos;
			
			if(chatter_text_container == null || !chatter_text_container.gameObject.activeInHierarchy)
				return;
			
			
		};
		
		DOTween.To(()=>{return chatter_text_container.alpha;},(float x)=>{chatter_text_container.alpha = x;},1,1).OnUpdate(update).OnComplete(delegate(){
			// The showing_chatter checks let hideChatter, which destroys the container, cut the
			// remaining phases short.
			if(!showing_chatter || chatter_text_container == null || !chatter_text_container.gameObject.activeInHierarchy)
				return;
            
            // _text.Length/20 is integer division, so 39 characters hold for 0.5 + 1 = 1.5s.
            DOTween.Sequence().SetDelay(.5f+_text.Length/20)
                    .OnUpdate(update)
                    .SetId(chatter_text_container).
                        OnComplete(delegate ()
                        {
                            if (!showing_chatter || chatter_text_container == null)
                                return;
                            DOTween.To(() => { return chatter_text_container.alpha; }, (float x) => { chatter_text_container.alpha = x; }, 0, 1)
                                    .SetEase(Ease.Linear)
                                    .OnUpdate(update)
                                    .OnComplete(delegate ()
                                    {

                                        if (chatter_text_container != null && chatter_text_container.parent != null)
                                            chatter_text_container.destroy();
                                        chatter_text_container = null;

                                        // Cleared only after the fade-out, so tryNextChatter waits
                                        // for the whole lifecycle.
                                        showing_chatter = false;
                                    }).
                                    SetId(chatter_text_container);
                        }).Play();

		}).SetId(chatter_text_container);
	}
	
	public void hideChatter()
	{
		if(!showing_chatter)
			return;
		
		
		chatter_text_container.destroy() ;
		chatter_text_container = null;
		showing_chatter = false;
	}
	
	public void queueChatter(DORLERIO_GameObject _gobject,string _text,int _shiftX = 0,int _shiftY = 0)
	{
		Chatter _chatter = new Chatter(_gobject,_text,_shiftX,_shiftY);
		queuedChatter.Add(_chatter);
	}
	
	
	public Tween skipTimer(float duration)
	{
		return skipTween(null, duration, null, null, 0, false);
	}
	
	/// <summary>
	/// Completes every skippable tween to its end state, then closes whichever screens are waiting
	/// for a skip.
	/// </summary>
	public void handleSkip()
	{
		// Copied and cleared before the kill, so completion callbacks run by Kill(…, true) can
		// change skipTargets without breaking the loop.
		List<GFXObject> _copy = new List<GFXObject>(skipTargets);
		skipTargets.Clear();
		foreach(GFXObject _target in _copy) DOTween.Kill(_target, true);
		
		
		
		if(cut_scene_waiting_for_skip)
		{
			Sounds.play("Skip");
			// Each flag is cleared before its hide call, so a handleSkip started from the callback
			// cannot hide the same screen twice.
			cut_scene_waiting_for_skip = false;
			hideCutScene(cut_scene_skip_animation_done);
		}
		
		if(boost_is_waiting_for_skip)
		{
			boost_is_waiting_for_skip = false;
			
			hideBoostInfo(boost_skip_animation_done);
			boost_skip_animation_done = null;
		}
		
		if(trophy_is_waiting_for_skip)
		{
			trophy_is_waiting_for_skip = false;
			hideTrophyInfo(trophy_skip_animation_done);
		}
		
		if(dialog_waiting_for_skip)
		{
			Sounds.play("Skip");
			dialog_waiting_for_skip = false;
			hideDialog(dialog_skip_animation_done);
		}
		
		if(dark_house_waiting_for_skip)
		{
			Sounds.play("Skip");
			dark_house_waiting_for_skip = false;
			// dark_house_skip_animation_done must be non-null here, or Invoke throws.
			hideDarkHouse(dark_house_skip_animation_done.Invoke);
		}
		
		if(_timed_scoring_waiting_for_skip)
		{
			_timed_scoring_waiting_for_skip = false;
			hideTimedScoring(timed_scoring_done);
		}
	}

	
	private GFXSprite createWhiteLayer(uint _color=0xffffff)
	{
		GFXSprite ret = GFXSprite.GetGFXSprite("UI White Layer");
		
		GFXBitmap white = GFXBitmap.GetGFXBitmap(_color);
		Main.game.adaptBigLayer(white, true, false);
		
		ret.addChild(white, true);
		// Placed one height down from the origin, matching the negative-y-is-down layout.
		white.y = -white.height;
		
		return ret;
	}

	public int getRescueTextColor()
	{
		return game.rescuedEnoughKids(0) ? ENERGY_TEXT_COLOR : 12395042;
	}

	public void kidRescuedAnimation()
	{
		if(playing_win_animation)
		{
			//already playing win animation
			return;
		}
		
		
		//===============================
		//  WIN 1
		//===============================
		if(game.rescuedEnoughKids(0) && !game.rescuedEnoughKids(-1))
		{
				Game_UI.Conditional shouldPlayRescuedHalfKidsDialog = () => {
					if(Main.current_year != 1)
					{
						return false;
					}
					
					if(game.creachedGoal())
					{
						return false;
					}

					return true;
				};
                
                playing_win_animation = true;
                // waiting_important_animation is raised once here and lowered exactly once in the
                // callback, on both paths.
                bool _rescued_half_kids_dialog = shouldPlayRescuedHalfKidsDialog();
                if (_rescued_half_kids_dialog)
                    game.waiting_important_animation++;
                
				ui_score_gfx.playAnimation("win", 1, 0, 0, () =>
                {
					ui_score_gfx.playAnimation("win_idle");
					playing_win_animation = false;

                    if (_rescued_half_kids_dialog)
                    {
                        // Checked again because the year or goal may change during the win
                        // animation.
                        if (shouldPlayRescuedHalfKidsDialog())
                        {
                            DORLERIO_GameObject _aux_mayor_object = new DORLERIO_GameObject("mayor");
                            _aux_mayor_object.game = game;
                            _aux_mayor_object.board = board;



                            game.the_ui.showDialog(Assets.translate("rescued_half_kids_dialog"), _aux_mayor_object, null, null, () =>
                            {
                                game.game_controls.resetKeyboardBuffer(false);
                                _aux_mayor_object.destroy();

                                game.waiting_important_animation--;
                            });
                        }
                        else
                        {
                            game.waiting_important_animation--;
                        }
                    }
				});
			
		}
		else
		{
			ui_score_gfx.playAnimation("happy", 1, 0, 0, ()=>{
                if (game.rescuedEnoughKids(0))
                {
                    ui_score_gfx.playAnimation("win_idle");
                }
                else
                    ui_score_gfx.playAnimation("idle");
				
			});
		}
		
		ui_rescue_text.textColor = (uint)getRescueTextColor();
	}

	public void showOptionsMenuArrow()
	{
		ui_options_menu_arrow = Assets.getGenericGfx("ui_arrow_up");
		layer_ui.addChild(ui_options_menu_arrow, true);
		
		ui_options_menu_arrow.x = help_box.x-(ui_options_menu_arrow.width-help_box.width)/2;
		ui_options_menu_arrow.y = help_box.y;
		ui_options_menu_arrow.scaleY = -1;
		
		ui_options_menu_arrow.playAnimation("idle1");
	}

	public void hideEnergyImmediately()
	{
		ui_energy_gfx.visible = false;
		ui_energy_text.visible = false;
	}

	public void showEnergyFadein()
	{
		if(ui_energy_gfx.visible)
			return;
		ui_energy_text.alpha = 0;
		ui_energy_gfx.visible = true;
		ui_energy_text.visible = true;

		DOTween.To(()=>{return ui_energy_text.alpha;},(float x)=>{ui_energy_text.alpha = x;},1,1).
			SetEase(Ease.InOutCubic).
			SetId(ui_energy_text);

	}
	
	public void flashEnergyArrow(float _timeShown = 4)
	{
		if(hasFlashedEnergyArrow)
			return;
		hasFlashedEnergyArrow = true;
		
		GenericAnimationSprite energy_arrow = Assets.getGenericGfx("ui_arrow_up");
		layer_ui.addChild(energy_arrow, true);
		
		energy_arrow.x = ui_energy_gfx.x+ui_energy_text.x-energy_arrow.width/2+25;
		energy_arrow.y = ui_energy_gfx.y+ui_energy_text.y+ui_energy_text.height;
		
		energy_arrow.playAnimation("idle1");

		float _timeToFadeIn = .5f;

		// The arrow stays for _timeShown seconds, fades to 0 over 0.5s, then is removed from
		// layer_ui.
		DOTween.To(()=>{return energy_arrow.alpha;},(float x)=>{energy_arrow.alpha = x;},0,_timeToFadeIn).
			SetEase(Ease.InOutCubic).SetDelay(_timeShown).
			SetId(energy_arrow).
			OnComplete(()=>{
			if(layer_ui != null)
				layer_ui.removeChild(energy_arrow,true);
		});
	}
	
	/// <summary>
	/// First in, first out. Nothing is shown while a chatter is still showing.
	/// </summary>
	private void tryNextChatter()
	{
		if(queuedChatter.Count > 0 && !showing_chatter)
		{
			Chatter currentChatter = queuedChatter[0];
			queuedChatter.RemoveAt(0);
			
			
			
			showChatter(currentChatter.gobject,currentChatter.text,currentChatter.shiftX,currentChatter.shiftY);
		}
	}
	
	public void clearQueuedChatter()
	{
		queuedChatter.Clear();
	}
	
	public string getCustomRoomName(int _room_x,int _room_y)
	{
		// Custom rooms are keyed by Point.ToString and only used in "normal" mode. The method
		// returns null otherwise.
		string str = new Point(_room_x, _room_y).ToString();
		if(game.game_mode =="normal" && game.world.placedCustomRooms.HasField(str))
		{
			string ret =game.world.placedCustomRooms[str].str;
			return ret;
		}
		return null;
		
	}

}
