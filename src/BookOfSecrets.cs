/*
 * Keeps the player's discovered object types and crafting recipes, with their "new" markers, and
 * draws them as a paged book over the game. enterBook ranks discovered objects against the current
 * board in createSortedObjectsList and then builds the overview page in createMenu. Choosing an
 * entry rebuilds the screen as a detail page for one object in itemInfo, and leaving that page
 * rebuilds the overview. Both views share menu_layer, options_menu, max_pages and the page fields,
 * so page turns and view switches call closeMenu first. addObject and addRecipe record
 * discoveries, serialize and deSerialize persist them, and update drives the HUD counter of unseen
 * entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds both the discovery data and the UI state of the book. A recipe name is kept both in
/// recipes and in the owning Secret's recipes list, which addRecipe fills together.
/// </summary>
public class BookOfSecrets {
    /// <summary>
    /// Object types whose "new" sticker is still shown. addObject adds to it, itemInfo removes a
    /// type once its page is opened, and numNewSecrets counts it for the HUD badge.
    /// </summary>
    List<string> new_objects = new List<string>();
	/// <summary>
	/// Display order for the overview pages; createSortedObjectsList rebuilds it and createMenu
	/// indexes it by page * 7 + slot.
	/// </summary>
	List<Secret> sorted_objects = new List<Secret>();
    /// <summary>
    /// Negative sentinels passed as the menu option to createMenu or itemInfo so that
    /// addPageButtons selects the close, back or next button on the rebuilt page rather than an
    /// index. Being far below zero, they cannot clash with a real option index.
    /// </summary>
    public const int FORCE_CLOSE_OPTION = -19997;
    public const int FORCE_BACK_PAGE_OPTION = -19998;
    public const int FORCE_NEXT_PAGE_OPTION = -19999;

	public const string teaching_recipe = "big_food1";
	/// <summary>
	/// When Main.teaching_book_of_secrets is set, createMenu opens this object's detail page at
	/// once and clears the flag.
	/// </summary>
	public const string teaching_object = "big_food";

	/// <summary>
	/// Every discovered object, each with the recipe names recorded for it. addObject inserts at
	/// the front, so the list runs newest first.
	/// </summary>
	List<Secret> objects = new List<Secret>();
    /// <summary>
    /// Parent for all book graphics. createMenu and itemInfo fetch a fresh sprite when the Unity
    /// object behind it has been destroyed, and closeMenu empties it.
    /// </summary>
    GFXSprite menu_layer = GFXSprite.GetGFXSprite("Secrets Menu Layer");
    /// <summary>
    /// Result object type mapped to {pieces on board, pieces required} for its best-matching known
    /// formula; createMenu shows it as "a / b" beside the object's name.
    /// </summary>
    Dictionary<string, int[]> board_parts;
    /// <summary>
    /// Known recipe name mapped to the percentage of its formula present on the board; itemInfo
    /// uses it to order an object's own recipes.
    /// </summary>
    Dictionary<string, int> board_formulas;
    /// <summary>
    /// Page count of whichever view was built last; nextPage and nextItemPage both check against
    /// it.
    /// </summary>
    int max_pages;

    /// <summary>
    /// Plays the opening sound, ranks the entries for the given board, then draws the requested
    /// overview page. The ranking must run first because createMenu reads sorted_objects, and
    /// itemInfo later reads board_formulas.
    /// </summary>
    public void enterBook(GFXSprite _layer, Game _game, int _page)
	{
		Sounds.play("Menu_open_bos");

		createSortedObjectsList(_game.board);
		createMenu(_layer, _game, _page);
	}

	//Calculate which objects are in the current level
	//First objects in the levels
	//Then all objects in the secrets
	//If new sprite show it first
	public void createSortedObjectsList(Board board)
	{
		sorted_objects.Clear();
		//Calculate which types of objects are present in the level
		_type_nums = new Dictionary<string, int>();
		// Counts board objects per type, e.g. three of type A and one of type B give {A:3, B:1}.
		// These counts decide which secrets count as present and how much of each formula the
		// board satisfies.
		foreach (DORLERIO_GameObject gob in board.objects_list) {
			if (_type_nums.ContainsKey(gob.type)) {
				_type_nums[gob.type]++;
			} else {
				_type_nums[gob.type] = 1;
			}
		}
		List<Secret> Objects_in_level = new List<Secret>();
		List<Secret> Extra_objects = new List<Secret>();
		// Splits the discovered objects into those with at least one instance on the board and the
		// rest. Both lists are then ordered by translated display name.
		for (int i = 0; i < objects.Count; i++) {
			if (_type_nums.ContainsKey(objects[i].type))
				Objects_in_level.Add(objects[i]);
			else {
				Extra_objects.Add(objects[i]);
			}
		}

		//Sort them by name, saving new ones for later
		Objects_in_level.Sort((x, y) => String.Compare(Assets.objectTextName(x.type), Assets.objectTextName(y.type)));
		Extra_objects.Sort((x, y) => String.Compare(Assets.objectTextName(x.type), Assets.objectTextName(y.type)));

		//Linked_objects has links between formula and total required, and match required
		Dictionary<Assets.FormulaList, int[]> linked_objects = new Dictionary<Assets.FormulaList, int[]>();
		// The check is by formula name, so a formula returned for several board types is entered
		// only once.
		List<string> linked_objects_names = new List<string>();
		foreach (string type in _type_nums.Keys) {
			//List which formulas are present
			List<Assets.FormulaList> formulas = Assets.getPossibleCraftingFormulas(type);
			foreach (Assets.FormulaList formulaList in formulas) {
				// Only formulas the player already knows, i.e. names present in recipes, are
				// scored.
				if (recipes.Contains(formulaList.formula_object["name"].str)
				    && linked_objects_names.IndexOf(formulaList.formula_object["name"].str) == -1) {
					linked_objects.Add(formulaList, new int[]{ 0, 0, 0});
					linked_objects_names.Add(formulaList.formula_object["name"].str);
				}
			}
		}
		//List how many required, there is and % of the formula that is in the level
		foreach (Assets.FormulaList formula in linked_objects.Keys) {

			// Slot 0 sums what the board supplies, capped at each ingredient's minimum, and slot 1
			// sums the minimums. Slot 2 is the resulting percentage from 0 to 100. Example: a
			// formula needing 2 of A and 3 of B, with 1 A and 5 B on the board, gives 1+3 = 4 of
			// 2+3 = 5, so 80.
			foreach (JSONObject formulaObject in formula.formula_object["formula"].list) {
				if (_type_nums.ContainsKey(formulaObject["type"].str)) {
					if (_type_nums[formulaObject["type"].str] >= Funcs.JSONToInt(formulaObject["min"])) {
						linked_objects[formula][0] += Funcs.JSONToInt(formulaObject["min"]);
						linked_objects[formula][1] += Funcs.JSONToInt(formulaObject["min"]);
						linked_objects[formula][2] = Convert.ToInt32((float)linked_objects[formula][0] / linked_objects[formula][1] * 100);
					} else {
						linked_objects[formula][0] += _type_nums[formulaObject["type"].str];
						linked_objects[formula][1] += Funcs.JSONToInt(formulaObject["min"]);
						linked_objects[formula][2] = Convert.ToInt32((float)linked_objects[formula][0] / linked_objects[formula][1] * 100);
					}
				} else {
					// An ingredient that is absent from the board adds nothing to slot 0 but still
					// raises the requirement in slot 1.
					linked_objects[formula][1] += Funcs.JSONToInt(formulaObject["min"]);
					linked_objects[formula][2] = Convert.ToInt32((float)linked_objects[formula][0] / linked_objects[formula][1] * 100);
				}
			}
		}
		//Sort by % of formula present
		List<Assets.FormulaList> sorted_linked_objects = new List<Assets.FormulaList>();
		// Builds sorted_linked_objects by insertion. Each formula is placed at index i when its
		// percentage is greater than entry i and at i+1 otherwise, taking the value from the last
		// entry compared. Meeting an equal percentage stops the scan and places the formula
		// directly after that entry.
		foreach (Assets.FormulaList key in linked_objects.Keys) {
			if (sorted_linked_objects.Count == 0) {
				sorted_linked_objects.Add(key);
			} else {
				int j = sorted_linked_objects.Count;
				for (int i = 0; i < sorted_linked_objects.Count; i++) {
					if (linked_objects[key][2] == linked_objects[sorted_linked_objects[i]][2]) {
						j = i + 1;
						break;
					}
					if (linked_objects[key][2] > linked_objects[sorted_linked_objects[i]][2]) {
						j = i;
					} else {
						j = i + 1;
					}
				}
				sorted_linked_objects.Insert(j, key);
			}
		}
		//Do not show if there are more than one formula and some crafting dependency
		List<string> resulting_objects_names = new List<string>();
		// Collects each distinct result object once, in the order built above.
		foreach (Assets.FormulaList formula in sorted_linked_objects) {
			if (!resulting_objects_names.Contains(formula.formula_object["object"].str)) {
				resulting_objects_names.Add(formula.formula_object["object"].str);
			}
		}
		//Mark the best for each object, store board_formulas for linked_objects
		board_formulas = new Dictionary<string, int>();
		// board_formulas keeps every known formula's percentage, including formulas pruned below
		// because they are not the best for their object.
		foreach (Assets.FormulaList formula in sorted_linked_objects) {
			board_formulas[formula.formula_object["name"].str] = linked_objects[formula][2];
		}
		// For each result object, only the formula with the highest percentage stays in
		// sorted_linked_objects. On a tie, the one met first stays.
		foreach (string dobject in resulting_objects_names) {
			List<Assets.FormulaList> repeated_formulas = new List<Assets.FormulaList>();
			Assets.FormulaList best_formula = null;
			foreach (Assets.FormulaList formula in sorted_linked_objects) {
				if (formula.formula_object["object"].str == dobject) {
					if (best_formula == null) {
						best_formula = formula;
					} else if (linked_objects[formula][2] > linked_objects[best_formula][2]) {
						repeated_formulas.Add(best_formula);
						best_formula = formula;
					} else {
						repeated_formulas.Add(formula);
					}
				}
			}
			foreach (Assets.FormulaList formula in repeated_formulas) {
				sorted_linked_objects.Remove(formula);
			}
		}

		//Show same data but shorter
		board_parts = new Dictionary<string, int[]>();
		// After pruning, each result object has one formula, so board_parts holds one entry per
		// object.
		foreach (Assets.FormulaList formula in sorted_linked_objects) {
			board_parts[formula.formula_object["object"].str] = new int[]{ linked_objects[formula][0], linked_objects[formula][1]};
		}
		//Add objects
		sorted_objects = new List<Secret>(Objects_in_level);
		//Add new obejcts
		foreach (string new_object in new_objects) {
			foreach (Secret current_object in objects) {
				if (current_object.type == new_object) {
					int pos = sorted_objects.IndexOf(current_object);
					if (pos != -1) {
						sorted_objects.RemoveAt(pos);
					}
					sorted_objects.Insert(0, current_object);
				}
			}
		}

		//Add sorted linked_objects. Not new ones
		List<string> already_added = new List<string>();
		// already_added holds the result objects of the surviving formulas that are not new, in
		// the order of sorted_linked_objects.
		foreach (Assets.FormulaList formula in sorted_linked_objects) {
			if (!already_added.Contains(formula.formula_object["object"].str) && !new_objects.Contains(formula.formula_object["object"].str)) {
				already_added.Add(formula.formula_object["object"].str);
			}
		}
		foreach (string ao in already_added) {
			foreach (Secret current_object in objects) {
				// Result objects that are on the board were already listed with Objects_in_level,
				// and new ones sit at the front, so only the others are appended here.
				if (current_object.type == ao && !_type_nums.ContainsKey(current_object.type)
				    && !new_objects.Contains(current_object.type)) {
					sorted_objects.Add(current_object);
				}
			}
		}
		//Add extra objects
		foreach (Secret extra_object in Extra_objects) {
			// The remaining discovered objects follow in name order. Result objects and new ones
			// are skipped because they were placed earlier.
			if (!already_added.Contains(extra_object.type) && !new_objects.Contains(extra_object.type))
				sorted_objects.Add(extra_object);
		}
	}

    /// <summary>
    /// Draws one overview page: the title, a discovered counter, up to seven entry slots, and the
    /// page and close buttons, then hands keyboard control to options_menu. _page is zero-based,
    /// and _menu_option is either an option index to reselect or a FORCE_* sentinel.
    /// </summary>
    public void createMenu(GFXSprite _layer, Game _game, int _page, int _menu_option = 0)
	{
		// Texture caching is switched on while the page is built and switched off at the end,
		// bracketing all sprite creation.
		Assets.cacheDisposableTextures(true);
		int objects_size = objects.Count;
		int recipes_size = recipes.Count;
		// The counter shows discovered objects plus known recipes over all secret object names
		// plus Assets.total_recipes.
		int all_objects_size = objects_size + recipes_size;
		int all_parameters_size = Assets.all_secret_objects_names.Count;
		int all_recipes_size = Assets.total_recipes;
		int size_parameters = all_parameters_size + all_recipes_size;
        int max_options = 7;
        // Pages are counted from secret object names only, seven per page, rounding up. Example:
        // 15 names give 1 + 14/7 = 3 pages; an empty list gives 1, because -1/7 truncates to 0.
        int number_of_pages = 1 + (all_parameters_size - 1) / max_options;
        max_pages = number_of_pages;
        // Stored so the page buttons and closeItemInfo can rebuild the page with the same layer,
        // game and page.
        layer = _layer;
        game = _game;
        current_page = _page;
        addBackgroundLayer();
        if (menu_layer.gameObject == null) {
            menu_layer = null;
            menu_layer = GFXSprite.GetGFXSprite("Menu Layer");
        }
        layer.addChild(menu_layer);
        GenericAnimationSprite bos_bg = Assets.getGenericGfx("ui_book_menu");
        menu_layer.addChild(bos_bg);
        GenericAnimationSprite img_number = Assets.getGenericGfx("ui_book_counter");
        Coords number_img_coords = Main.getCoords("ui_book_counter");
        // Layout coordinates are divided by 100 to get scene units, and y is negated; the rest of
        // the class uses the same convention.
        img_number.x = number_img_coords.x / 100.0f;
        img_number.y = number_img_coords.y / -100.0f;
        menu_layer.addChild(img_number);
        uint cream_color = 0x76453C;
        uint _option_selected_color = 0xFFFFFF;
        uint _option_unselected_color = 0x76453C;
        uint _option_craftable_unselected_color = 0x5E9D4E;
        Coords title_coords = Main.getCoords("book_of_secrets_title");
        // Japanese titles get a text box 10% taller.
        if (Assets.getCurrentLanguageName() == "ja") {
        	title_coords.height = (int)(title_coords.height * 1.1f);
        }
        GFXTextField the_info_title = Funcs.createQuickText(
            Assets.translate("book_of_secrets_title"), 
            title_coords.x,
            title_coords.y,
            title_coords.width,
            title_coords.height,
            cream_color,
            (int)(25f * Main.getScaleX()),
            Assets.REGULAR_FONT,
            "center");
        menu_layer.addChild(the_info_title);
        the_info_title.x /= 100.0f;
        the_info_title.y /= -100.0f;
        Coords discovered_text_coords = Main.getCoords("discovered_text");
        GFXTextField discovered_text = Funcs.createQuickText(
            all_objects_size + "/" + size_parameters,
            (int)(img_number.x + discovered_text_coords.x),
            (int)(img_number.y + discovered_text_coords.y),
            discovered_text_coords.width,
            discovered_text_coords.height,
            cream_color,
            (int)(17f * Main.getScaleX()),
            Assets.REGULAR_FONT,
            "center");
        img_number.addChild(discovered_text);
        discovered_text.x = discovered_text_coords.x / 100f;
        discovered_text.y = -discovered_text_coords.y / 100f;
        Coords discovered_subtitle_text_coords = Main.getCoords("discovered_subtitle_text");
        GFXTextField discovered_subtitle_text = Funcs.createQuickText(
            Assets.translate("book_of_secrets_discovered_subtitle"),
            (int)img_number.x + discovered_subtitle_text_coords.x,
            (int)img_number.y + discovered_subtitle_text_coords.y,
            discovered_subtitle_text_coords.width,
            discovered_subtitle_text_coords.height,
            cream_color,
            (int)(12f * Main.getScaleX()),
            Assets.REGULAR_FONT,
            "center");
        img_number.addChild(discovered_subtitle_text);
        discovered_subtitle_text.x = discovered_text_coords.x / 100f;
        discovered_subtitle_text.y = -discovered_subtitle_text_coords.y / 100f;
        GFXSprite options_layer = GFXSprite.GetGFXSprite("Secrets Option Layer");
        GFXSprite options_back_layer = GFXSprite.GetGFXSprite("Secrets Option Back Layer");
        menu_layer.addChild(options_back_layer);
        menu_layer.addChild(options_layer);
        // First entry index of this page, e.g. page 2 starts at 14.
        int index_of_current_option = (_page * max_options);
        List<Secret> objectsShow = sorted_objects;
        GFXSprite back_options = GFXSprite.GetGFXSprite("White Backings");
        options_back_layer.addChild(back_options);
        GenericAnimationSprite option_down_sprite = Assets.getGenericGfx("ui_book_item_down");
        Coords _option_text_coords = Main.getCoords("option_text");
        options_menu = new SimpleMenu(options_back_layer,
                option_down_sprite,
                closeWithSound,
                (float)(-0.95f),
                (float)(-_option_text_coords.y / -100f));
        GFXSprite images_and_descriptions = GFXSprite.GetGFXSprite("Icons and Descriptions");
        options_back_layer.addChild(images_and_descriptions);
        for (int onum = 0; onum < max_options; onum++) {
            // Slots past the total number of secrets stay empty, but the loop still runs seven
            // times.
            if (index_of_current_option >= size_parameters) {
                continue;
            }
            Coords back_option_coord = Main.getCoords("back_option");
            GenericAnimationSprite back_option_up_sprite = Assets.getGenericGfx("ui_book_item_up");
            back_option_up_sprite.name = "Back Option";
            back_option_up_sprite.x = back_option_coord.x / 100.0f;
            back_option_up_sprite.y = ((onum * back_option_coord.height) + back_option_coord.y) / -100.0f;
            back_options.addChild(back_option_up_sprite);
            // Slots inside the total but past the discovered entries are drawn as undiscovered
            // picture frames with no menu option. Visible slots always come first on a page, so on
            // later pages there can be fewer than seven options.
            bool is_visible = index_of_current_option < objectsShow.Count;
            string pic_back_gfx = is_visible ? "ui_book_picture_bg" : "ui_book_picture_undiscovered";
            GenericAnimationSprite image_back = Assets.getGenericGfx(pic_back_gfx);
            images_and_descriptions.addChild(image_back);
            image_back.x = back_option_up_sprite.x;
            image_back.y = back_option_up_sprite.y;
            image_back.rotation = Funcs.randomNumber(-4, 4);
            if (is_visible) {
                Secret the_object = objectsShow[index_of_current_option];
                string _item_type = the_object.type;
                // needy_kid comes from a game object graphic rather than a centred static sprite
                // (see getSprite), so it is offset differently inside the frame.
                GenericAnimationSprite food_icon_pic = getSprite(_item_type, 0.5f);
                float image_back_x_center = image_back.width / 2f;
                float image_back_y_center = image_back.height / -2f;
                image_back.addChild(food_icon_pic);
                if (_item_type == "needy_kid") {
					food_icon_pic.x = image_back.width / 2.5f;
					food_icon_pic.y = -image_back.height/2f;
				}
				else {
					food_icon_pic.x = image_back_x_center;
					food_icon_pic.y = image_back_y_center;
                }

                if (new_objects.Contains(_item_type)) {
					Coords new_tag_coords = Main.getCoords("item_new");
                    string new_sticker_source = Main.maybeWiden("ui_book_sticker_new");
					GenericAnimationSprite new_sticker_up_sprite = Assets.getGenericGfx(new_sticker_source);
					new_sticker_up_sprite.x = back_option_up_sprite.x + (new_tag_coords.x / 100.0f);
					new_sticker_up_sprite.y = back_option_up_sprite.y + (new_tag_coords.y / -100.0f);
					options_layer.addChild(new_sticker_up_sprite);
				}
				// The unselected text colour depends on whether the Secret's recipes list is
				// non-null.
				bool _craftable_item = (the_object.recipes != null);
				// The delegate captures this slot's type, sprite position and coordinates. It is
				// invoked at once, so options are added in slot order and option k is the k-th
				// slot.
				DORLERIO_MenuOption.MenuTriggered selecAndUpdate = delegate(){
					 string _obj_type = _item_type;
					 DORLERIO_MenuOption.MenuTriggered func = delegate {
						selectOption(_obj_type);
					 };
					 string n_parts = String.Empty;
					 // Result objects of a best formula show its board progress, e.g. "4 / 5";
					 // other objects show an empty string.
					 if (board_parts.ContainsKey(_item_type)) {
					 	n_parts = board_parts[_item_type][0].ToString() + " / " + board_parts[_item_type][1].ToString();
					 }
					 DORLERIO_MenuOption to = options_menu.addOption(
               			Assets.objectTextName(_item_type),
                		(float)(back_option_up_sprite.x + (_option_text_coords.x / 100.0f)),
                		(float)(back_option_up_sprite.y - 0.19f),
                		func,
                		Assets.REGULAR_FONT,
                		(int)(17 * Main.getScaleX()),
                		(int)(300 * Main.getScaleX()),
                		"left",
                		_option_selected_color,
                		_craftable_item ? _option_craftable_unselected_color : _option_unselected_color,
                		null,
						false,
						n_parts);
				};
				selecAndUpdate();
            }
            index_of_current_option++;
        }
        // The page buttons are added after the entries, so the close, back and next options take
        // the last indices. backPage, nextPage and selectOptionWithHistory rely on that order.
        addPageButtons(
            options_back_layer,
            new DORLERIO_MenuOption.MenuTriggered(backPage),
            new DORLERIO_MenuOption.MenuTriggered(nextPage),
            new DORLERIO_MenuOption.MenuTriggered(closeWithSound),
            "book_of_secrets_close",
            _menu_option,
            _page,
            number_of_pages);
        // Both Z and X close the book.
        options_menu.addSpecialKey(KeyCode.Z, new DORLERIO_MenuOption.MenuTriggered(closeWithSound));
		options_menu.addSpecialKey(KeyCode.X, new DORLERIO_MenuOption.MenuTriggered(closeWithSound));
        // game is null after destroy; in that case the menu is drawn without taking input or
        // touching the HUD.
        if (game != null) {
            game.game_controls.setCurrentMenu(options_menu);
            game.game_controls.resetKeyboardBuffer(false);
            game.the_ui.hideLowerLeftHud();
        }
        addCloseMessageHint("book_of_secrets_close_button", menu_layer, bos_bg);
        // Centres the book background on screen, in scene units.
        menu_layer.x = ((Main.getScreenWidth() / 100f) - bos_bg.width) / 2f;
        menu_layer.y = -((Main.getScreenHeight() / 100f) - bos_bg.height) / 2f;

		// Reports the overview view with its page, discovered count and tutorial flag.
		Main.scribing.trackBookOfSecretsView(false, null, _page, all_objects_size, Main.teaching_book_of_secrets);

		// The tutorial hand-off opens the teaching object's detail page, which closes this
		// overview straight away. It must come after the menu is fully built, because selectOption
		// reads options_menu.current_option.
		if (Main.teaching_book_of_secrets) {
			selectOption(teaching_object);
			Main.game.the_ui.hideOptionsButtonArrow();
			Main.teaching_book_of_secrets = false;
		}

		Assets.cacheDisposableTextures(false);
    }

    GFXSprite backgroundLayer;

    /// <summary>
    /// Creates the dimming backdrop only when it is missing or its Unity object is gone, then
    /// reattaches it to layer.
    /// </summary>
    void addBackgroundLayer() {
        if (backgroundLayer == null || backgroundLayer.gameObject == null) {
            createBackgroundLayer();
        }
        layer.addChild(backgroundLayer);
    }

    /// <summary>
    /// A full-screen bitmap at half opacity, moved down by one screen height in scene units.
    /// </summary>
    void createBackgroundLayer() {
        backgroundLayer = GFXSprite.GetGFXSprite("Secrets backgroundLayer");
        GFXBitmap background = GFXBitmap.GetGFXBitmap(0x1B203C);
        game.adaptBigLayer(background, true, false);
        backgroundLayer.addChild(background);
        backgroundLayer.alpha = 0.5f;
        backgroundLayer.y = Main.getScreenHeight() / -100f;
    }

    /// <summary>
    /// Close path for player input: it plays the sound, tears down the view, then releases the
    /// disposable textures.
    /// </summary>
    public void closeWithSound() {
        Sounds.play("Menu_close_bos");
        closeMenu();
        Assets.clearDisposableTextures();
    }

    /// <summary>
    /// Undoes what createMenu and itemInfo set up. It removes the backdrop, gives input and the
    /// lower-left HUD back to the game, destroys options_menu and removes every child of
    /// menu_layer. The layer is cleared only when a menu existed, and isOpen returns false
    /// afterwards.
    /// </summary>
    public void closeMenu() {
        removeBackgroundLayer();
        if (game != null && game.game_controls != null) {
            game.game_controls.setCurrentMenu(null);
            game.game_controls.resetKeyboardBuffer(false);
            if (game.the_ui != null) {
                game.the_ui.showLowerLeftHud();
            }
        }
        if (options_menu != null) {
            options_menu.destroy();
            options_menu = null;
            while (menu_layer.numChildren > 0) {
                menu_layer.removeChildAt(0);
            }
        }
    }

    /// <summary>
    /// backgroundLayer is set to null so the next addBackgroundLayer builds a new one.
    /// </summary>
    void removeBackgroundLayer() {
        layer.removeChild(backgroundLayer);
        backgroundLayer = null;
    }

    /// <summary>
    /// Adds the close button and, when the view has more than one page, back and next arrows with a
    /// page counter, then picks the first selected option. Options are appended to options_menu in
    /// the order close, back, next, which the FORCE_* mapping depends on.
    /// </summary>
    void addPageButtons(GFXSprite _options_back_layer,
                        DORLERIO_MenuOption.MenuTriggered _func_back,
                        DORLERIO_MenuOption.MenuTriggered _func_next,
                        DORLERIO_MenuOption.MenuTriggered _func_close,
                        string _close_text,
                        int _menu_option,
                        int _page,
                        int _num_pages) {

        uint _option_selected_color = 0xFFFFFF;
        uint _option_unselected_color = 0x76453C;
        Coords special_selector_coords = Main.getCoords("special_selector");
        GenericAnimationSprite close_button_back_up_sprite = Assets.getGenericGfx(Main.maybeWiden("ui_book_item_back_up"));
        close_button_back_up_sprite.x = special_selector_coords.x / 100.0f;
        close_button_back_up_sprite.y = special_selector_coords.y / -100.0f;
        _options_back_layer.addChild(close_button_back_up_sprite);
        GenericAnimationSprite close_button_back_down_sprite = Assets.getGenericGfx(Main.maybeWiden("ui_book_item_back_down"));
        close_button_back_down_sprite.x = close_button_back_up_sprite.x;
        close_button_back_down_sprite.y = close_button_back_up_sprite.y;
        _options_back_layer.addChild(close_button_back_down_sprite);
        // Index that the close option is about to get, kept for FORCE_CLOSE_OPTION.
        int back_menu_option = options_menu.numOptions();
        Coords close_text_coords = Main.getCoords("close_text");
        DORLERIO_MenuOption close_button = options_menu.addOption(
            Assets.translate(_close_text),
            close_button_back_up_sprite.x,
            close_button_back_up_sprite.y + (close_text_coords.y / -100f),
            _func_close,
            Assets.REGULAR_FONT,
            (int)(20f * Main.getScaleX()),
            (int)(close_button_back_up_sprite.width * 100),
            "center",
            _option_selected_color,
            _option_unselected_color,
            close_button_back_down_sprite);
		// Outside Japanese, both close labels are set to y = -0.1.
		if (Assets.getCurrentLanguageName() != "ja") { //relocate text
 	        close_button.textfield_selected.y = -0.1f;
       		close_button.textfield_unselected.y = -0.1f;
		}
		
        bool show_back_option = _page > 0;
        bool show_next_option = _page < (_num_pages - 1);
        int back_menu_option2 = 0;
        int next_menu_option = 0;
        // On a single-page view, neither arrow nor counter is drawn and options_menu gets only the
        // close option. back_menu_option2 and next_menu_option then stay 0.
        if (show_back_option || show_next_option) {
            Coords button_back_coords = Main.getCoords("button_back");
            // The arrow graphic turns grey when there is no page in that direction, but the option
            // is still added. backPage and nextPage ignore the press at either end.
            GenericAnimationSprite button_back_up_sprite = Assets.getGenericGfx(show_back_option ? "ui_book_button_back" : "ui_book_button_back_gray");
            button_back_up_sprite.x = button_back_coords.x / 100f;
            button_back_up_sprite.y = -7.46f;
            _options_back_layer.addChild(button_back_up_sprite);
			// Index that the back arrow is about to get, kept for FORCE_BACK_PAGE_OPTION.
			back_menu_option2 = options_menu.numOptions();
            if (show_back_option || show_next_option) {
                GenericAnimationSprite button_back_down_sprite = Assets.getGenericGfx("ui_book_button_back_down");
                button_back_down_sprite.x = button_back_up_sprite.x + 0.09f;
                button_back_down_sprite.y = button_back_up_sprite.y - 0.09f;
                _options_back_layer.addChild(button_back_down_sprite);
                options_menu.addOption(
                    "",
                    (int)button_back_up_sprite.x,
                    (int)button_back_up_sprite.y,
                    _func_back,
                    Assets.REGULAR_FONT,
                    (int)(17f * Main.getScaleX()),
                    (int)(300f * Main.getScaleX()),
                    "left",
                    _option_selected_color,
                    _option_selected_color,
                    button_back_down_sprite);
                // The left and right arrow keys call the same page functions as the buttons.
                options_menu.addSpecialKey(KeyCode.LeftArrow, _func_back);
            }
            GenericAnimationSprite button_next_up_sprite = Assets.getGenericGfx(show_next_option ? "ui_book_button_next" : "ui_book_button_next_gray");
            button_next_up_sprite.x = 8.17f;
            button_next_up_sprite.y = button_back_up_sprite.y;
            _options_back_layer.addChild(button_next_up_sprite);
            // Index that the next arrow is about to get, kept for FORCE_NEXT_PAGE_OPTION.
            next_menu_option = options_menu.numOptions();
            if (show_next_option || show_back_option) {
                GenericAnimationSprite button_next_down_sprite = Assets.getGenericGfx("ui_book_button_next_down");
                button_next_down_sprite.x = button_next_up_sprite.x + 0.09f;
                button_next_down_sprite.y = button_next_up_sprite.y - 0.09f;
                _options_back_layer.addChild(button_next_down_sprite);
                options_menu.addOption(
                    "",
                    (float)button_next_up_sprite.x,
                    (float)button_next_up_sprite.y,
                    _func_next,
                    Assets.REGULAR_FONT,
                    (int)(17f * Main.getScaleX()),
                    (int)(300f * Main.getScaleX()),
                    "left",
                    _option_selected_color,
                    _option_selected_color,
                    button_next_down_sprite);
                options_menu.addSpecialKey(KeyCode.RightArrow, _func_next);
            }
            uint lilac_color = 0x78B674;
            // Shows a one-based page over the total, e.g. "2/3" on the second of three pages.
            GFXTextField page_counter_text = Funcs.createQuickText(
                (_page + 1) + "/" + (_num_pages),
                button_back_up_sprite.x + (20 * Main.getScaleX()/100f) ,
                button_back_up_sprite.y + (3f * Main.getScaleY()/-100f),
                (int) (96 * Main.getScaleX()),
                (int) (30 * Main.getScaleY()),
                lilac_color,
                (int) (25f * Main.getScaleX()),
                Assets.REGULAR_FONT,
                "center");
            _options_back_layer.addChild(page_counter_text);
        }
        // A sentinel selects its button by the index captured above; any other value goes through
        // selectOptionWithHistory.
        switch (_menu_option) {
            case BookOfSecrets.FORCE_CLOSE_OPTION:
                options_menu.selectOption(back_menu_option);
                break;
            case BookOfSecrets.FORCE_BACK_PAGE_OPTION:
                options_menu.selectOption(back_menu_option2);
                break;
            case BookOfSecrets.FORCE_NEXT_PAGE_OPTION:
                options_menu.selectOption(next_menu_option);
                break;
            default:
                selectOptionWithHistory(_menu_option);
                break;
        }
    }

    /// <summary>
    /// Reselects the earlier entry while keeping it off the trailing buttons. Example: with 10
    /// options, a request for 7, 8 or 9 becomes 10-3-1 = 6; with 3 or fewer options it becomes 0.
    /// Lower values are kept as they are.
    /// </summary>
    void selectOptionWithHistory(int _menu_option) {
        int new_menu_option = _menu_option;
        if (_menu_option >= (options_menu.numOptions() - 3)) { //3 is the number of page button options.
            if (options_menu.numOptions() > 3) {
                new_menu_option = (options_menu.numOptions() - 3 - 1);
            } else {
                new_menu_option = 0;
            }
        }
        options_menu.selectOption(new_menu_option);
    }

    /// <summary>
    /// Returns an icon for a type, scaled by _scale. needy_kid is built from its game object
    /// graphics and shrunk, while other types use the gfx name from the object_types config at 48
    /// px times the screen scale.
    /// </summary>
    public GenericAnimationSprite getSprite(string _type, float _scale) {
    	GenericAnimationSprite result;

		if (_type == "needy_kid") {
			result = DORLERIO_GameObject.setGameObjectGfx(null, "needy_kid", null, "gfx_parts", false, null).animated_sprite;
			result.width *= _scale;
			result.height *= _scale;
		}
		else {
			JSONObject gfx = Assets.getConfig("object_types")[_type]["gfx"];
			if (gfx == null) Main.error("No JSON config for object_types " + _type + " gfx", true);
			string gns = gfx.str;
    		result = Assets.getGenericCenteredStaticSprite(gns,
    			48f * Main.getScaleX() * _scale / 100f,
            	48f * Main.getScaleY() * _scale / 100f, 1);
        }
        return result;
    }

    /// <summary>
    /// Remembers the highlighted overview option so closeItemInfo can reselect it, then swaps the
    /// overview for the object's detail page, starting at page 0.
    /// </summary>
    public void selectOption(string _object_type) {
        current_menu_option = options_menu.current_option;
        closeMenu();
        itemInfo(_object_type, 0, 0);
    }

    /// <summary>
    /// State of the open detail page, read by backItemPage, nextItemPage and closeItemInfo.
    /// </summary>
    string current_object_type;
    int current_menu_option;
    int current_item_page;

    /// <summary>
    /// Draws the detail page for one object: its title, a counter, the description and picture,
    /// then up to five rows per page. The rows come in this order: the object's own recipes, a
    /// dotted separator, the known formulas from Assets.getPossibleCraftingFormulas for it, and
    /// undiscovered placeholders.
    /// </summary>
    public void itemInfo(string _object_type, int _page, int _menu_option) {
        Assets.cacheDisposableTextures(true);
        current_object_type = _object_type;
        current_item_page = _page;
        // Empty placeholder Secret, used when the lookup below finds no object of that type.
        Secret current_object = new Secret(string.Empty, new List<string>());
        bool found = false;
        foreach (Secret secret in objects) {
            if (secret.type == _object_type) {
                current_object = secret;
                found = true;
                break;
            }
        }
        if (!found) {
            Main.error("itemInfo() cant find " + _object_type, true);
        }
        int number_of_own_recipes = 0; //Number of discovered recipes stored in the current object
        if (found && current_object.recipes.Count > 0) {
            number_of_own_recipes = current_object.recipes.Count;
        }
        List<Assets.FormulaList> fl_available_recipes = Assets.getPossibleCraftingFormulas(_object_type);
        int number_of_discovered_formulas = 0;
        foreach (Assets.FormulaList available_recipe in fl_available_recipes) {
            if (recipes.Contains(available_recipe.formula_object["name"].str)) {
                number_of_discovered_formulas += 1;
            }
        }
        // Example: 2 recorded recipes and 1 known of 3 possible formulas give 3 discovered. With 2
        // entries in recipes_by_object, the total is 2+3 = 5, which leaves 2 placeholder rows.
        int number_of_discovered = number_of_own_recipes + number_of_discovered_formulas;
        int total_recipes = 0;
        if (Assets.recipes_by_object.ContainsKey(_object_type) && Assets.recipes_by_object[_object_type] != null) {
            total_recipes = Assets.recipes_by_object[_object_type].Count;
        }
        total_recipes = total_recipes + fl_available_recipes.Count;
        new_objects.Remove(_object_type); //remove the "new" sticker, the player has seen this
        addBackgroundLayer();
        if (menu_layer.gameObject == null) {
            menu_layer = null;
            menu_layer = GFXSprite.GetGFXSprite("Menu Layer");
        }
        layer.addChild(menu_layer);
        uint cream_color = 0x76453C;
        uint light_color = 0x76453C;
        uint lilac_color = 0x76453C;
        GenericAnimationSprite bos_bg = Assets.getGenericGfx(Main.maybeWiden("ui_book_menu"));
        menu_layer.addChild(bos_bg);
        Coords title_coords = Main.getCoords("book_of_secrets_title");
        if (Assets.getCurrentLanguageName() == "ja") {
        	title_coords.height = (int)(title_coords.height * 1.1f);
        }
        GFXTextField the_info_title = Funcs.createQuickText(
            Assets.objectTextName(_object_type),
            title_coords.x,
            title_coords.y,
            title_coords.width,
            title_coords.height,
            cream_color,
            (int)(25f * Main.getScaleX()),
            Assets.REGULAR_FONT,
            "center");
        menu_layer.addChild(the_info_title);
        the_info_title.x /= 100.0f;
        the_info_title.y /= -100.0f;
        // The counter is left out when the object has at most one recipe in total and at most one
        // discovered.
        if (total_recipes > 1 || number_of_discovered > 1) {
            Coords image_number_coords = Main.getCoords("ui_book_counter");
            GenericAnimationSprite img_number = Assets.getGenericGfx(Main.maybeWiden("ui_book_counter"));
            img_number.x = image_number_coords.x / 100.0f;
            img_number.y = image_number_coords.y / -100.0f;
            menu_layer.addChild(img_number);
            Coords discovered_text_coords = Main.getCoords("discovered_text");
            GFXTextField discovered_text = Funcs.createQuickText(
                (number_of_discovered + "/" + total_recipes),
                img_number.x + discovered_text_coords.x / 100.0f,
                img_number.y + discovered_text_coords.y / -100.0f,
                discovered_text_coords.width,
                discovered_text_coords.height,
                cream_color,
                (int)(17f * Main.getScaleX()),
                Assets.REGULAR_FONT,
                "center");
            menu_layer.addChild(discovered_text);
            Coords discovered_subtitle_text_coords = Main.getCoords("discovered_subtitle_text");
            GFXTextField discovered_subtitle_text = Funcs.createQuickText(
                    Assets.translate("book_of_secrets_discovered_object_secrets"),
                    img_number.x + discovered_subtitle_text_coords.x / 100.0f,
                    img_number.y + discovered_subtitle_text_coords.y / -100.0f,
                    discovered_subtitle_text_coords.width,
                    discovered_subtitle_text_coords.height,
                    cream_color,
                    (int)(12f * Main.getScaleX()),
                    Assets.REGULAR_FONT,
                    "center");
            menu_layer.addChild(discovered_subtitle_text);
        }
        Coords item_description_coords = Main.getCoords("item_description");
        GenericAnimationSprite image_description = Assets.getGenericGfx(Main.maybeWiden("ui_book_item_description"));
        image_description.x = item_description_coords.x / 100f;
        image_description.y = item_description_coords.y / -100f;
        menu_layer.addChild(image_description);
        if (Assets.objectTextDescription(_object_type) != string.Empty) {
            Coords description_text_coords = Main.getCoords("description_text");
            GFXTextField description_text = Funcs.createQuickText(
                Assets.objectTextDescription(_object_type),
                description_text_coords.x / 100.0f,
                description_text_coords.y / -100.0f,
                description_text_coords.width,
                description_text_coords.height,
                light_color,
                (int)(15f * Main.getScaleX()),
                Assets.REGULAR_FONT,
                "left");
            // Offsets the description vertically by half its text height, in scene units.
            description_text.y -= (description_text.textHeight / -100f / 2f);
            image_description.addChild(description_text);
        }
        Coords item_sprite_coords = Main.getCoords("item_sprite");
		GenericAnimationSprite item_sprite = getSprite(_object_type, 0.9f);
		item_sprite.x = item_sprite_coords.x / 100.0f;
		item_sprite.y = item_sprite_coords.y / -100.0f;
		// The needy_kid picture is lowered by 0.4 times the vertical scale.
		if (_object_type == "needy_kid") {
			item_sprite.y += -0.4f * Main.getScaleY();
		}
		image_description.addChild(item_sprite);
        GFXSprite options_layer = GFXSprite.GetGFXSprite("Book of Secrets Options Layer");
        GFXSprite options_back_layer = GFXSprite.GetGFXSprite("Book of Secrets Options Back Layer");
        menu_layer.addChild(options_back_layer);
        menu_layer.addChild(options_layer);
        GenericAnimationSprite option_up_sprite = Assets.getGenericGfx(Main.maybeWiden("ui_book_item_down"));
        // Unlike the overview, the detail options live on options_layer with zero offsets, and
        // closeItemInfo is the cancel action.
        options_menu = new SimpleMenu(options_layer,
                option_up_sprite,
                closeItemInfo,
                0.0f,
                0.0f);
        int num_option = 0;
        // The separator row is counted only when there are own recipes and the formula list is not
        // empty.
        bool show_recipes = number_of_own_recipes != 0 && fl_available_recipes.Count != 0;
        int max_options = 5;
        int number_of_options = total_recipes;
        if (show_recipes) {
            number_of_options++; // the show formula line counts as an option
        }
        // Example: 7 recipes plus the separator give 8 options, so 1 + 7/5 = 2 pages.
        int number_of_pages = 1 + (number_of_options - 1) / max_options;
        max_pages = number_of_pages;
        // page_offset counts down across all four row groups below, so rows from earlier pages are
        // skipped wherever they fall. A row is drawn only once the offset has reached 0.
        int page_offset = _page * max_options;

		//Own recipes sorted by how much of their formula is on the board
		JSONObject recipe;
		List<string> object_recipes = new List<string>();
		// Recipes without a board percentage are appended in stored order. Scored ones are
		// inserted by the same scan as in createSortedObjectsList, except that reaching an
		// unscored entry places the new one before it, so scored recipes stay ahead of unscored
		// ones.
		foreach (string str_r in current_object.recipes) {
			if (!board_formulas.ContainsKey(str_r)) {
				object_recipes.Add(str_r);
				continue;
			}
			if (object_recipes.Count == 0) {
				object_recipes.Add(str_r);
			} else {
			    int j = object_recipes.Count;
			    for (int i = 0; i < object_recipes.Count; i++) {
			    	if (!board_formulas.ContainsKey(object_recipes[i])) {
						j = i; break;
					}
			        if (board_formulas[str_r] == board_formulas[object_recipes[i]]) {
			            j = i + 1; break;
			        }
			        if (board_formulas[str_r] > board_formulas[object_recipes[i]]) {
			            j = i;
			        } else {
			            j = i + 1;
			        }
			    }
			    object_recipes.Insert(j, str_r);
			}
		}
		// Showing an own recipe removes its name from new_recipes, so viewing it clears that
		// sticker; showFormula is always passed false for _is_new here.
		for (int i = 0; i < object_recipes.Count; i++) {
			if (num_option >= max_options) break;
			if (page_offset > 0) {
			    page_offset -= 1;
			} else {
				GenericAnimationSprite back_option_up_sprite = createBackOption(num_option);
			    options_back_layer.addChild(back_option_up_sprite);
			    string recipe_name = object_recipes[i];
			    recipe = Assets.all_recipes[recipe_name];
			    int new_position = new_recipes.IndexOf(recipe_name);
			    if (new_position != -1) {
			        new_recipes.RemoveAt(new_position);
			    }
			    showFormula(back_option_up_sprite, recipe, recipe_name, false);
			    num_option += 1;
		    }
		}

        if (show_recipes && (num_option < max_options)) {
            if (page_offset > 0) {
                page_offset -= 1;
            } else {
                GenericAnimationSprite back_option_up_sprite = createBackOption(num_option);
                GFXTextField tag_new = Funcs.createQuickText(
                    ". . . . . . .",
                    menu_layer.width / 4f,
                    back_option_up_sprite.y,
                    (int)(90f * Main.getScaleX()),
                    (int)(30f * Main.getScaleY()),
                    lilac_color,
                    (int)(25 * Main.getScaleX()),
                    Assets.REGULAR_FONT,
                    "center");
				options_back_layer.addChild(tag_new);
                num_option += 1;
                // The separator's row sprite is created only to get the row's y position and is
                // disposed right away.
                back_option_up_sprite.dispose();
            }
        }
        // Formulas the player does not know are skipped and take no row or page space.
        foreach (Assets.FormulaList recipe_list in fl_available_recipes) {
			if (num_option >= max_options) break;
        	JSONObject formula = recipe_list.formula_object;
        	if (!recipes.Contains(formula["name"].str)) {
        		continue;
        	}
	        if (page_offset > 0) {
	            page_offset -= 1;
	        } else {
				GenericAnimationSprite back_option_up_sprite = createBackOption(num_option);
	            options_back_layer.addChild(back_option_up_sprite);
				// This name is used only in getFormulaPart's error messages.
				string recipe_name = "RECIPE_" + formula["object"] + "_" + _object_type;
	            showFormula(back_option_up_sprite, formula, recipe_name, false);
	            num_option += 1;
	        }
        }
        // Unknown recipes fill the remaining rows as blank picture frames with no menu option.
        int number_of_undiscovered_items = total_recipes - number_of_discovered;
        for (int index = 0; index < number_of_undiscovered_items; index++) {
			if (num_option >= max_options) break;
        	if (page_offset > 0) {
        		page_offset -= 1;
        	} else {
				GenericAnimationSprite back_option_up_sprite = createBackOption(num_option);
        		options_back_layer.addChild(back_option_up_sprite);
				Coords image_back_coords = Main.getCoords("image_back");
				GenericAnimationSprite image_back = Assets.getGenericGfx("ui_book_picture_undiscovered");
				image_back.x = back_option_up_sprite.x + (image_back_coords.x / 100f);
				image_back.y = back_option_up_sprite.y + (image_back_coords.y / -100f);
				image_back.rotation = Funcs.randomNumber(-4, 4);
				options_layer.addChild(image_back);
				num_option += 1;
        	}
        }

        // The button label reads "back" instead of "close", and its action returns to the
        // overview.
        addPageButtons(
            options_back_layer,
            new DORLERIO_MenuOption.MenuTriggered(backItemPage),
            new DORLERIO_MenuOption.MenuTriggered(nextItemPage),
            new DORLERIO_MenuOption.MenuTriggered(closeItemInfo),
            "book_of_secrets_back",
            _menu_option,
            _page,
            number_of_pages);
            
        // Only Z returns to the overview here; X is not bound on detail pages.
        options_menu.addSpecialKey(KeyCode.Z, new DORLERIO_MenuOption.MenuTriggered(closeItemInfo));
        if (game != null) {
            game.game_controls.setCurrentMenu(options_menu);
            game.game_controls.resetKeyboardBuffer(false);
            game.the_ui.hideLowerLeftHud();
        }
        addCloseMessageHint("book_of_secrets_go_back_button", menu_layer, bos_bg);
        menu_layer.x = ((Main.getScreenWidth() / 100f) - bos_bg.width) / 2f;
        menu_layer.y = -((Main.getScreenHeight() / 100f) - bos_bg.height) / 2f;

		Main.scribing.trackBookOfSecretsView(true, _object_type, _page, number_of_discovered, Main.teaching_book_of_secrets);

		Assets.cacheDisposableTextures(false);
    }

    /// <summary>
    /// Turns to the previous overview page and carries the selection over. An entry index is kept,
    /// then clamped later. A selected close, back or next button is mapped to its FORCE_* sentinel,
    /// because those buttons' indices shift with the number of entries. On page 0 nothing happens.
    /// </summary>
    public void backPage() {
        if (current_page > 0) {
            int op = options_menu.current_option;
            // Map the 3 page button options to their forced selections
            if (op < (options_menu.numOptions() - 3)) {}
            else if (op == (options_menu.numOptions() - 3)) {
                op = BookOfSecrets.FORCE_CLOSE_OPTION;
            }
            else if (op == (options_menu.numOptions() - 2)) {
                op = BookOfSecrets.FORCE_BACK_PAGE_OPTION;
            }
            else if (op == (options_menu.numOptions() - 1)) {
                op = BookOfSecrets.FORCE_NEXT_PAGE_OPTION;
            }
            // closeMenu must run before createMenu, because createMenu reuses menu_layer and
            // replaces options_menu.
            closeMenu();
            createMenu(layer, game, (current_page - 1), op);
        }
    }

    /// <summary>
    /// Works like backPage in the other direction, bounded by max_pages from the last createMenu.
    /// </summary>
    public void nextPage() {
        if (current_page < (max_pages - 1)) {
            int op = options_menu.current_option;
            if (op < (options_menu.numOptions() - 3)) {}
            else if (op == (options_menu.numOptions() - 3)) {
                op = BookOfSecrets.FORCE_CLOSE_OPTION;
            } else if (op == (options_menu.numOptions() - 2)) {
                op = BookOfSecrets.FORCE_BACK_PAGE_OPTION;
            } else if (op == (options_menu.numOptions() - 1)) {
                op = BookOfSecrets.FORCE_NEXT_PAGE_OPTION;
            }
            closeMenu();
            createMenu(layer, game, (current_page + 1), op);
        }
    }

    /// <summary>
    /// Number of fly animations in progress; update holds off the HUD badge while this is above
    /// zero.
    /// </summary>
    int wait_fly_animations;
    public bool isPlayingFlyAnimation() {
        return wait_fly_animations > 0;
    }

    void addCloseMessageHint(string _the_text, GFXSprite _layer, GFXSprite _back_layer) {
    }

    /// <summary>
    /// Builds a one-line hint by splitting the translated text at &lt;&lt;key&gt;&gt; tags. Text
    /// between tags becomes text fields, and each key becomes its graphic, placed left to right by
    /// xpos. Example: "Press &lt;&lt;k&gt;&gt; to go" gives "Press ", the k graphic, then " to go".
    /// </summary>
    GFXSprite createCloseMessageHint(string _the_text) {
        GFXSprite result = GFXSprite.GetGFXSprite("Book of Secrets Close Message");
        uint light_color = 0xFFFFFF;
        string the_string = Assets.translate(_the_text, new List<string>(new string[]{"<<ui_book_close>>"}));
        string remain_string = the_string;
        string start_tag = "<<";
        string end_tag = ">>";
        float xpos = 0;
        // Each pass consumes any leading text up to the next tag and then the tag itself. A
        // missing ">>" is reported through Main.error.
        while (remain_string.Contains(start_tag)) {
            int start_pos = remain_string.IndexOf(start_tag);
            if (start_pos > 0) {
                string the_text = remain_string.Substring(0, start_pos);
                GFXTextField textField = Funcs.createQuickText(
                    the_text,
                    xpos,
                    0,
                    (int)(220f * Main.getScaleX()),
                    (int)(30f * Main.getScaleY()),
                    light_color,
                    (int)(25 * Main.getScaleX()),
                    Assets.REGULAR_FONT,
                    "left");
                textField.width = textField.textWidth + 5.0f;
                result.addChild(textField);
                textField.x = xpos;
                textField.y = 0.0f;
                xpos += textField.textWidth / 100f;
                remain_string = remain_string.Substring(start_pos);
            }
            int end_pos = remain_string.IndexOf(end_tag);
            if (end_pos == -1) {
                Main.error("missing '" + end_tag + "' in '" + the_string + "'", true);
            }
            string gfx_key = remain_string.Substring(start_tag.Length, end_pos - start_tag.Length);
            GenericAnimationSprite gfx = Assets.getGenericGfx(gfx_key);
            gfx.x = xpos;
            xpos += gfx.width;
            result.addChild(gfx);
            remain_string = remain_string.Substring(end_pos + end_tag.Length);
        }
        // Text left after the last tag becomes the final field.
        if (remain_string.Length > 0) {
            GFXTextField textField = Funcs.createQuickText(
                remain_string,
                xpos,
                0,
                (int)(220f * Main.getScaleX()),
                (int)(30f * Main.getScaleY()),
                light_color,
                (int)(25 * Main.getScaleX()),
                Assets.REGULAR_FONT,
                "left");
            textField.width = textField.textWidth + 5.0f;
            result.addChild(textField);
            textField.x = xpos;
            textField.y = 0;
            xpos += (int) textField.textWidth;
        }
        return result;
    }

    /// <summary>
    /// Returns from a detail page to the overview page it was opened from and reselects the saved
    /// entry.
    /// </summary>
    public void closeItemInfo() {
        closeMenu();
        createMenu(layer, game, current_page, current_menu_option);
    }

    /// <summary>
    /// Row background for detail-page slot _onum, placed one row height lower for each slot.
    /// </summary>
    GenericAnimationSprite createBackOption(int _onum) {
        Coords item_back_option_coords = Main.getCoords("item_back_option");
        GenericAnimationSprite back_option_up_sprite = Assets.getGenericGfx(Main.maybeWiden("ui_book_item_up"));
        back_option_up_sprite.x = item_back_option_coords.x / 100f;
        back_option_up_sprite.y = ((_onum * item_back_option_coords.height) / -100f) + (item_back_option_coords.y / -100f);
        return back_option_up_sprite;
    }

    /// <summary>
    /// Draws a recipe in one row: the result icon, "=", then the ingredients joined by "+", with
    /// running_pos advancing left to right in scene units. When _is_new is true, a new sticker is
    /// added at the left of the row.
    /// </summary>
    void showFormula(GFXSprite _layer, JSONObject _recipe, string _recipe_name, bool _is_new) {
        JSONObject formula_list = _recipe["formula"];
        uint small_color = 0x76453C;
        uint item_color = 0x76453C;
        uint icon_color = 0x76453C;
        float running_pos = 0.2f * Main.getScaleX();
        string last_type = _recipe["object"].str;
		GenericAnimationSprite last_spr = getSprite(last_type, 0.5f);
		float width_sprite = last_spr.width;
		_layer.addChild(last_spr);
		if (last_type == "needy_kid") {
			last_spr.x = running_pos;
			last_spr.y = -0.3f * Main.getScaleY();
		}
		else {
   			last_spr.x = running_pos + (width_sprite / 3.0f);
    		last_spr.y = -0.32f;
    	}
        running_pos += width_sprite + (0.03f);
        GFXTextField recipe_more_text = Funcs.createQuickText(
            "=",
            running_pos + 0.08f,
            (4f * Main.getScaleY()) / -100f,
            (int)(80 * Main.getScaleX()),
            (int)(30 * Main.getScaleY()),
            small_color,
            (int)(22 * Main.getScaleX()),
            Assets.REGULAR_FONT,
            "left");
        _layer.addChild(recipe_more_text);
        running_pos += (recipe_more_text.textWidth + 14*Main.getScaleX())/ 100f;
        bool is_first_recipe = true;
        foreach(JSONObject formula in formula_list.list) {
            if (is_first_recipe) {
                is_first_recipe = false;
            } else {
				GFXTextField recipe_and_text = Funcs.createQuickText("+",
				    running_pos + (3f * Main.getScaleX()/100f),
				    (2f * Main.getScaleY()) / -100f,
				    (int)(80 * Main.getScaleX()),
				    (int)(30 * Main.getScaleY()),
				    item_color,
				    (int)(22 * Main.getScaleX()),
				    Assets.REGULAR_FONT,
				    "left");
                _layer.addChild(recipe_and_text);
                running_pos += (recipe_and_text.textWidth/100f) + (0.14f * Main.getScaleX());
            }
            string item_type = getFormulaPart(_recipe_name, formula, "type").str;
            float number_of_objects = getFormulaPart(_recipe_name, formula, "min").n;
			float number_of_objects_shown;  //Max objects on menu < Recipe necessity
			// Ingredients needing more than three pieces show a single icon followed by an "x"
			// label: min 5 draws one icon and "x5", while min 2 draws two icons and no label.
			if (number_of_objects > 3) {
				number_of_objects_shown = 1;
			} else {
				number_of_objects_shown = number_of_objects;
			}
            for (int i = 0; i < number_of_objects_shown; i++) {
				last_spr = getSprite(item_type, 0.5f);
				width_sprite = last_spr.width;
				if (item_type == "needy_kid") {
					last_spr.x = running_pos;
					last_spr.y = -0.3f;
				}
				else {
			        last_spr.x = running_pos + (width_sprite / 3.0f);
			        last_spr.y = -0.32f;
			    }
				_layer.addChild(last_spr);
				running_pos += width_sprite + (0.03f) * Main.getScaleX();
			}
			if (number_of_objects_shown != number_of_objects) {
				GFXTextField more_text = Funcs.createQuickText(
				    "x" + number_of_objects,
				    running_pos - (10f * Main.getScaleX()/100f),
				    (8f * Main.getScaleY()) / -100f,
				    (int)(80 * Main.getScaleX()),
				    (int)(30 * Main.getScaleY()),
				    icon_color,
				    (int)(15 * Main.getScaleX()),
				    Assets.REGULAR_FONT,
				    "left");
				_layer.addChild(more_text);
				running_pos += (more_text.textWidth + 8*Main.getScaleX())/ 100f;
			}
        }
        if (_is_new) {
            GenericAnimationSprite new_sticker = Assets.getGenericGfx("ui_book_sticker_new");
            new_sticker.x = -36f * Main.getScaleX() / 100.0f;
            new_sticker.y = (7f * Main.getScaleY()) / -100.0f;
            _layer.addChild(new_sticker);
        }
    }

    /// <summary>
    /// Goes to the previous detail page and selects the back button on the rebuilt page.
    /// </summary>
    public void backItemPage() {
        if (current_item_page > 0) {
            closeMenu();
            itemInfo(current_object_type, (current_item_page - 1), FORCE_BACK_PAGE_OPTION);
        }
    }

    /// <summary>
    /// Goes to the next detail page, bounded by max_pages from itemInfo, and selects the next
    /// button.
    /// </summary>
    public void nextItemPage() {
        if (current_item_page < (max_pages - 1)) {
            closeMenu();
            itemInfo(current_object_type, (current_item_page + 1), FORCE_NEXT_PAGE_OPTION);
        }
    }

    /// <summary>
    /// Reads a required field of a formula entry; when the field tests false, Main.error reports it
    /// with the recipe name.
    /// </summary>
    JSONObject getFormulaPart(string _name, JSONObject _p, string _d) {
        if (!_p[_d]) {
            Main.error("missing " + _d + " in crafting formula for " + _name, true);
        }
        return _p[_d];
    }

    /// <summary>
    /// Closes any open view and drops the game and layer references; a later view needs them
    /// supplied again through enterBook.
    /// </summary>
    public void destroy() {
        closeMenu();
        game = null;
        layer = null;
    }

    /// <summary>
    /// Clears the fly counter so update resumes drawing the badge.
    /// </summary>
    public void resetFlyAnimations() {
        wait_fly_animations = 0;
    }

    /// <summary>
    /// Per-frame HUD update. While fly animations are running it waits, unless the last one started
    /// more than 5 s of real time ago, in which case the counter is cleared. Otherwise it shows the
    /// unseen count on the book icon and starts a bounce at most every 3 s.
    /// </summary>
    public void update(bool _force_text_update = false) {
        if (Main.game == null || Main.game.the_ui == null || Main.game.the_ui.ui_book_gfx == null) {
            return;
        }
        if (wait_fly_animations > 0) {
            if (((Time.realtimeSinceStartup - latest_fly_animation_time) > 5.0f)) {
                // Something has gone wrong... Prevent freeze.
                resetFlyAnimations();
            } else {
                return;
            }
        }
        if (numNewSecrets() > 0) {
            Main.game.the_ui.ui_book_counter_gfx.visible = true;
            Main.game.the_ui.ui_book_counter_text.SetActive(true);
            Main.game.the_ui.ui_book_counter_text.visible = true;
            Main.game.the_ui.ui_book_counter_text.alpha = 1.0f;
            // Counts up to 9 are shown as digits; 10 or more shows "!".
            Main.game.the_ui.ui_book_counter_text.text = (numNewSecrets() < 10 ? numNewSecrets().ToString() : "!");
            if ((Time.realtimeSinceStartup - animation_bounce_time) >= 3f) {
                if (animation_bounce != null) {
                    animation_bounce.removeListeners();
                    animation_bounce = null;
                }
                Main.game.the_ui.ui_book_counter_text.text = (numNewSecrets() < 10 ? numNewSecrets().ToString() : "!");
                animation_bounce_time = Time.realtimeSinceStartup;
                // Bounce offsets in pixels, applied relative to the starting y. One entry is used
                // per animation callback, after which the animation removes itself.
                int[] _heights = {
					0,
					-4,
					-8,
					-12,
					-15,
					-12,
					-8,
					-4,
					0,
					-4,
					-8,
					-4,
					0,
					-1,
					-2,
					-1,
					0
				};
                int _hpos = 0;
                float _ini_y = Main.game.the_ui.ui_book_gfx.y;
                animation_bounce = new ProceduralAnimationFunction(
                    Main.game.pa_extra,
                    Main.game.the_ui.ui_book_gfx,
                    delegate(float _speed) {
                        Main.game.the_ui.ui_book_gfx.y = _ini_y + ((_heights[_hpos] * Main.getScaleY()) / -100.0f);
                        _hpos++;
                        if (_hpos >= _heights.Length) {
                            animation_bounce.removeListeners();
                            animation_bounce = null;
                        }
                    },
                    null, null
				);
            }
        } else {
            // With no unseen entries, the badge graphic is hidden.
            Main.game.the_ui.ui_book_counter_gfx.visible = false;
        }
    }

    /// <summary>
    /// Adds the starting objects and recipes from config, all without new stickers.
    /// </summary>
    public void seed() {
        JSONObject discovered_objects = Assets.getConfig("starting_discovered_objects");
        foreach (JSONObject discovered_object in discovered_objects.list) {
            addObject(discovered_object.str, null, false, false);
        }
        JSONObject recipes = Assets.getConfig("starting_discovered_recipes");
        foreach (JSONObject discovered_recipe in recipes.list) {
            JSONObject recipe_object = Assets.all_recipes[discovered_recipe.str];
            addRecipe(recipe_object["object"].str, discovered_recipe.str, null, false);
        }
    }

    /// <summary>
    /// Writes four arrays under the keys objects, new_objects, recipes and new_recipes, which
    /// deSerialize reads back.
    /// </summary>
    public JSONObject serialize() {
        JSONObject result = new JSONObject();
        JSONObject secretsJSON = new JSONObject();
        foreach (Secret secret in objects) {
            secretsJSON.Add(secret.serialize());
        }
        result.AddField("objects", secretsJSON);
        JSONObject newObjectsJSON = new JSONObject();
        foreach (string o in new_objects) {
            JSONObject newObjectJSON = JSONObject.CreateStringObject(o);
            newObjectsJSON.Add(newObjectJSON);
        }
        result.AddField("new_objects", newObjectsJSON);
        JSONObject recipesJSON = new JSONObject();
        foreach (string r in recipes) {
            JSONObject recipeJSON = JSONObject.CreateStringObject(r);
            recipesJSON.Add(recipeJSON);
        }
        result.AddField("recipes", recipesJSON);
        JSONObject newRecipesJSON = new JSONObject();
        foreach (string r in new_recipes) {
            JSONObject newRecipeJSON = JSONObject.CreateStringObject(r);
            newRecipesJSON.Add(new JSONObject((bool)newRecipeJSON));
        }
        result.AddField("new_recipes", newRecipesJSON);
        return result;
    }

    /// <summary>
    /// Replaces all four lists; a value that carries no list leaves its list empty.
    /// </summary>
    public void deSerialize(JSONObject _state) {
        objects = new List<Secret>();
        if (_state["objects"].list != null) {
            foreach (JSONObject o in _state["objects"].list) {
                objects.Add(new Secret(o));
            }
        }
        new_objects = new List<string>();
        if (_state["new_objects"].list != null) {
            foreach (JSONObject o in _state["new_objects"].list) {
                new_objects.Add(o.str);
            }
        }
        recipes = new List<string>();
        if (_state["recipes"].list != null) {
            foreach (JSONObject r in _state["recipes"].list) {
                recipes.Add(r.str);
            }
        }
        new_recipes = new List<string>();
        if (_state["new_recipes"].list != null) {
            foreach (JSONObject r in _state["new_recipes"].list) {
                new_recipes.Add(r.str);
            }
        }
    }

    public void startNewCareer() {}

    /// <summary>
    /// Unseen objects plus unseen recipes.
    /// </summary>
    public int numNewSecrets() {
        return new_objects.Count + new_recipes.Count;
    }

    /// <summary>
    /// Flies a copy of a game object's sprite to the book icon in three stages: brighten, move,
    /// then flash the icon. It does nothing when the icon is missing. wait_fly_animations is raised
    /// here and lowered when stage 2 ends.
    /// </summary>
    public void flyObjectToIcon(DORLERIO_GameObject _gobject) {
        if (_gobject.game.the_ui.ui_book_gfx == null) {
            return;
        }
        GFXSprite _spr = _gobject.createSpriteCopy(true);
        Game _game = _gobject.game;
        _game.extra_animations_layer.addChild(_spr);
        float _ini_x = _spr.x;
        float _ini_y = _spr.y;
        // The destination is the book icon's position converted into the copy's parent space,
        // shifted by half the icon's width and half the copy's height.
        float _dest_x = _spr.gameObject.transform.parent.InverseTransformPoint(_game.the_ui.ui_book_gfx.transform.position).x +
            _game.the_ui.ui_book_gfx.width/2;
        float _dest_y = _spr.gameObject.transform.parent.InverseTransformPoint(_game.the_ui.ui_book_gfx.transform.position).y -
            _spr.height/2;
        int _stage = 0;
        float _offset = 0;
        float _pos = 0;
        float _pos_book = 0;
        bool _played_sound = false;
        wait_fly_animations++;
        latest_fly_animation_time = Time.realtimeSinceStartup;
        ProceduralAnimationFunction _ani_fly = null;
        _ani_fly = (new ProceduralAnimationFunction(
            _game.pa_extra,
            _spr,
            delegate(float _speed) {
                switch (_stage) {
                case 0:
                    // Stage 0 brightens by 20 per frame: 20, 40 and so on up to 240, then 260 is
                    // clamped to 255 on the 13th frame.
                    _offset += 20;
                    if (_offset >= 255) {
                        _offset = 255;
                        _stage = 1;
                    }
                    Funcs.myColorTransform(_spr, Convert.ToInt32(_offset), Convert.ToInt32(_offset), Convert.ToInt32(_offset));
                    break;
                // Stage 1 advances 0.05 per frame along a cosine path, so the move takes 20
                // frames; then the copy is hidden.
                case 1:
                    _pos += 0.05f;
                    if (_pos > 1f) {
                        _pos = 1f;
                    }
                    _spr.x = PA_Funcs.interpolationCosine(_ini_x, _dest_x, _pos);
                    _spr.y = PA_Funcs.interpolationCosine(_ini_y, _dest_y, _pos);
                    if (_pos >= 1f) {
                        _stage = 2;
                        _spr.removeColorTransform();
                        _spr.visible = false;
                    }
                    break;
                // Stage 2 plays the sound once and flashes the book icon following sin(_pos_book)
                // in steps of 0.1, with negatives clamped to 0. It ends once _pos_book passes
                // 3.14, after about 32 frames.
                case 2:
                    if (!_played_sound) {
                        Sounds.play("Discover_New_Item");
                        _played_sound = true;
                    }
                    _pos_book += 0.1f;
                    int col = Convert.ToInt32(255 * Mathf.Sin(_pos_book));
                    if (col < 0)
                        col = 0;
                    Funcs.myColorTransform(_game.the_ui.ui_book_gfx, col, col, col);
                    if ((_pos_book > 3.14)) {
                        _game.the_ui.ui_book_gfx.removeColorTransform();
                        wait_fly_animations--;
                        if (wait_fly_animations < 0)
                            wait_fly_animations = 0;
                        // Zeroing the bounce time makes the next update start a bounce at once.
                        animation_bounce_time = 0;
                        _ani_fly.removeListeners();
                        _spr.destroy();
                    }
                    break;
                }
            },
            null, null
        ));
    }

    /// <summary>
    /// Index of the type in objects, or -1 when absent.
    /// </summary>
    public int objectPosition(string _type) {
        int i = 0;
        foreach (Secret oss in objects) {
            if (oss.type == _type) {
                return i;
            }
            i++;
        }
        return -1;
    }

    /// <summary>
    /// False before the book has been discovered and while in tutorial mode.
    /// </summary>
    public bool canAddStuff() {
        if (!Main.book_of_secrets_discovered) {
            return false;
        }
        if ((Main.game != null) && (Main.game.game_mode == "tutorial")) {
            return false;
        }
        return true;
    }

	//Mark new one; the GameObject, if given, flies to the book
    public void addObject(string _type, DORLERIO_GameObject _gobject = null, bool _add_new_sticker = true, bool _force_new_sticker = false) {
        // Types outside all_secret_objects_names, as well as door and wall, are ignored.
        if (Assets.all_secret_objects_names.IndexOf(_type) == -1) {
            return;
        }
		if (_type == "door" || _type == "wall")
			return;
        if (_force_new_sticker) {
			Main.scribing.trackSecretFound(_type, _add_new_sticker, true);
        }
        // For an object already known, nothing changes unless both flags are set; then it moves to
        // the front and gets a sticker if it lacks one.
        int i = objectPosition(_type);
        if (i != -1) {
            if (_force_new_sticker) {
                if (_add_new_sticker) {
                    Secret _aux_var_s = objects[i];
                    objects.RemoveAt(i);
                    objects.Insert(0, _aux_var_s);
                    if (new_objects.IndexOf(_type) == -1) {
                        new_objects.Add(_type);
                    }
                }
            }
            return;
        }
		// A new object is inserted first, gets a sticker if requested, and flies to the book when
		// a game object is given.
		Main.scribing.trackSecretFound(_type, _add_new_sticker, false);
        Secret os = new Secret(_type, new List<string>());
        objects.Insert(0, os);
        if (_add_new_sticker) {
            new_objects.Add(_type);
        }
        if (_gobject != null) {
            flyObjectToIcon(_gobject);
        }
    }

    public bool hasRecipe(string _type) {
        if (recipes.IndexOf(_type) != -1) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Records a recipe only once. It first makes sure the result object is known, forcing it to
    /// the front with a sticker when _add_new_sticker is set, then attaches the name to the first
    /// Secret of that type. The name is not added to new_recipes here. If addObject ignored the
    /// type, the name still goes into recipes.
    /// </summary>
    public void addRecipe(string _object_type, string _recipe_name, DORLERIO_GameObject _gobject = null, bool _add_new_sticker = true) {
        if (hasRecipe(_recipe_name))
            return;
        addObject(_object_type, null, _add_new_sticker, true);
        foreach (Secret os in objects) {
            if (os.type == _object_type) {
                os.recipes.Add(_recipe_name);
                break;
            }
        }
        recipes.Insert(0, _recipe_name);
        if (_gobject != null) {
            flyObjectToIcon(_gobject);
        }
    }

    /// <summary>
    /// Picks a random unknown formula among those whose result or any ingredient is a discovered
    /// object, or returns null when there is none.
    /// </summary>
    public JSONObject getNextRecepiToGive() {
        List<JSONObject> available = new List<JSONObject>();
        JSONObject jsonRecipes = Assets.getConfig("crafting_formulas");
        foreach (JSONObject rec in jsonRecipes.list) {
            if (objectPosition(rec["object"].str) != -1) {
                available.Add(rec);
            } else {
                // A formula with an unknown result is added once for each known ingredient, so one
                // with several known ingredients is more likely to be picked.
                foreach (JSONObject f in rec["formula"].list) {
                    if (objectPosition(f["type"].str) != -1) {
                        available.Add(rec);
                    }
                }
            }
        }
        List<JSONObject> not_known = new List<JSONObject>();
        foreach (JSONObject r in available) {
            if (!recipes.Contains(r["name"].str)) {
                not_known.Add(r);
            }
        }
        if (not_known.Count == 0)
            return null;
        return not_known[UnityEngine.Random.Range(0, not_known.Count)];
    }

    /// <summary>
    /// The book counts as open while options_menu exists, in either view.
    /// </summary>
    public bool isOpen() {
        return options_menu != null;
    }

	/// <summary>
	/// Adds every secret object and every recipe with stickers, each going through the usual checks
	/// in addObject and addRecipe.
	/// </summary>
	public void fillBook() {
        foreach (string object_type in Assets.all_secret_objects_names) {
            addObject(object_type);
        }
		foreach (string recipe_name in Assets.all_recipes.Keys) {
		    JSONObject recipe = Assets.all_recipes[recipe_name];
		    addRecipe(recipe["object"].str, recipe_name);
		}
    }

    /// <summary>
    /// Menu of the view on screen; it is replaced on each build and null once closed.
    /// </summary>
    SimpleMenu options_menu;

    int current_page; //Variable to save the current page from code

    List<string> recipes = new List<string>(); // What secrets are discovered
    List<string> new_recipes = new List<string>(); // "New" stickers are in the book
    /// <summary>
    /// Filled by createSortedObjectsList and read again there when appending formula results.
    /// </summary>
    Dictionary<string, int> _type_nums = new Dictionary<string, int>(); //Board object counts per type

    GFXSprite layer;
    Game game;

    /// <summary>
    /// Current bounce animation, if any. animation_bounce_time is when the last bounce started, and
    /// latest_fly_animation_time is when the last fly animation started, for the 5 s check in
    /// update.
    /// </summary>
    ProceduralAnimationFunction animation_bounce;
    float animation_bounce_time;
    float latest_fly_animation_time;
}
