/*
 * Game UI helpers that show room-entry hints, run the one-time dialog that unlocks the book of
 * secrets in the honey_trainer room, and open the newsletter help box. Hints go through
 * game.the_ui.hint and stay open for the time in the room_hint_open_seconds config.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class Game_UI : GFXSprite
{
	/// <summary>
	/// Returns true only when the room has a custom name and a translation exists for
	/// custom_room_hint_&lt;name&gt;; otherwise nothing is shown, so the caller can fall back to
	/// another hint.
	/// </summary>
	public bool showCustomRoomHint(int _room_x, int _room_y)
	{
		string name = getCustomRoomName(_room_x, _room_y);

		if (name != null)
		{
			string key = "custom_room_hint_" + name;

			if (Assets.isTranslateText(key))
			{
				game.the_ui.hint(Assets.translate(key), game.hero, Funcs.JSONToInt(Assets.getConfig("room_hint_open_seconds")));
				return true;
			}
		}

		return false;
	}

	public void showPersistedObjectsHint()
	{
		DORLERIO_GameObject case_ = null;
		// Keeps the object on a tile with the highest age; the comparison is strict, so ties keep
		// the first one found in objects_list.
		foreach (DORLERIO_GameObject obj in Main.game.board.objects_list)
		{
			if (obj.tile != null && obj.getDetail("age"))
			{
				if (case_ == null || obj.getDetail("age").i > case_.getDetail("age").i)
				{
					case_ = obj;
				}
			}
		}

		if (case_ == null)
		{
			return;
		}

		if (Assets.objectTextGetConfig().HasField(case_.type) && Assets.objectTextGetConfig()[case_.type].HasField("name"))
		{
			string name = Assets.objectTextGetConfig()[case_.type]["name"].str;

			string key = "old_object_enter_room_hint_plural";

			// An age of exactly 1 picks the singular text; any other age, including 0, uses the
			// plural key.
			if (case_.getDetail("age").i == 1)
			{
				key = "old_object_enter_room_hint_singular";
			}

			string text = Assets.translate(key, new List<string> { name, case_.getDetail("age").i.ToString() });

			game.the_ui.hint(text, game.hero, Funcs.JSONToInt(Assets.getConfig("room_hint_open_seconds")));
		}
	}

	public void testIfShouldGetBookOfSecretsOnThisCustomRoom(int _room_x, int _room_y)
	{
		// Runs at most once: both the later-year branch and the dialog callback set the discovered
		// flag.
		if (Main.book_of_secrets_discovered) { return; }

		// Check if user is really old
		if (Main.current_year > 0)
		{
			// Later years mark the book as discovered without showing the teaching dialog.
			Main.book_of_secrets_discovered = true;
			return;
		}

		string name = getCustomRoomName(_room_x, _room_y);

		if (string.IsNullOrEmpty(name) == false && name == "honey_trainer")
		{
			DORLERIO_GameObject honey_fanatic_npc = board.findObjectOfType("parent");
			if (honey_fanatic_npc != null)
			{
				game.the_ui.removeHint();

				int _item_index = 0;

				// Stays true until the dialog callback runs, which clears it, adds big_food1 only
				// if it is missing, and points the arrow at the options button.
				NPC.interacting = true;
				GameUICallback callback = delegate ()
				{
					NPC.interacting = false;

					Main.book_of_secrets_discovered = true;

					if (!Main.book_of_secrets.hasRecipe("big_food1"))
					{
						string recipe_name = "big_food1";
						JSONObject _recipe = Assets.all_recipes[recipe_name];
						Main.book_of_secrets.addRecipe(_recipe["object"].str, recipe_name, null, true);
					}

					updateBookOfSecretsButton();

					Main.teaching_book_of_secrets = true;
					// The formula reduces to -getScaleX() and 0.7 * getScaleY(), so the arrow
					// offset follows the screen scale.
					showOptionsButtonArrow((int)(-100f * Main.getScaleX() / 100f), (int)(70f * Main.getScaleY() / 100f));
				};

				showDialog(Assets.translate("book_of_secrets_teaching"), honey_fanatic_npc, null, null, callback, null, _item_index, 18);
			}
		}
	}

	public delegate void GameUICallback();
	public delegate bool Conditional();
	public delegate void NextTextCallback();
	public delegate void CallbackCallback(GameUICallback c);

	public delegate float getter();
	public delegate void setter(float f);

	public void hideNewsletterDialog()
	{
		hideHelpBox(null, true);
	}

	public void showNewsletterDialog()
	{
		List<DialogOption> _options = new List<DialogOption>();
		_options.Add(new DialogOption(Assets.translate("newsletter_close"), delegate { hideNewsletterDialog(); }));
		// Both the close option and the final callback hide the box.
		showHelpBox(Assets.translate("newsletter_text"), -1, -1, _options, DORLERIO_GameObject.LAUNCHED_TO_NEXT_ROOM, null, delegate { hideNewsletterDialog(); });
	}

	public override void dispose ()
	{
		base.dispose();
	}
}
