/*
 * Runs a medicine shop dialog. interact opens a white overlay with the hero and the doctor, a help
 * box of five options and the inventory. Each buy option goes to nextStep, which checks the price,
 * animates the resource out and one medicine in, and records the trade. stopInteracting closes all
 * three UI parts and clears the static interacting flag only after the overlay has finished
 * hiding.
 */
using UnityEngine;
using System.Collections.Generic;

public class Doctor : Behavior 
{
	/// <summary>
	/// Static, so it is shared by every Doctor; it stays true from the start of an interaction
	/// until the white overlay has hidden.
	/// </summary>
	public static bool interacting = false;
	
	public override void  init (DORLERIO_GameObject _gobject)
	{
		// Flips the sprite horizontally.
		_gobject.the_sprite.scaleX = -1f;
	} //init()
	
	private void  stopInteracting (DORLERIO_GameObject _gobject)
	{
		_gobject.game.the_ui.hideHelpBox();
		_gobject.game.the_ui.hideInventory();
		_gobject.game.the_ui.hideWhite(delegate(){interacting = false;});
	} //stopInteracting()
	
	public override void  interact (DORLERIO_GameObject _gobject)
	{
		// Expects an NPC behavior on the same object; if that NPC will hold its conversation
		// first, the shop does not open.
		if((_gobject.getBehaviourOfType("NPC") as NPC).willDoConversationBeforeGifting()){
			return;
		}
		
		interacting = true;
		_gobject.game.the_ui.showWhite(0xffffff);
		_gobject.game.the_ui.addWhiteObject(_gobject.game.hero);
		_gobject.game.the_ui.addWhiteObject(_gobject);
		
		Rect _bounds = _gobject.getBounds(Main.layer_game);
		
		JSONObject _prices = Assets.getConfig("medicine_price");
		List<JSONObject> _prices_list = _prices.list;
		List<List<string>> _replacements = new List<List<string>>();
		// Each price becomes a one-item replacement list for its option label; labels take prices
		// by position 0 to 3, so the config needs at least four entries.
		foreach(JSONObject _price in _prices_list){
			List<string> _replacement = new List<string>{_price.n.ToString()};
			_replacements.Add(_replacement);
		}
		
		
		List<DialogOption> _options = new List<DialogOption>();
		_options.Add(new DialogOption(Assets.translate("doctor_no_thanks"),delegate(){
			stopInteracting(_gobject);
		}));
		
		_options.Add(new DialogOption(Assets.translate("doctor_buy_copper",_replacements[0]),delegate(){
			nextStep("copper",_gobject,_bounds);
		}));
		
		_options.Add(new DialogOption(Assets.translate("doctor_buy_rice",_replacements[1]),delegate(){
			nextStep("rice",_gobject,_bounds);
		}));
		
		_options.Add(new DialogOption(Assets.translate("doctor_buy_berry",_replacements[2]),delegate(){
			nextStep("berry",_gobject,_bounds);
		}));
		
		_options.Add(new DialogOption(Assets.translate("doctor_buy_rabbit",_replacements[3]),delegate(){
			nextStep("rabbit",_gobject,_bounds);
		}));
		
		string _dialog = Assets.translate("doctor_text");
		
		_gobject.game.the_ui.showHelpBox(_dialog,_gobject.transform.position.x,_gobject.transform.position.y,_options,50,"Doctor",delegate(){
			stopInteracting(_gobject);
		});
		
		_gobject.game.the_ui.showInventory();
		
	} //interact()
	
	private void  nextStep (string _resource_type,DORLERIO_GameObject _gobject,Rect _bounds)
	{
		Sounds.playIfExists("Give_"+_resource_type,"Give_generic");
		_gobject.game.the_ui.hideHelpBox();
		
		// Here the price is taken at the resource's position in DORLERIOResources.resource_types,
		// not at the option's label position.
		if(Main.resources.getResource(_resource_type) < Funcs.JSONToInt(Assets.getConfig("medicine_price")[DORLERIOResources.resource_types.IndexOf(_resource_type)])){
			_gobject.game.the_ui.showGiftCutScene(Assets.translate("doctor_not_enough"),_gobject,"talk",delegate(){
				_gobject.game.the_ui.hideInventory();
				stopInteracting(_gobject);
			});
			return;
		}
		
		int _num_medicine = 1;
		
		// The negative amount floats the price out to the doctor; its completion callback floats
		// in the medicine and then shows the gift cut scene, which closes the shop.
		_gobject.game.the_ui.floatInventoryItemToPos(_resource_type,-Funcs.JSONToInt(Assets.getConfig("medicine_price")[DORLERIOResources.resource_types.IndexOf(_resource_type)]),_gobject.transform.position.x,_gobject.transform.position.y,delegate(){
			_gobject.game.the_ui.floatInventoryItemFromPos("medicine",_num_medicine,_gobject.transform.position.x,_gobject.transform.position.y,delegate(){
				
				_gobject.game.the_ui.hideInventory();
				_gobject.game.the_ui.showGiftCutScene(Assets.translate("doctor_gifts_medicine"),_gobject,"talk",delegate(){
					stopInteracting(_gobject);
				});
			});
		});	
		
		// Tracking runs at once, before the animations finish.
		Main.scribing.trackGiftGiven(_gobject.type,_resource_type,Funcs.JSONToInt(Assets.getConfig("medicine_price")[DORLERIOResources.resource_types.IndexOf(_resource_type)]),0);
		Main.scribing.trackGiftReceived(_gobject.type,"resource","medicine",_num_medicine);
	} //nextStep()
}
