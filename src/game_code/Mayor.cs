/*
 * Runs the mayor's end-of-year conversation and the short tutorial and reward talks around it. In
 * a normal run, `interact` first records the year's stats. It then builds a deferred `next`
 * closure that shows the result dialog and grants a copper or rice reward scaled by the share of
 * objects saved. Timed mode, the disaster count or leaderboard cut scenes decide whether and when
 * `next` runs. On the menu screen it instead hands out milestone boosts for years 1, 5 and 10, or
 * unlocks hard mode. The static `interacting` flag and `Main.talk_to_mayor` are set or checked at
 * the start and cleared at the end of each path, so the mayor is not re-entered mid-conversation.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class Mayor : Behavior {
	/// <summary>
	/// Set at the start of an interaction and cleared when a conversation path finishes; callers
	/// can read it to know the mayor is busy.
	/// </summary>
	public static bool interacting = false;
	/// <summary>
	/// Stops the teleport tutorial's conclusion dialog from being started twice while the first one
	/// is still open.
	/// </summary>
	private static bool is_congrats_in_progress = false;
	//-------------------------------------
	public Mayor() {}
	//-------------------------------------
	//-------------------------------------
	public override void init(DORLERIO_GameObject _gobject)
	{
	}
	//-------------------------------------
	public override void interact(DORLERIO_GameObject _gobject)
	{
		// Nothing happens unless the game has flagged the mayor as having something to say.
		if (!Main.talk_to_mayor) {
			return;
		}
		// The mayor will not start while another NPC conversation is running.
		if (NPC.interacting) {
			return;
		}
		interacting = true;
		// The teleport tutorial takes over only in normal mode, in room (0,0), until its state
		// reaches 3.
		if (
			 Main.game.game_mode == "normal"
		&&
			Main.game.room_x == 0
		&&
			Main.game.room_y == 0
		&&
			Main.teleport_teach_state < 3
		) {
			teachTeleportStep(_gobject);
			return;
		}
		// only count stats when not on title screen
		if (Main.game.game_mode != "menu") {
			Main.scribing.setEnergyRemaining((int)_gobject.game.hero.energy);
			if (!Main.timed_mode) {
				// Carryover is floored, e.g. a multiplier of 0.5 and 37 energy give floor(18.5) =
				// 18.
				Main.extra_energy_for_next_year = (int) Mathf.Floor(Assets.getConfig("energy_carryover_multiplier").f * _gobject.game.hero.energy);
				Main.scribing.setExtraEnergyForNextYear(Main.extra_energy_for_next_year);
				Main.scribing.trackYearEnd(Main.objects_rescued);
			}
			List<string> mayor_relations = new List<string>();
			List<JSONObject> mayor_relations_json = Assets.translator.getElement("mayor_relations").list;
			foreach (JSONObject mayor_relation_json in mayor_relations_json) {
				mayor_relations.Add(mayor_relation_json.str);
			}
			// Picks one relation phrase at random; it fills the placeholder in the saved-pool
			// dialogs built later.
			string relation = mayor_relations[(int)(Random.value * mayor_relations.Count)];

			// Captured before the closure so the dialog choice and the reward scaling use the same
			// value.
			float _percent_saved = Main.percentSaved();
			// Deferred so it can run directly, after a first disaster, or after the leaderboard
			// cut scenes finish.
			Game_UI.GameUICallback next = delegate() {
				string text;
				// Below 0.5 saved gives the warning with the count still missing, e.g. 10 to
				// rescue and 4 rescued gives "6"; from 0.5 up to 1 uses the partial pool; 1 or
				// more uses the full pool.
				if(_percent_saved < 0.5f) {
					text = Assets.translate("mayor_disaster_dialogue_warning", new List<string>() {
						((int)(Main.objects_to_rescue - Main.objects_rescued)).ToString()
					});
				} else if(_percent_saved < 1f) {
					text = Assets.translator.translatePool("mayor_saved<100%pool", new List<string>() { relation });
				} else {
					text = Assets.translator.translatePool("mayor_saved100%pool", new List<string>() { relation });
				}

				// The training flag is set every time from year 1 on, but the log line appears
				// only on the first change.
				if(Main.current_year >= 1) {
					if(!Main.training_complete) {
						Main.log("Training complete");
					}
					Main.training_complete = true;
				}

				// grant a special reward
				//===============================
				List<string> special_reward_types = new List<string>() {
					"copper",
					"rice"
				};
				// Both reward tables line up by index with special_reward_types, so index 0 is
				// copper and index 1 is rice.
				List<JSONObject> rewards_easy_mode_json = Assets.getConfig("income_easy_mission").list;
				List<int> rewards_easy_mode = new List<int>();
				foreach (JSONObject reward_json in rewards_easy_mode_json) {
					rewards_easy_mode.Add(Funcs.JSONToInt(reward_json));
				}

				List<JSONObject> rewards_hard_mode_json = Assets.getConfig("income_hard_mission").list;
				List<int> rewards_hard_mode = new List<int>();
				foreach (JSONObject reward_json in rewards_hard_mode_json) {
					rewards_hard_mode.Add(Funcs.JSONToInt(reward_json));
				}
				string _reward_type = null;
				int _reward_amount = 0;
				int max_attempts_to_make_a_reward = 50;
				Main.game.recordPersistingObjects();
				// Tries up to 50 random types until applyBoosts returns a positive amount; e.g. an
				// easy-mode entry of 20 with 0.75 saved passes 15 into applyBoosts. If every
				// attempt yields 0, the inventory animation below is skipped.
				while(max_attempts_to_make_a_reward-- > 0) {
					int idx = (int)(Random.value * (special_reward_types.Count));
					_reward_type = special_reward_types[idx];
					// Any difficulty string other than these two logs an error and leaves the
					// amount from the previous attempt.
					if (Assets.GetDifficultyString() == "version1")
					{	
						_reward_amount = Main.resources.applyBoosts(_reward_type, (int)(rewards_easy_mode[idx] * _percent_saved));
					}
					else
					if (Assets.GetDifficultyString() == "version2")
					{
						_reward_amount = Main.resources.applyBoosts(_reward_type, (int)(rewards_hard_mode[idx] * _percent_saved));
					}
					else
					{
						Main.error("shouldn't come here");
					}
					if(_reward_amount > 0) {
						break;
					}
				}
				// done granting a special reward
				//=====================

				// fade out
				_gobject.game.the_ui.showWhite();
				// The hero and the mayor are registered with the white overlay shown just above.
				_gobject.game.the_ui.addWhiteObject(_gobject.game.hero);
				_gobject.game.the_ui.addWhiteObject(_gobject);
				// When the dialog closes with a reward, the inventory opens, waits 0.4s, floats
				// the item from the mayor's position, waits 1s, then hides. Without a reward it
				// goes straight to the final two steps: recompute forceUnlockHardMode, then start
				// the exit walk.
				_gobject.game.the_ui.showDialog(text, _gobject, null, new List<DialogOption>(), delegate() {
					if (_reward_amount > 0) {
						Main.game.the_ui.showInventory(delegate() {
							Sequence _showInventorySequence = DOTween.Sequence().SetDelay(0.4f)
							.OnComplete(delegate() {
								Main.game.the_ui.floatInventoryItemFromPos(_reward_type, _reward_amount, _gobject.transform.position.x, _gobject.transform.position.y, delegate() {
									Sequence _hideInventorySequence = DOTween.Sequence().SetDelay(1f)
									.OnComplete(delegate() {
										Main.game.the_ui.hideInventory();
										Main.forceUnlockHardMode = Main.shouldUnlockHardMode();
										postForestConversation(_gobject);
									});
									_hideInventorySequence.Play();
								});
							});
							_showInventorySequence.Play();
						});
					}
					else
					{
						Main.forceUnlockHardMode = Main.shouldUnlockHardMode();
						postForestConversation(_gobject);
					}
				});
			};
			// Timed mode never calls next: scoring runs, the screen fades to color 0, the flags
			// are cleared and the game returns to town.
			if (Main.timed_mode) {
				Main.game.the_ui.doTimedScoring(delegate() {
					// fade to emptiness, no transition to hero's room
					Main.fadeToColor(0u, 0.025f, delegate() {
						interacting = false;
						Main.talk_to_mayor = false;
						Main.returnToTown(false);
					});
				});
			} else
			if (Mayor.isDisaster()) {
				// The second disaster kills the hero, with the flags cleared first; the first
				// disaster is tracked as one more chance and still runs next.
				Main.number_of_disasters++;
				Main.scribing.setNumDisasters(Main.number_of_disasters);
				if(Main.number_of_disasters >= 2) {
					interacting = false;
					Main.talk_to_mayor = false;
					Main.game.hero.dieNow("mayor");
				}
				else {
					Main.scribing.trackDisasterOneMoreChance();
					// grant a special reward
					next();
				}
			} else {
				// A winning year shows a leaderboard cut scene only if a new score exists outside
				// timed mode. In year 14 the career-end board is updated, and a second cut scene
				// shows only if that yields a score and the local user is authenticated.
				Main.scribing.trackYearWin(Main.objects_rescued);
				if(Main.scribing.new_leaderboard_score != null && !Main.timed_mode) {
					Main.game.the_ui.showCutScene(
						Assets.translate("leaderboard_notification", new List<string>() {
							Assets.translate(
								"leaderboard_name_" + Main.scribing.new_leaderboard_score
							)
						}),
						delegate() {
									if(Main.current_year == 14){
										Main.scribing.updateCareerEndLeaderboard();
										if(Main.scribing.new_leaderboard_score != null && UnityEngine.Social.localUser.authenticated){
											Main.game.the_ui.showCutScene(
												Assets.translate("leaderboard_notification", new List<string>() {
													Assets.translate(
														"leaderboard_name_" + Main.scribing.new_leaderboard_score
													)
												}),
												next,
												false
											);
										}
										else{
											next();
										}
									} else {
										next();
									}
								},
						false
					);
					// Cleared after the cut scene call, whose text is already built; the year-14
					// callback reads the field again after updateCareerEndLeaderboard.
					Main.scribing.new_leaderboard_score = null;
				} else {
					// grant a special reward
					next();
				}
			}
		} else {
			// Menu-screen reward: adds the boost if it is missing, shows the dialog, plays a
			// sound, floats the item to the hero and shows the boost info on a temporary object
			// that is destroyed afterwards. If hard mode is forced, the done-callback is handed to
			// unlockHardMode; otherwise the flags and overlay are cleared here before it runs.
			watchDel giveReward = delegate(string _text, string _reward, functionDoneDel _function_done) {
				if (!Main.boosts.hasBoost(_reward)) {
					Main.boosts.addBoostToRoom(_reward);
				}
				_gobject.game.the_ui.showWhite();
				_gobject.game.the_ui.addWhiteObject(_gobject.game.hero);
				_gobject.game.the_ui.addWhiteObject(_gobject);
				_gobject.game.the_ui.showDialog(_text, _gobject, null, null, delegate() {
					Sounds.play("Eat_Generic", false, 0f, 1f, true, null);
					_gobject.game.the_ui.floatItemToHero(_reward, _gobject.gameObject.transform.position.x, _gobject.gameObject.transform.position.y, delegate() {
						DORLERIO_GameObject _reward_game_object = new DORLERIO_GameObject(_reward);
						_gobject.game.the_ui.showBoostInfo(_reward_game_object, null, true, delegate() {
							_reward_game_object.destroy();
							if (Main.forceUnlockHardMode) {
								unlockHardMode(_gobject, _function_done);
							} else {
								interacting = false;
								Main.talk_to_mayor = false;
								_gobject.game.the_ui.hideWhite();
								Main.scribing.trackEarnSpecialReward(_reward);
								if (_function_done != null) {
									_function_done();
								}
							}
						}, true);
					});
				});
			};
			// In year 1 the starting trophies are added at once, without waiting for the key
			// dialog; the house itself unlocks only in the key's done-callback.
			if (Main.current_year == 1) {
				giveReward(Assets.translate("mayor_gives_key"), "boost_house_key", delegate() {
					_gobject.game.world.unlockHouse(_gobject);
				});
				foreach (JSONObject trophy_json in Assets.getConfig("starting_trophies").list) {
					if (!Main.trophies.hasTrophy(trophy_json.str)) {
						Main.trophies.addTrophyToRoom(trophy_json.str);
					}
				}
			} else if (Main.current_year == 5) {
				giveReward(Assets.translate("mayor_silver_watch"), "boost_watch_silver", null);
			} else if (Main.current_year == 10) {
				giveReward(Assets.translate("mayor_gold_watch"), "boost_watch_gold", null);
			} else if (Main.forceUnlockHardMode) {
				// The overlay is set up here because unlockHardMode does not show it itself.
				_gobject.game.the_ui.showWhite();
				_gobject.game.the_ui.addWhiteObject(_gobject.game.hero);
				_gobject.game.the_ui.addWhiteObject(_gobject);
				unlockHardMode(_gobject, null);
			} else {
				// No milestone and no unlock: only the flags are cleared, with no dialog.
				interacting = false;
				Main.talk_to_mayor = false;
			}
		}
	}

	public delegate void MayorDialogCallback();

	/// <summary>
	/// Chatter only appears after at least one disaster and never in timed mode.
	/// </summary>
	public static void maybeMutter(DORLERIO_GameObject _mayorObject) {
		if (
			Main.number_of_disasters == 0
		||
			Main.timed_mode
		) {
			return;
		}
		Main.game.the_ui.showChatter(
			_mayorObject,
			Assets.translator.translatePool("mayor_mutter_pool")
		);
	}
	
	static public bool isDisaster()
	{
		// Disaster means under half rescued, e.g. 3 of 7 ≈ 0.43. With zero to rescue, the float
		// division gives NaN or infinity, so the result is false.
		return((float)Main.objects_rescued / (float)Main.objects_to_rescue < 0.5f);
	}

	static public void showExitRoomDialog(DORLERIO_GameObject _obj, Board _board, MayorDialogCallback _yes_callback) {
		// Rescued objects are kept first so isDisaster sees the current count.
		Main.keepObjectsRescued();
		bool regular_dialog = !isDisaster();

		string askQuitGameText = regular_dialog ? Assets.translate("ask_quit_game") :
			Assets.translate("ask_quit_game_disaster");
		string noQuitGameText = regular_dialog ? Assets.translate("quit_game_no") :
			Assets.translate("quit_game_no_disaster");
		string yesQuitGameText = regular_dialog ? Assets.translate("quit_game_yes") :
			Assets.translate("quit_game_yes_disaster");
		if(Main.timed_mode) {
			askQuitGameText = Assets.translate("timed_ask_quit_game");
			noQuitGameText = Assets.translate("timed_quit_game_no");
			yesQuitGameText = Assets.translate("timed_quit_game_yes");
		}
		List<DialogOption> options = new List<DialogOption>() {
			new DialogOption(
				noQuitGameText,
				delegate() {
					Main.game.the_ui.hideHelpBox();
				}
			),
			new DialogOption(
				yesQuitGameText,
				delegate() {
					Main.game.the_ui.hideHelpBox();
					_yes_callback();
				}
			)
		};
		// In timed mode the options are swapped, so the yes option comes first; both options close
		// the help box, and only yes invokes the callback.
		if(Main.timed_mode) {
			DialogOption temp = options[0];
			options[0] = options[1];
			options[1] = temp;
		}
		Main.game.the_ui.showHelpBox(
			askQuitGameText,
			_obj.gameObject.transform.position.x,
			_obj.gameObject.transform.position.y,
			options,
			100
		);
	}

	//-------------------------------------

	//-------------------------------------
	delegate void watchDel(string _text, string _reward, functionDoneDel _function_done = null);
	delegate void functionDoneDel();

	/// <summary>
	/// State 0 shows the intro; after it closes, state becomes 1, movement input is blocked, and
	/// the options button is highlighted with an arrow. State 2 unblocks movement and shows the
	/// conclusion; after it closes, state becomes 3. Both paths clear the flags and the overlay in
	/// their callbacks.
	/// </summary>
	public void teachTeleportStep(DORLERIO_GameObject _mayorObject)
	{
		Game _game = _mayorObject.game;
		_game.the_ui.showWhite();
		_game.the_ui.addWhiteObject(_game.hero);
		_game.the_ui.addWhiteObject(_mayorObject);

		string text;
		if(Main.teleport_teach_state == 0)
		{
			is_congrats_in_progress = false;
			text = Assets.translate("tutorial_teleport_teach_intro");
			_game.the_ui.showDialog(text, _mayorObject, null, new List<DialogOption>(), delegate() {
				Main.teleport_teach_state = 1;
				_game.game_controls.ignore_movement_input = true;
				_game.the_ui.setHighlightGlow(_game.the_ui.ui_options_gfx);
				_game.the_ui.showOptionsButtonArrow(0, 0);
				Mayor.interacting = false;
				Main.talk_to_mayor = false;
				_game.the_ui.hideWhite();
			});
		}

		if(Main.teleport_teach_state == 2 && !is_congrats_in_progress)
		{
			is_congrats_in_progress = true;
			_game.game_controls.ignore_movement_input = false;
			text = Assets.translate("tutorial_teleport_teach_conclusion");
			_game.the_ui.showDialog(text, _mayorObject, null, new List<DialogOption>(), delegate() {
				Main.teleport_teach_state = 3;
				is_congrats_in_progress = false;
				Mayor.interacting = false;
				Main.talk_to_mayor = false;
				_game.the_ui.hideWhite();
			});
		}
	}

	/// <summary>
	/// After the overlay hides, the mayor is flagged to talk again when hard mode should unlock or
	/// in years 0, 4 or 9, and saving is disabled. The mayor then walks three cells left at 1.2×
	/// speed, and the hero follows to leave.
	/// </summary>
	private void postForestConversation(DORLERIO_GameObject _gobject) {
		_gobject.game.the_ui.hideWhite(
			delegate () {
				interacting = false;
				// mayor wants to talk to you about beating the forest
				if(Main.shouldUnlockHardMode() || Main.current_year == 0 || Main.current_year == 4 || Main.current_year == 9) {
					Main.talk_to_mayor = true;
				}
				Main.dont_save = true;

				// The mayor's row is read before he moves; the hero first steps vertically onto
				// that row if needed, then walks three cells left to leave.
				int _mayor_y = _gobject.tile.cell_y;
				DORLERIO_GameObject.AnimationDoneDelegate lastHeroSteps = delegate() {
					_gobject.game.hero.walkHorizontalToLeave(_gobject.game.hero.tile.cell_x - 3, -1);
				};

				_gobject.moveTo(_gobject.tile.cell_x - 3, _gobject.tile.cell_y, _gobject.game.generic_speed * 1.2f, delegate () {
					if (_gobject.game.hero.tile.cell_y != _mayor_y) {
						_gobject.game.hero.the_ani_sprite.playAnimation("walk");
						// walk step toward mayor
						_gobject.game.hero.moveTo(
							_gobject.game.hero.tile.cell_x,
							_mayor_y,
							_gobject.game.generic_speed,
							lastHeroSteps,
							_gobject.game.pa_important
						);
					}
					else
					{
						// perform last walk step to exit
						lastHeroSteps();
					}

				}, _gobject.game.pa_important);
			}
		);
	}
	//-------------------------------------
	public override void loop(DORLERIO_GameObject _gobject) {}
	//-------------------------------------
	public override void update(DORLERIO_GameObject _gobject) {}
	
	/// <summary>
	/// Expects the caller to have shown the white overlay. After the dialog, it adds the unlock
	/// boost if missing and unblocks the deep-forest door only if the object at its fixed cell has
	/// that type. It then clears the flags and the overlay and runs the callback.
	/// </summary>
	private void unlockHardMode(DORLERIO_GameObject _gobject, functionDoneDel _function_done = null) {
		string text = Assets.translate("boost_unlock_hard_dialog");
		_gobject.game.the_ui.showDialog(text, _gobject, null, new List<DialogOption>(), delegate () {
			if (!Main.boosts.hasBoost("boost_unlock_hard")) {
				Main.boosts.addBoostToRoom("boost_unlock_hard");
			}
			DORLERIO_GameObject forest_door = _gobject.game.hero.board.getObjectAt(World.DOOR_DEEPFOREST_X, World.DOOR_DEEPFOREST_Y);
			if (forest_door != null && forest_door.type == "door_deepforest") {
				_gobject.game.world.unblockDeepForest(forest_door);
			}
			interacting = false;
			Main.talk_to_mayor = false;
			_gobject.game.the_ui.hideWhite();

			if (_function_done != null) {
				_function_done();
			}
		});
	}
}
