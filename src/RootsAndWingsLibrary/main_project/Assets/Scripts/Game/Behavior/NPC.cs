/*
 * Runs one villager character. It keeps that character's relationship progress and yearly status
 * effects in JSON state taken from Main.npcs, chooses how each interaction opens, and animates a
 * relationship meter with one heart per full level. init loads the state and builds the meter
 * once. interact picks exactly one branch from a fixed priority chain (first conversation, effect,
 * hello, trigger, no more actions, gifting). update then steps progress toward targetProgress and
 * runs the level-up, lover and wedding dialogs when a 1000-point boundary is crossed. All dialog
 * text is drawn from translator pools that filterPool narrows by per-entry conditions and
 * filterPoolOnce draws without repeats.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class NPC : Behavior
{
	/// <summary>
	/// Key for this character's entries in Main.npcs, and the value tested by "name=" pool
	/// conditions and by the self-checks in replaceKeywords.
	/// </summary>
	public string name;
	protected bool mirror;
	protected string gender;
	protected List<JSONObject> preferences;
	protected bool no_relationship;
	/// <summary>
	/// Progress the meter is animating toward. update moves state["progress"] up by 20 per call
	/// until it reaches this value, so raising it shows as a gradual climb. Writing
	/// state["progress"] directly jumps instead.
	/// </summary>
	protected int targetProgress;
	protected GFXSprite relationship_container;
	protected GenericAnimationSprite relationship_meter;
	/// <summary>
	/// Set when the character must leave the board. update performs the removal on its next call
	/// while not busy, so removal never cuts into a running level-up sequence.
	/// </summary>
	private bool remove;
	/// <summary>
	/// Idle animation saved just before a gift reaction changes the mood, and restored by
	/// stopInteracting. Null means there is nothing to restore.
	/// </summary>
	private string old_mood;
	public static bool noMaxGiftsPerMission = false;
	public static bool forceWedding = false;
	/// <summary>
	/// Set by interact so that the next loop call schedules the fade-out of the meter.
	/// </summary>
	protected bool firstLoop;
	/// <summary>
	/// True while a level-boundary sequence (level-up rewards, lover or spouse question) is on
	/// screen. While set, update stops advancing progress, repositioning the container, refreshing
	/// hearts and removing the character.
	/// </summary>
	private bool busy;
	/// <summary>
	/// Per-character state, replaced in init by the object from Main.npcs.getNPCState(name). Until
	/// then it is an empty placeholder that the constructor writes into.
	/// </summary>
	protected JSONObject state = new JSONObject();
	protected JSONObject eternalState = new JSONObject();
	
	/// <summary>
	/// Index into this list is state["progress"] / 1000, floored. For example, 2300 gives 2,
	/// "Friends". The lover and spouse thresholds are derived from IndexOf, so reordering entries
	/// moves them.
	/// </summary>
	private List<string> relation_levels = new List<string>() { "Strangers", "Acquaintances", "Friends", "Good Friends", "Great Friends", "Lovers", "Spouses", "Life Companions"	};
	private List<GenericAnimationSprite> hearts = new List<GenericAnimationSprite>();
	/// <summary>
	/// Shared by every NPC instance. interact sets it, and only the completion callback of
	/// hideWhite in stopInteracting clears it. A second interaction stays blocked until that fade
	/// ends.
	/// </summary>
	public static bool interacting = false;

	/// <summary>
	/// History of effect names this character has received. getNextStatusEffect uses it so the same
	/// effect is never rolled twice. The getter repairs a missing or non-array entry and returns
	/// the live list, so calling Add on the result writes straight into state.
	/// </summary>
	protected List<JSONObject> statusEffects {
		get {
			if (!state.HasField("statusEffects"))
			{
				state.AddField("statusEffects", new JSONObject(JSONObject.Type.ARRAY));
			}
			if (state.GetField("statusEffects").list == null)
			{
				state.SetField("statusEffects", new JSONObject(JSONObject.Type.ARRAY));
			}
			return state.GetField("statusEffects").list;
		}
		// Rebuilds a fresh JSON array from the given list and replaces the stored entry with it.
		set {
			JSONObject val = new JSONObject();
			foreach (JSONObject _effect in value)
			{
				val.Add(_effect);
			}
			if (!state.HasField("statusEffects"))
			{
				state.AddField("statusEffects", val);
			} else {
				state.SetField("statusEffects", val);
			}
		}
	}

	/// <summary>
	/// Effects currently applied. The last element is treated as the current one by doStatusEffect
	/// and by the mood logic. When the stored entry has no list, the getter returns a new detached
	/// list. Any change must therefore be assigned back through the setter, as AddActiveEffect and
	/// removeEffect do.
	/// </summary>
	protected List<JSONObject> activeEffects {
		get {
			if (!state.HasField("activeEffects"))
			{
				state.AddField("activeEffects", new JSONObject());
			}
			if (this.state.GetField("activeEffects") == null || this.state.GetField("activeEffects").list == null)
			{
				return new List<JSONObject>();
			}
			return state.GetField("activeEffects").list;
		}
		// Copies the list into a new JSON array and stores it under "activeEffects", adding the
		// field if absent.
		set {
			JSONObject val = new JSONObject();
			foreach (JSONObject _effect in value)
			{
				val.Add(_effect);
			}
			if (!state.HasField("activeEffects"))
			{
				state.AddField("activeEffects", val);
			} else {
				state.SetField("activeEffects", val);
			}
		}
	}

	/// <summary>
	/// Same get/set pattern under "effectState". The getter returns whatever list the stored object
	/// holds, without the null guard used by activeEffects.
	/// </summary>
	protected List<JSONObject> effectState {
		get {
			if (!state.HasField("effectState"))
			{
				state.AddField("effectState", new JSONObject());
			}
			return state.GetField("effectState").list;
		}
		set {
			JSONObject val = new JSONObject();
			foreach (JSONObject _effect in value)
			{
				val.Add(_effect);
			}
			if (!state.HasField("effectState"))
			{
				state.AddField("effectState", val);
			} else {
				state.SetField("effectState", val);
			}
		}
	}

	/// <summary>
	/// True when the key exists in the "npcs_by_obj_name" config map. nameToID does the reverse
	/// lookup.
	/// </summary>
	public static bool isNPCID(string _name)
	{
		JSONObject names = Assets.getConfig("npcs_by_obj_name");
		return names.HasField(_name);
	}

	/// <summary>
	/// Reads the value stored under the given key. An unknown key reports an error and returns an
	/// empty string.
	/// </summary>
	public static string IDToName(string _id)
	{
		JSONObject names = Assets.getConfig("npcs_by_obj_name");
		if (names.HasField(_id))
		{
			return names[_id].str;
		}
		Main.error("shouldn't come here", true);
		return string.Empty;
	}

	/// <summary>
	/// Linear scan of the active effects, comparing each entry's "effect" string exactly against
	/// the argument.
	/// </summary>
	public bool isEffect(string _effect) 
	{
		foreach (JSONObject _active_effect in activeEffects)
		{
			if (string.Equals(_effect, _active_effect["effect"].str))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Removes only the first matching entry, then writes the list back, because the activeEffects
	/// getter may hand out a list detached from state.
	/// </summary>
	protected void removeEffect(string _effect)
	{
		List<JSONObject> val = activeEffects;
		for (int i = 0; i < val.Count; i++)
		{
			if (string.Equals(_effect, val[i]["effect"].str))
			{
				val.RemoveAt(i);
				break;
			}
		}
		activeEffects = val;
	}

	/// <summary>
	/// _mirror and _no_relationship may be null, which leaves both flags false. Name, gender and
	/// preferences are read without checks. Resetting statusEffects here writes into the
	/// placeholder state, which init later replaces.
	/// </summary>
	public NPC(JSONObject _name, JSONObject _mirror, JSONObject _gender, JSONObject _preferences, JSONObject _no_relationship) : base()
	{
		this.name = _name.str;
		mirror = ((_mirror == null) ? false : _mirror.b);
		gender = _gender.str;
		preferences = _preferences.list;
		if (_no_relationship != null)
		{
			no_relationship = _no_relationship.b;
		}
		statusEffects = new List<JSONObject>();
	}
	
	public override void behaviourCreated(DORLERIO_GameObject _gobject)
	{
		init(_gobject);
	}

	/// <summary>
	/// Order matters: state must be loaded and "progress" defaulted before targetProgress is copied
	/// from it. The meter must exist before addStatusEffect and positionRelationshipContainer run.
	/// </summary>
	public override void init(DORLERIO_GameObject _gobject)
	{
		state = Main.npcs.getNPCState(name);
		state.SetField("name", name);
		// A character seen for the first time starts at 0 progress, level "Strangers".
		if (!state.HasField("progress"))
		{
			state.AddField("progress", 0);
		}
		targetProgress = Funcs.JSONToInt(state["progress"]);
		state.SetField("gender", gender);
		keepExtraParts(_gobject);
		this.eternalState = Main.npcs.getEternalNPCState(name);
		// The meter is built only once per instance. Characters flagged no_relationship get no
		// meter, and never roll a yearly effect or reset talk counters here.
		if (!no_relationship && relationship_container == null)
		{
			relationship_container = GFXSprite.GetGFXSprite("Relationship Container");
			relationship_container.scaleX = 0.5f;
			relationship_container.scaleY = 0.5f;
			_gobject.addChild(relationship_container, true);
			relationship_meter = Assets.getGenericGfx("ui_relationship_meter");
			relationship_container.addChild(relationship_meter, true);
			setRelationshipMeterFrame();
			relationship_meter.x -= 0.3f * Main.getScaleX();
			relationship_meter.y += 0.8f * Main.getScaleY();
			setRelationshipMeterHearts(_gobject);
			// The meter starts invisible; interact fades it in and loop fades it out again.
			relationship_meter.alpha = 0f;
			addStatusEffect(_gobject);
			// talkAmount counts gifts given this year, and willShowNoMoreActions compares it to
			// "npc_max_gifts_per_mission". Both counters restart when the stored talkYear differs
			// from the current year.
			if (Funcs.JSONToInt(state["talkYear"]) != Main.current_year)
			{
				state.SetField("talkYear", Main.current_year);
				state.SetField("talkAmount", 0);
			}
			positionRelationshipContainer(_gobject);
		}
		// A character whose wedding has completed is removed on the next update everywhere except
		// in the "boost_room" game mode.
		if (state.HasField("wedding") && Main.game != null && state["wedding"]["weddingDone"].b && !string.Equals(Main.game.game_mode, "boost_room"))
		{
			remove = true;
		}
	}

	/// <summary>
	/// Places the container relative to its own scale. At scaleX 0.5, y = (45 + 10) * scaleY / 100
	/// = 0.55 * scaleY. At the 0.75 used during gifting, y = 0.60 * scaleY, so the container rises
	/// slightly as it grows.
	/// </summary>
	protected void positionRelationshipContainer(DORLERIO_GameObject _gobject)
	{
		relationship_container.x = 0f - 0.12f * Main.getScaleX();
		relationship_container.y = (45f + relationship_container.scaleX * 20f) * Main.getScaleY() / 100f;
	}

	/// <summary>
	/// Appends through the setter, because the list returned by the getter may not be attached to
	/// state.
	/// </summary>
	protected void AddActiveEffect(JSONObject effect)
	{
		List<JSONObject> list = this.activeEffects;
		list.Add(effect);
		activeEffects = list;
	}

	/// <summary>
	/// Applies at most one new status effect per year and then sets the idle animation. A pending
	/// Main.force_effect is applied at once, skips the global cap check and is consumed. Otherwise
	/// a fresh roll happens only on the first call in a new year. The "year" field makes repeated
	/// inits in the same year roll nothing.
	/// </summary>
	protected void addStatusEffect(DORLERIO_GameObject _gobject)
	{
		if (Main.force_effect != null)
		{
			statusEffects.Add(Main.force_effect["effect"]);
			AddActiveEffect(Main.force_effect);
			addGlobalEffect(Main.force_effect, true);
			Main.force_effect = null;
		} else if (Funcs.JSONToInt(state["year"]) != Main.current_year) {
			state["year"] = new JSONObject(Main.current_year);
			JSONObject nextStatusEffect = getNextStatusEffect(_gobject);
			// A "generous2" roll in a year when the first conversation will show is parked in
			// "delayed_status_effect" instead of applied. It is pushed in a later year only if
			// that year's roll returns nothing, and any other outcome clears it.
			if (this.willShowFirstConversation() && nextStatusEffect != null && string.Equals(nextStatusEffect["effect"].str, "generous2"))
			{
				state["delayed_status_effect"] = nextStatusEffect;
			} else {
				if (nextStatusEffect != null)
				{
					pushStatusEffect(nextStatusEffect);
				} else if (state["delayed_status_effect"] != null) {
					pushStatusEffect(state["delayed_status_effect"]);
				}
				state["delayed_status_effect"] = null;
			}
		}
		// "sick" always wins the idle animation. Otherwise the latest active effect sets a sad or
		// happy idle, but only in the year it was added.
		if (this.isEffect("sick"))
		{
			_gobject.setDefaultIdle("sick");
		} else if (activeEffects.Count > 0 && Funcs.JSONToInt(state["year_active_effect_added"]) == Main.current_year) {
			if (string.Equals(activeEffects[activeEffects.Count - 1]["animation"].str, "sad"))
			{
				_gobject.setDefaultIdle("sad");
			} else if (string.Equals(activeEffects[activeEffects.Count - 1]["animation"].str, "happy")) {
				_gobject.setDefaultIdle("happy");
			}
		}
		// The first character found with "death_lover" writes its type, display name and a grave
		// text into the shared "death_lover" record. Later ones leave that record alone, and every
		// such character is still marked for removal.
		if (isEffect("death_lover"))
		{
			if (!Main.npcs.getNPCState("$shared").HasField("death_lover"))
			{
				Main.npcs.getNPCState("$shared")["death_lover"] = new JSONObject();
				Main.npcs.getNPCState("$shared")["death_lover"].AddField("type", _gobject.type);
				Main.npcs.getNPCState("$shared")["death_lover"].AddField("name", NPC.getDisplayname(this.name));
				JSONObject text = this.filterPoolOnce(Assets.translator.getElement("npc_grave_pool"), "npc_grave_pool", true);
				if (text != null)
				{
					Main.npcs.getNPCState("$shared")["death_lover"].AddField("text", text.str);
				} else {
					Main.npcs.getNPCState("$shared")["death_lover"].AddField("text", string.Empty);
				}
			}
			remove = true;
		}
	}

	/// <summary>
	/// Decides whether this character gets an effect this year and, if so, which one. Once per year
	/// a random order of the slots 0 to 5 is stored in shared state. Each of the six listed
	/// character types owns one position, and it may receive an effect only when its slot number is
	/// below "maxEvents". With maxEvents 2, exactly the two types holding slots 0 and 1 are
	/// eligible.
	/// </summary>
	private JSONObject getNextStatusEffect(DORLERIO_GameObject _gobject)
	{
		if (Main.npcs.getNPCState("addStatusEffect")["events"] == null || Funcs.JSONToInt(Main.npcs.getNPCState("addStatusEffect")["year"]) != Main.current_year)
		{
			List<int> input = new List<int>
			{
				1,
				2,
				3,
				4,
				5,
				0
			};
			List<int> list = new List<int>();
			// Draws from the remaining numbers and removes each pick, so the stored list is a
			// permutation of 0 to 5 with no repeats.
			while (input.Count > 0)
			{
				int index = Funcs.randomNumber(0, input.Count - 1);
				list.Add(input[index]);
				input.RemoveAt(index);
			}
			Main.npcs.getNPCState("addStatusEffect").SetField("year", Main.current_year);
			JSONObject val = new JSONObject();
			foreach (int item in list)
			{
				val.Add(item);
			}
			Main.npcs.getNPCState("addStatusEffect").SetField("events", val);
			// The yearly cap is a pool draw from the "max_effects_this_year" config, read from the
			// chosen entry's "max" field.
			Main.npcs.getNPCState("addStatusEffect").SetField("maxEvents", filterPoolOnce(Assets.getConfig("max_effects_this_year"), "max_effects_this_year", false)["max"]);
		}
		List<string> val2 = new List<string>
		{
			"npc_girl_flower",
			"npc_girl_nature",
			"npc_girl_archer",
			"npc_boy_yodel",
			"npc_boy_hunter",
			"npc_boy_prodigy"
		};
		// The position of this character's type in the list selects which slot number applies to
		// it.
		int i = val2.IndexOf(_gobject.type);
		bool flag = Funcs.JSONToInt(Main.npcs.getNPCState("addStatusEffect")["events"].list[i]) < Funcs.JSONToInt(Main.npcs.getNPCState("addStatusEffect")["maxEvents"]);
		// Candidate effects must pass the pool conditions. Effects this character has already had,
		// or that have hit their per-career or per-year global limits, are then dropped.
		List<JSONObject> list2 = filterPool(Assets.getConfig("effect_pool"), false);
		for (int j = 0; j < list2.Count; j++)
		{
			if (this.statusEffects != null && (statusEffects.IndexOf(list2[j]["effect"]) != -1 || !NPC.canDoGlobalEffect(list2[j])))
			{
				list2.RemoveRange(j, 1);
				// Stepping back after RemoveRange keeps the next element, which has shifted into
				// slot j, from being skipped.
				j--;
			}
		}
		JSONObject result = null;
		if (list2.Count > 0 && flag)
		{
			// Each remaining effect is weighted by its "chance" field, default 1. For example,
			// chances 1 and 3 give the second effect three times the weight of the first.
			Dictionary<JSONObject, float> dictionary = new Dictionary<JSONObject, float>();
			foreach (JSONObject item2 in list2)
			{
				float num = 1f;
				if (item2.HasField("chance"))
				{
					num = item2["chance"].f;
				}
				dictionary.Add(item2, num);
			}
			result = Funcs.weightedRandomJSON(dictionary);
		}
		return result;
	}

	/// <summary>
	/// Records the effect in the history, makes it the current active effect, stamps the year it
	/// was added and counts it in the global limits. Clearing "effect_displayed" lets canShowEffect
	/// announce it on the next interaction. A "sick" effect also starts the medicine clock that
	/// "years_since_medicine" conditions measure from.
	/// </summary>
	private void pushStatusEffect(JSONObject _status_effect)
	{
		statusEffects.Add(_status_effect["effect"]);
		AddActiveEffect(_status_effect);
		state.SetField("year_active_effect_added", Main.current_year);
		addGlobalEffect(_status_effect);
		state.SetField("effect_displayed", false);
		if (string.Equals(_status_effect["effect"].str, "sick"))
		{
			state.SetField("year_last_medicine", Main.current_year);
		}
	}

	/// <summary>
	/// Ensures the shared counter tree exists: effects → career number as a string → { "career":
	/// {}, "years": { year as a string: {} } }. Later readers can then index it without null
	/// checks.
	/// </summary>
	private static void initEffectsState()
	{
		if (Main.npcs.getNPCState("$shared")["effects"] == null)
		{
			Main.npcs.getNPCState("$shared")["effects"] = new JSONObject();
		}
		JSONObject val = Main.npcs.getNPCState("$shared")["effects"];
		if (!val.HasField("" + Main.current_career) || val["" + Main.current_career] == null)
		{
			val["" + Main.current_career] = new JSONObject();
			val["" + Main.current_career].AddField("career", new JSONObject());
			val["" + Main.current_career].AddField("years", new JSONObject());
		}
		JSONObject val2 = val["" + Main.current_career];
		if (val2["years"]["" + Main.current_year] == null)
		{
			val2["years"]["" + Main.current_year] = new JSONObject();
		}
	}

	/// <summary>
	/// Checks the shared counters against the effect's "max_per_career" and "max_per_year". With
	/// max_per_year 1 and one use already counted this year, it returns false. It also creates zero
	/// counters for unseen effects, so it writes to shared state even when only asked.
	/// </summary>
	private static bool canDoGlobalEffect(JSONObject _effect)
	{
		initEffectsState();
		JSONObject val = Main.npcs.getNPCState("$shared")["effects"];
		JSONObject val2 = val["" + Main.current_career];
		if (!val2["career"].HasField(_effect["effect"].str))
		{
			val2["career"].AddField(_effect["effect"].str, 0);
		}
		if (Funcs.JSONToInt(val2["career"][_effect["effect"].str]) >= Funcs.JSONToInt(_effect["max_per_career"]))
		{
			return false;
		}
		if (!val2["years"]["" + Main.current_year].HasField(_effect["effect"].str))
		{
			val2["years"]["" + Main.current_year].AddField(_effect["effect"].str, 0);
		}
		if (Funcs.JSONToInt(val2["years"]["" + Main.current_year][_effect["effect"].str]) >= Funcs.JSONToInt(_effect["max_per_year"]))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Bumps both the career and the year counter by one. Unless _dont_error is set, going past a
	/// cap reports an error but still counts. An effect with "death_scene_text" also adds a life
	/// event at its given priority.
	/// </summary>
	private static void addGlobalEffect(JSONObject _effect, bool _dont_error = false)
	{
		if (!_dont_error && !canDoGlobalEffect(_effect))
		{
			Main.error("shouldn't get here", true);
		}
		initEffectsState();
		Main.npcs.getNPCState("$shared")["effects"]["" + Main.current_career]["career"].SetField(_effect["effect"].str, Funcs.JSONToInt(Main.npcs.getNPCState("$shared")["effects"]["" + Main.current_career]["career"].GetField(_effect["effect"].str)) + 1);
		Main.npcs.getNPCState("$shared")["effects"]["" + Main.current_career]["years"]["" + Main.current_year].SetField(_effect["effect"].str, Funcs.JSONToInt(Main.npcs.getNPCState("$shared")["effects"]["" + Main.current_career]["years"]["" + Main.current_year].GetField(_effect["effect"].str)) + 1);
		if (_effect.HasField("death_scene_text"))
		{
			Main.npcs.addLifeEvent(_effect["death_scene_text"].str, Funcs.JSONToInt(_effect["death_scene_text_priority"]));
		}
	}

	/// <summary>
	/// Announces the latest active effect with its fx and a dialog from that effect's text pool. It
	/// applies the effect's consequence when the dialog closes, then calls _done. "death_lover" has
	/// no dialog, so _done runs immediately.
	/// </summary>
	protected string doStatusEffect(DORLERIO_GameObject _gobject, nonReturnDelegate _done)
	{
		state.SetField("effect_displayed", true);
		if (isEffect("death_lover"))
		{
			if (_done != null)
			{
				_done();
			}
			return "death_lover";
		}
		string text = "npc_effect_" + activeEffects[activeEffects.Count - 1]["effect"].str + "_pool";
		// "generous2" shares the text pool of "generous".
		if (string.Equals(activeEffects[activeEffects.Count - 1]["effect"].str, "generous2"))
		{
			text = "npc_effect_generous_pool";
		}
		// The first time this character announces generosity, a dedicated pool is used instead,
		// and "shown_generous" keeps that to once.
		if (string.Equals(text, "npc_effect_generous_pool") && (!state.HasField("shown_generous") || !state["shown_generous"].b))
		{
			text = "npc_effect_first_generous_pool";
			state.SetField("shown_generous", true);
		}
		JSONObject text2 = this.filterPoolOnce(Assets.translator.getElement(text), text, true);
		string _text = string.Empty;
		if (text2 != null)
		{
			_text = text2.str;
		}
		_text = Assets.translator.replaceParameters(_text, new List<string>
		{
			getDisplayname(name)
		});
		_gobject.game.the_ui.doStatusEffect(activeEffects[activeEffects.Count - 1]["fx"].str);
		// Everything below runs after the dialog closes, so the return value further down is
		// produced before any of it happens.
		_gobject.game.the_ui.showDialog(_text, _gobject, activeEffects[activeEffects.Count - 1]["animation"].str, new List<DialogOption>(), () => {
			if (string.Equals(activeEffects[activeEffects.Count - 1]["fx"].str, "dark_alone"))
			{
				remove = true;
			}
			if (string.Equals(activeEffects[activeEffects.Count - 1]["effect"].str, "betrayal"))
			{
				// Betrayal sets progress and target to 1000, the "Acquaintances" level, whatever
				// the level was. Because both change together, the meter jumps rather than
				// animates.
				state.SetField("progress", 1000);
				targetProgress = 1000;
				_gobject.game.the_ui.showCutScene(Assets.translate("effect_relation_reduced", new List<string>
				{
					getDisplayname(name),
					translateRelation(relation_levels[(int)Mathf.Floor(state["progress"].f / 1000f)])
				}), () => {
					if (_done != null)
					{
						_done();
					}
				});
			} else if (string.Equals(activeEffects[activeEffects.Count - 1]["effect"].str, "jealousy")) {
				// Jealousy drops one level, clamped at 0. Progress 2500 becomes 1500
				// ("Acquaintances") and 800 becomes 0. targetProgress is reduced by the same 1000
				// without the clamp.
				if (Funcs.JSONToInt(state.GetField("progress")) - 1000 > 0)
				{
					state.SetField("progress", Funcs.JSONToInt(state.GetField("progress")) - 1000);
				} else {
					state.SetField("progress", 0);
				}
				targetProgress -= 1000;
				_gobject.game.the_ui.showCutScene(Assets.translate("effect_relation_reduced", new List<string>
				{
					getDisplayname(name),
					translateRelation(relation_levels[(int)Mathf.Floor(state["progress"].f / 1000f)])
				}), () => {
					if (_done != null)
					{
						_done();
					}
				});
			} else if (string.Equals(activeEffects[activeEffects.Count - 1]["effect"].str, "biased")) {
				if (Funcs.JSONToInt(state.GetField("progress")) - 1000 > 0)
				{
					state.SetField("progress", Funcs.JSONToInt(state.GetField("progress")) - 1000);
				} else {
					state.SetField("progress", 0);
				}
				targetProgress -= 1000;
				_gobject.game.the_ui.showCutScene(Assets.translate("effect_relation_reduced", new List<string>
				{
					getDisplayname(name),
					translateRelation(relation_levels[(int)Mathf.Floor(state["progress"].f / 1000f)])
				}), () => {
					if (_done != null)
					{
						_done();
					}
				});
			} else if (string.Equals(activeEffects[activeEffects.Count - 1]["effect"].str, "generous") || string.Equals(activeEffects[activeEffects.Count - 1]["effect"].str, "generous2") || (string.Equals(activeEffects[activeEffects.Count - 1]["effect"].str, "boost") && Main.boosts.getRandomSeenBoostToGive() == null)) {
				_gobject.game.the_ui.showInventory(() => {
					List<string> list = new List<string>
					{
						"copper",
						"rice",
						"berry",
						"rabbit"
					};
					int num3 = (int)(UnityEngine.Random.value * (float)list.Count);
					string text3 = list[num3];
					int num4 = 1;
					_gobject.game.the_ui.floatInventoryItemFromPos(text3, num4, _gobject.transform.position.x, _gobject.transform.position.y, () => {
						if (_done != null)
						{
							_done();
						}
					});
					Main.scribing.trackGiftReceived(_gobject.type, "resource", text3, num4);
				});
				removeEffect("bad_match");
			} else if (string.Equals(activeEffects[activeEffects.Count - 1]["effect"].str, "boost")) {
				// The boost floats from the character's position converted into the UI layer's
				// space, and its info panel follows.
				Vector3 _world_pos = _gobject.game.the_ui.layer_ui.transform.InverseTransformPoint(_gobject.transform.position);
				string _reward = Main.boosts.getRandomSeenBoostToGive();
				_gobject.game.the_ui.floatItemToHero(_reward, _world_pos.x, _world_pos.y, () => {
					_gobject.game.the_ui.showBoostInfo(new DORLERIO_GameObject(_reward), null, true, () => {
						_gobject.requestAnimation("bump", 1, 0, 0, null, false, true);
						if (_done != null)
						{
							_done();
						}
					});
				});
			} else if (_done != null) {
				_done();
			}
		});
		// Returns the name of the announced effect at once, for tracking by the caller, while the
		// dialog is still open.
		return activeEffects[activeEffects.Count - 1]["effect"].str;
	}
	
	public bool willDoConversationBeforeGifting()
	{
		// True when any conversation branch would run ahead of the gifting menu.
		return this.willShowEffect() || this.willShowFirstConversation() || this.willShowHello();
	}
	
	/// <summary>
	/// Reads a flag kept in the eternal state, so it tracks a first conversation across everything
	/// that state outlives.
	/// </summary>
	public bool firstConversationEver()
	{
		if (!this.eternalState.HasField("first_conversation_first"))
		{
			return true;
		}
		return !this.eternalState["first_conversation_first"].b;
	}
	
	/// <summary>
	/// True for the very first conversation ever. Otherwise it is true when the level equals the
	/// one recorded at the last first conversation (or none is recorded), no conversation happened
	/// this year, and the game is not in career 1 or later at year 0.
	/// </summary>
	public bool willShowFirstConversation()
	{
		bool flag = true;
		if (this.state.HasField("first_conversation_relation"))
		{
			flag = string.Equals(this.state["first_conversation_relation"].str, this.relation_levels[(int)Mathf.Floor(this.state["progress"].f / 1000f)]);
		}
		bool flag2 = !(Funcs.JSONToInt(this.state["conversation_year"]) == Main.current_year);
		return this.firstConversationEver() || (flag && flag2 && (Main.current_career == 0 || Main.current_year > 0));
	}
	
	public bool willShowEffect()
	{
		// An effect is shown only when a first conversation is not due; interactFirstConversation
		// forwards to it separately.
		return !this.willShowFirstConversation() && this.canShowEffect();
	}
	
	/// <summary>
	/// True when a forced effect is pending, or when at least one effect is active and the latest
	/// has not yet been displayed.
	/// </summary>
	private bool canShowEffect()
	{
		bool flag = false;
		if (this.state.HasField("effect_displayed"))
		{
			flag = this.state["effect_displayed"].b;
		}
		int num = 0;
		if (this.activeEffects != null)
		{
			num = this.activeEffects.Count;
		}
		return Main.force_effect != null || (num > 0 && !flag);
	}
	
	public bool willShowHello()
	{
		// A hello is due when no conversation is recorded for the current year and neither a first
		// conversation nor an effect is pending.
		return !this.willShowEffect() && !this.willShowFirstConversation() && (!this.state.HasField("conversation_year") || !(Funcs.JSONToInt(this.state["conversation_year"]) == Main.current_year));
	}
	
	public bool willDoTrigger()
	{
		// The six will... checks each negate the earlier ones, so exactly one of them is true at
		// any moment. interact tests them in the same order.
		return !this.willShowEffect() && !this.willShowFirstConversation() && !this.willShowHello() && this.canDoTrigger();
	}
	
	public bool willShowNoMoreActions()
	{
		// No actions are left when this year's gift count has reached the config cap (unless
		// noMaxGiftsPerMission is set), when the player has no resources at all, or for
		// no_relationship characters.
		return !this.willShowEffect() && !this.willShowFirstConversation() && !this.willShowHello() && !this.willDoTrigger() && ((Funcs.JSONToInt(this.state["talkAmount"]) >= Funcs.JSONToInt(Assets.getConfig("npc_max_gifts_per_mission")) && !NPC.noMaxGiftsPerMission) || !Main.resources.hasAnyResource() || this.no_relationship);
	}
	
	public bool willShowGifting()
	{
		return !this.willShowEffect() && !this.willShowFirstConversation() && !this.willShowHello() && !this.willDoTrigger() && !this.willShowNoMoreActions();
	}

	/// <summary>
	/// Entry point when the player talks to the character. It shows the white overlay with hero and
	/// character highlighted and fades the meter in. It then runs one branch, or, with a wedding
	/// pending, only restores the saved target so update can finish the wedding.
	/// </summary>
	public override void interact(DORLERIO_GameObject _gobject)
	{
		// Debug switch: moves progress to 50 below the Spouses threshold (6 * 1000 - 50 = 5950) so
		// the next gains trigger the spouse question. It fires once and then clears itself.
		if (NPC.forceWedding && Funcs.JSONToInt(state["progress"]) != relation_levels.IndexOf("Spouses") * 1000 - 50)
		{
			NPC.forceWedding = false;
			targetProgress = relation_levels.IndexOf("Spouses") * 1000 - 50;
			state.SetField("progress", targetProgress);
		}
		old_mood = null;
		// Any interaction already running, whether with a mayor, a doctor, another NPC or a
		// light-together scene, blocks this one. Both old_mood and forceWedding have already been
		// handled above by then.
		if (Mayor.interacting || Doctor.interacting || NPC.interacting || Main.talk_to_mayor || Game_UI.doingLightTogether)
		{
			return;
		}
		NPC.interacting = true;
		_gobject.game.the_ui.showWhite(16777215u);
		_gobject.game.the_ui.addWhiteObject(_gobject.game.hero);
		_gobject.game.the_ui.addWhiteObject(_gobject);
		firstLoop = true;
		if (!no_relationship)
		{
			DOTween.To(() => relationship_meter.alpha, delegate(float x)
			{
				relationship_meter.alpha = x;
			}, 1f, 1f).SetEase(Ease.Linear).SetId(relationship_meter);
		}
		// Restoring the saved target makes update climb back over the Spouses boundary, where
		// weddingDone is set and relationUp runs.
		if (state.HasField("wedding") && !state["wedding"]["weddingDone"].b)
		{
			targetProgress = Funcs.JSONToInt(state["wedding"]["targetProgress"]);
		} else if (willShowFirstConversation()) {
			interactFirstConversation(_gobject);
		} else if (willShowEffect()) {
			interactEffect(_gobject);
		} else if (willShowHello()) {
			interactHello(_gobject);
		} else if (willDoTrigger()) {
			interactTrigger(_gobject);
		} else if (willShowNoMoreActions()) {
			interactNoMoreActions(_gobject);
		} else {
			interactGifting(_gobject);
		}
	}
	
	/// <summary>
	/// Marks the first conversation as done in both stores and records the current level and year.
	/// willShowFirstConversation will not fire again until a later year at the same level. If an
	/// effect is waiting, it is shown instead of the first-conversation text.
	/// </summary>
	private void interactFirstConversation(DORLERIO_GameObject _gobject)
	{
		eternalState.SetField("first_conversation_first", true);
		state.SetField("first_conversation_relation", relation_levels[(int)Mathf.Floor(state["progress"].f / 1000f)]);
		state.SetField("conversation_year", Main.current_year);
		if (canShowEffect())
		{
			interactEffect(_gobject);
			return;
		}
		JSONObject text = this.filterPoolOnce(Assets.translator.getElement("npc_first_conversation_pool"), "npc_first_conversation_pool", true);
		string _text = string.Empty;
		if (text != null && text.str != null)
		{
			_text = text.str;
		}
		_text = Assets.translator.replaceParameters(_text, new List<string>
		{
			NPC.getDisplayname(name)
		});
		// After the dialog, a pending effect still takes priority, then gifting if allowed.
		// Otherwise the interaction ends.
		_gobject.game.the_ui.showDialog(_text, _gobject, "talk", new List<DialogOption>(), () => {
			if (this.canShowEffect())
			{
				this.interactEffect(_gobject);
			} else if (willShowGifting()) {
				interactGifting(_gobject);
			} else {
				stopInteracting(_gobject);
			}
		});
		Main.scribing.trackNPCInteraction(_gobject.type, "first_conversation", null);
	}
	
	/// <summary>
	/// A forced effect is applied here first, so doStatusEffect always finds it as the latest
	/// active effect.
	/// </summary>
	private void interactEffect(DORLERIO_GameObject _gobject) {
		if (Main.force_effect != null)
		{
			addStatusEffect(_gobject);
		}
		string text = doStatusEffect(_gobject, () => {
			// Counts as this year's conversation, so no hello follows later this year.
			state.SetField("conversation_year", Main.current_year);
			if (willShowGifting() && (Object.Equals(activeEffects[activeEffects.Count - 1]["effect"], "generous") || Object.Equals(activeEffects[activeEffects.Count - 1]["effect"], "generous2")))
			{
				interactGifting(_gobject);
			} else {
				stopInteracting(_gobject);
			}
		});
		Main.scribing.trackNPCInteraction(_gobject.type, "status_effect", text);
	}
	
	/// <summary>
	/// Greets the character. Closing the dialog records this year's conversation and continues to
	/// gifting when allowed.
	/// </summary>
	private void interactHello(DORLERIO_GameObject _gobject)
	{
		JSONObject text = this.filterPoolOnce(Assets.translator.getElement("npc_hello_pool"), "npc_hello_pool", true);
		string _text = string.Empty;
		if (text != null)
		{
			_text = text.str;
		}
		_text = Assets.translator.replaceParameters(_text, new List<string>
		{
			getDisplayname(name)
		});
		_gobject.game.the_ui.showDialog(_text, _gobject, "talk", new List<DialogOption>(), () => {
			state.SetField("conversation_year", Main.current_year);
			if (willShowGifting())
			{
				interactGifting(_gobject);
			} else {
				stopInteracting(_gobject);
			}
		});
		Main.scribing.trackNPCInteraction(_gobject.type, "hello", null);
	}
	
	/// <summary>
	/// Shown when the gift cap is reached, the player has nothing to give, or the character has no
	/// relationship. It always ends the interaction.
	/// </summary>
	private void interactNoMoreActions(DORLERIO_GameObject _gobject)
	{
		JSONObject text = this.filterPoolOnce(Assets.translator.getElement("npc_no_more_actions_pool"), "npc_no_more_actions_pool", true);
		string _text = string.Empty;
		if (text != null)
		{
			_text = text.str;
		}
		_gobject.game.the_ui.showDialog(_text, _gobject, "talk", new List<DialogOption>(), () => {
			stopInteracting(_gobject);
		});
		Main.scribing.trackNPCInteraction(_gobject.type, "no_more_actions", null);
	}

	/// <summary>
	/// Multiplier applied to a gift's worth. Until the first gift has been given to any character,
	/// every resource counts as 2. After that, the value is taken from preferences at the
	/// resource's index in resource_types. Medicine is worth 0 unless this character is sick.
	/// </summary>
	private float getPreferenceModifier(string _resource_type)
	{
		float num;
		if (Main.npcs.getNPCState("$gifted_first_gift").HasField("gifted_first_gift"))
		{
			num = preferences[DORLERIOResources.resource_types.IndexOf(_resource_type)].f;
		} else {
			num = 2f;
		}
		if (string.Equals(_resource_type, "medicine") && !isEffect("sick"))
		{
			num = 0f;
		}
		return num;
	}

	/// <summary>
	/// Maps the modifier to one of three colours, for equal to 1, below 1 and above 1. The fallback
	/// -1 is reached only when no comparison holds.
	/// </summary>
	private int getPreferenceColorSelected(string _resource_type)
	{
		if (getPreferenceModifier(_resource_type) == 1f)
		{
			return 16777215;
		}
		if (getPreferenceModifier(_resource_type) < 1f)
		{
			return 16711680;
		}
		if (getPreferenceModifier(_resource_type) > 1f)
		{
			return 14548872;
		}
		return -1;
	}

	private int getPreferenceColorUnselected(string _resource_type)
	{
		if (getPreferenceModifier(_resource_type) == 1f)
		{
			return 0;
		}
		if (getPreferenceModifier(_resource_type) < 1f)
		{
			return 16711680;
		}
		if (getPreferenceModifier(_resource_type) > 1f)
		{
			return 6725632;
		}
		return -1;
	}
	
	/// <summary>
	/// Opens the inventory and a help box offering goodbye plus one option per resource the player
	/// owns. Choosing a resource runs nextStep, which plays the gift, converts it into relationship
	/// progress and either ends the interaction or leaves it to update's level-up sequence.
	/// </summary>
	private void interactGifting(DORLERIO_GameObject _gobject)
	{
		ResourceSpecificDelegate nextStep = delegate(string _resource_type)
		{
			state.SetField("gifted_once", true);
			Main.game.the_ui.hideHelpBox();
			Sounds.playIfExists("Give_" + _resource_type, "Give_generic");
			float _preference_modifier = getPreferenceModifier(_resource_type);
			string _cut_scene_text;
			// The very first gift to any character uses the "npc_first_gift_" pools and sets the
			// shared flag. That flag also ends the flat 2x modifier in getPreferenceModifier.
			if (Main.npcs.getNPCState("$gifted_first_gift").HasField("gifted_first_gift"))
			{
				JSONObject text = this.filterPoolOnce(Assets.translator.getElement("npc_is_gifted_" + _resource_type + "_pool"), "npc_is_gifted_" + _resource_type + "_pool", true);
				_cut_scene_text = string.Empty;
				if (text != null)
				{
					_cut_scene_text = text.str;
				}
				_cut_scene_text = Assets.translator.replaceParameters(_cut_scene_text, new List<string>
				{
					getDisplayname(name)
				});
			} else {
				Main.npcs.getNPCState("$gifted_first_gift").SetField("gifted_first_gift", true);
				JSONObject text2 = this.filterPoolOnce(Assets.translator.getElement("npc_first_gift_" + _resource_type + "_pool"), "npc_first_gift_" + _resource_type + "_pool", true);
				_cut_scene_text = string.Empty;
				if (text2 != null)
				{
					_cut_scene_text = text2.str;
				}
				_cut_scene_text = Assets.translator.replaceParameters(_cut_scene_text, new List<string>
				{
					getDisplayname(name)
				});
			}
			// The gift is capped by the per-resource size from config. With a max of 4 and 3
			// owned, 3 units float out. A full gift counts 1000 * modifier points before curve
			// scaling.
			int _max_gift_size = Funcs.JSONToInt(Assets.getConfig("gift_sizes")[DORLERIOResources.resource_types.IndexOf(_resource_type)]);
			int _gift_size = Mathf.Min(Main.resources.getResource(_resource_type), _max_gift_size);
			_gobject.game.the_ui.floatInventoryItemToPos(_resource_type, -1 * _gift_size, _gobject.gameObject.transform.position.x, _gobject.gameObject.transform.position.y, () => {
				_gobject.game.the_ui.hideInventory();
				_gobject.requestAnimation("bump", 1, 0, 0, null, false, true);
				// Stores the current idle so stopInteracting can restore it. A sick character
				// keeps the sick idle and stores nothing, because there is nothing to restore
				// afterwards.
				old_mood = _gobject.defaultIdle;
				string mood = "idle";
				if (!string.Equals(old_mood, "sick"))
				{
					if (_preference_modifier > 1f)
					{
						mood = "happy";
					} else if (_preference_modifier < 1f) {
						mood = "sad";
					}
				} else {
					mood = "sick";
					old_mood = null;
				}
				_gobject.setDefaultIdle(mood, true);
				_gobject.game.the_ui.showGiftCutScene(_cut_scene_text, _gobject, _gobject.getMoodAnimation("talk"), () => {
					_gobject.requestAnimation("bump", 1, 0, 0, null, false, true);
					int _extra_progress = 0;
					// Raw worth, e.g. modifier 2, gift 3 of max 4 gives 1500. The loop spends it
					// level by level using "npc_leveling_curve". With a curve starting 0, 1, 3 and
					// progress 0, level 0 costs 1000 and absorbs all 1000 room, leaving 500. Level
					// 1 costs 2000, so 500 buys 250, for 1250 in total.
					int n = (int)(_preference_modifier * 1000f * ((float)_gift_size / (float)_max_gift_size));
					while (n > 0)
					{
						int piece = Funcs.JSONToInt(Assets.getConfig("npc_leveling_curve")[(int)Mathf.Floor((state["progress"].f + _extra_progress) / 1000f) + 1]) * 1000 - Funcs.JSONToInt(Assets.getConfig("npc_leveling_curve")[(int)Mathf.Floor((state["progress"].f + _extra_progress) / 1000f)]) * 1000;
						// The room left in a level is taken from the stored progress alone,
						// without adding the progress already gained in this loop.
						int max = (int)(1000f - state["progress"].f % 1000f);
						float share = (float)n / (float)piece * 1000f;
						if (share > max)
						{
							share = max;
							n -= (int)((float)max / 1000f * (float)piece);
							_extra_progress += max;
						} else {
							_extra_progress += (int)share;
							n = 0;
						}
					}
					// Effect multipliers are applied after the curve: "true_love" doubles,
					// "bad_match" halves, and medicine to a healthy character gives nothing.
					if (isEffect("true_love"))
					{
						_extra_progress *= 2;
					}
					if (isEffect("bad_match"))
					{
						_extra_progress = (int)(0.5f * (float)_extra_progress);
					}
					if (string.Equals(_resource_type, "medicine") && !isEffect("sick"))
					{
						_extra_progress = 0;
					}
					// Grows the container to 0.75 and then adds the gain to targetProgress. If the
					// new target does not reach a new heart, the interaction ends here. Otherwise
					// update's boundary crossing continues it through relationUp.
					nonReturnDelegate giftingDone = () => {
						_gobject.game.the_ui.skipTween(relationship_container, 0.5f, () => relationship_container.scaleX, delegate(float x)
						{
							relationship_container.scaleX = x;
						}, 0.75f, true);
						_gobject.game.the_ui.skipTween(relationship_container, 0.5f, () => relationship_container.scaleY, delegate(float x)
						{
							relationship_container.scaleY = x;
						}, 0.75f, true).OnComplete(() => {
							targetProgress += _extra_progress;
							if ((int)Mathf.Floor(targetProgress / 1000f) <= hearts.Count)
							{
								stopInteracting(_gobject);
							}
						});
					};
					if (!state.HasField("talkAmount"))
					{
						state.SetField("talkAmount", 0);
					}
					// Counts the gift toward this year's cap, whether or not it earned any
					// progress.
					state["talkAmount"].i++;
					// A sick character gains nothing from any gift except medicine. Medicine
					// restarts the "years_since_medicine" clock.
					if (isEffect("sick"))
					{
						if (string.Equals(_resource_type, "medicine"))
						{
							state.SetField("year_last_medicine", Main.current_year);
							Main.scribing.trackCureNPC();
							giftingDone();
						} else {
							_extra_progress = 0;
							giftingDone();
						}
					} else {
						giftingDone();
					}
					Main.scribing.trackGiftGiven(_gobject.type, _resource_type, _gift_size, _extra_progress);
				});
			});
		};
		_gobject.game.the_ui.showInventory();
		_gobject.game.game_controls.resetKeyboardBuffer(false);
		// Bump first, then loop into the talk animation while the menu is open.
		_gobject.requestAnimation("bump", 1, 0, 0, () => {
			_gobject.requestAnimation("talk", 1, 0, 0, null, false, true);
		}, true, true);
		// Goodbye is always offered first. Each resource option appears only when at least one
		// unit is owned, coloured by how much this character values it.
		List<DialogOption> list = new List<DialogOption>();
		list.Add(new DialogOption(Assets.translate("npc_goodbye"), () => {
			stopInteracting(_gobject);}, 0, 0, string.Empty, false));
		if (Main.resources.getResource("copper") > 0)
		{
			list.Add(new DialogOption(Assets.translate("npc_share_copper"), () => {
				nextStep.Invoke("copper");
			}, getPreferenceColorUnselected("copper"), getPreferenceColorSelected("copper")));
		}
		if (Main.resources.getResource("rice") > 0)
		{
			list.Add(new DialogOption(Assets.translate("npc_share_rice"), () => {
				nextStep.Invoke("rice");
			}, getPreferenceColorUnselected("rice"), getPreferenceColorSelected("rice")));
		}
		if (Main.resources.getResource("berry") > 0)
		{
			list.Add(new DialogOption(Assets.translate("npc_share_berries"), () => {
				nextStep.Invoke("berry");
			}, getPreferenceColorUnselected("berry"), getPreferenceColorSelected("berry")));
		}
		if (Main.resources.getResource("rabbit") > 0)
		{
			list.Add(new DialogOption(Assets.translate("npc_share_rabbits"), () => {
				nextStep.Invoke("rabbit");
			}, getPreferenceColorUnselected("rabbit"), getPreferenceColorSelected("rabbit")));
		}
		if (Main.resources.getResource("medicine") > 0)
		{
			list.Add(new DialogOption(Assets.translate("npc_share_medicine"), () => {
				nextStep.Invoke("medicine");
			}, getPreferenceColorUnselected("medicine"), getPreferenceColorSelected("medicine")));
		}
		string _text = string.Empty;
		JSONObject text = this.filterPoolOnce(Assets.translator.getElement("npc_greeting_pool"), "npc_greeting_pool", true);
		if (text != null)
		{
			_text = text.str;
		}
		_gobject.game.the_ui.showHelpBox(_text, _gobject.transform.position.x, _gobject.transform.position.y, list, 50, getDisplayname(name), () => {
			stopInteracting(_gobject);
		}, false, "left", 0);
		Main.scribing.trackNPCInteraction(_gobject.type, "gifting", null);
	}

	/// <summary>
	/// Returns this character's display name in the current language, generated once per language
	/// and cached under "display_name2" in the per-run state. The same name is then reused for the
	/// rest of the run.
	/// </summary>
	public static string getDisplayname(string _name)
	{
		if (!Main.npcs.getNPCState(_name).HasField("display_name2"))
		{
			Main.npcs.getNPCState(_name).AddField("display_name2", new JSONObject());
		}
		if (!Main.npcs.getNPCState(_name)["display_name2"].HasField(Assets.getCurrentLanguageName()))
		{
			Main.npcs.getNPCState(_name)["display_name2"].AddField(Assets.getCurrentLanguageName(), NPC.generateDisplayName(_name));
		}
		return Main.npcs.getNPCState(_name)["display_name2"][Assets.getCurrentLanguageName()].str;
	}

	/// <summary>
	/// Same cache as getDisplayname, but written with SetField rather than AddField.
	/// </summary>
	private static string getDisplayName(string _name)
	{
		if (!Main.npcs.getNPCState(_name).HasField("display_name2"))
		{
			Main.npcs.getNPCState(_name).SetField("display_name2", new JSONObject());
		}
		if (!Main.npcs.getNPCState(_name)["display_name2"].HasField(Assets.getCurrentLanguageName()))
		{
			Main.npcs.getNPCState(_name)["display_name2"].SetField(Assets.getCurrentLanguageName(), NPC.generateDisplayName(_name));
		}
		return Main.npcs.getNPCState(_name)["display_name2"][Assets.getCurrentLanguageName()].str;
	}

	/// <summary>
	/// Picks a display name from the translated list "npc_names_" plus the name with spaces
	/// replaced by underscores. A missing key is reported and an empty list yields an empty string.
	/// The returned name is a uniform random pick from the whole list, whatever is stored under
	/// "display_name".
	/// </summary>
	private static string generateDisplayName(string _name)
	{
		_name = _name.Replace(" ", "_");
		if (!Main.npcs.getEternalNPCState(_name).HasField("display_name"))
		{
			Main.npcs.getEternalNPCState(_name)["display_name"] = new JSONObject();
		}
		JSONObject val = Main.npcs.getEternalNPCState(_name)["display_name"];
		string _key = "npc_names_" + _name;
		if (!Assets.translator.elementExists(_key))
		{
			Main.error("assert failed." + _key + " does not exist", true);
		}
		JSONObject val2 = new JSONObject();
		if (val.HasField(_name) && val[_name] != null)
		{
			val2 = val[_name];
		}
		List<JSONObject> list = Assets.translator.getElement(_key).list;
		if (list.Count == 0)
		{
			return string.Empty;
		}
		if (val2.list != null && val2.list.Count == list.Count && val2.list.Count > 0)
		{
			JSONObject val3 = val2.list[val2.list.Count - 1];
			val2 = new JSONObject();
			val2.Add(val3);
		}
		if (val2.list != null && val2.list.Count == list.Count)
		{
			val2 = new JSONObject();
		}
		List<JSONObject> list2 = new List<JSONObject>(list);
		List<int> list3 = new List<int>();
		if (val2.list != null)
		{
			foreach (JSONObject item in val2.list)
			{
				bool flag = false;
				for (int i = 0; i < list3.Count; i++)
				{
					if (item.i < list3[i])
					{
						list3.Insert(i, Funcs.JSONToInt(item));
						flag = true;
						i = list3.Count;
					}
				}
				if (!flag)
				{
					list3.Add(Funcs.JSONToInt(item));
				}
			}
		}
		int index = UnityEngine.Random.Range(0, list2.Count);
		return list2[index].str;
	}

	delegate void ResourceSpecificDelegate(string _resource_type);

	public delegate void nonReturnDelegate();

	/// <summary>
	/// Returns the texts of a pool whose conditions pass, keeping only those of the highest
	/// priority number present. The pool is a flat list in which each text is preceded by a number
	/// and then a condition array. For example, [1, [...], "A", 2, [...], "B"] yields only "B" when
	/// both pass. With _replace_keywords, %-keywords are filled in and entries that cannot be
	/// filled are dropped.
	/// </summary>
	public List<JSONObject> filterPool(JSONObject _pool, bool _replace_keywords = true)
	{
		List<JSONObject> list = new List<JSONObject>();
		int num = 0;
		List<JSONObject> list2 = _pool.list;
		for (int i = 0; i < list2.Count; i++)
		{
			// Only text entries are evaluated; the numbers and condition arrays around them are
			// read relative to the text's index.
			if (!list2[i].IsArray && !list2[i].IsNumber)
			{
				bool flag = true;
				// Every string in the preceding array must pass; the first failing condition
				// rejects the entry.
				if (i > 0 && list2[i - 1].IsArray)
				{
					List<string> list3 = new List<string>();
					foreach (JSONObject item in list2[i - 1].list)
					{
						list3.Add(item.str);
					}
					foreach (string item2 in list3)
					{
						if (item2.IndexOf("name=") == 0)
						{
							string text = item2.Substring("name=".Length);
							if (!string.Equals(name, text))
							{
								flag = false;
								break;
							}
						}
						if (item2.IndexOf("can_give_secrets") == 0 && !Main.book_of_secrets.canAddStuff())
						{
							flag = false;
							break;
						}
						if (string.Equals(item2, "male") && gender != "male")
						{
							flag = false;
							break;
						}
						if (string.Equals(item2, "female") && gender != "female")
						{
							flag = false;
							break;
						}
						// "effect_X" requires X to be active and "!effect_X" requires it to be
						// absent.
						if (item2.IndexOf("effect") == 0)
						{
							string text2 = item2.Substring("effect_".Length);
							if (!isEffect(text2))
							{
								flag = false;
								break;
							}
						}
						if (item2.IndexOf("!effect") == 0)
						{
							string text3 = item2.Substring("!effect_".Length);
							if (isEffect(text3))
							{
								flag = false;
								break;
							}
						}
						// Relation conditions compare the current level index with a level named
						// in relation_levels, e.g. "relation>=Friends" passes from 2000 progress
						// upward. Year and career conditions compare numbers.
						if (item2.IndexOf("relation") == 0 && !compare(item2, "relation", (int)Mathf.Floor(state["progress"].f / 1000f), (string _condition_value) => relation_levels.IndexOf(_condition_value)))
						{
							flag = false;
							break;
						}
						if (item2.IndexOf("year") == 0 && !compare(item2, "year", (int)Main.current_year, (string _condition_value) => int.Parse(_condition_value)))
						{
							flag = false;
							break;
						}
						if (item2.IndexOf("full_career") == 0 && !compare(item2, "full_career", (int)Main.current_career, (string _condition_value) => int.Parse(_condition_value)))
						{
							flag = false;
							break;
						}
						if (item2.IndexOf("career") == 0 && !compare(item2, "career", (int)Main.current_career, (string _condition_value) => int.Parse(_condition_value)))
						{
							flag = false;
							break;
						}
						// Without any recorded medicine date, a "years_since_medicine" condition
						// is not checked and passes.
						if (item2.IndexOf("years_since_medicine") == 0 && state.HasField("year_last_medicine"))
						{
							int _game_value = Main.current_year - Funcs.JSONToInt(state["year_last_medicine"]);
							if (!compare(item2, "years_since_medicine", _game_value, (string _condition_value) => int.Parse(_condition_value)))
							{
								flag = false;
								break;
							}
						}
						// "likes.X", "dislikes.X" and "indifferent.X" compare resource X's
						// preference value, as an integer, against 1. Above 1 means likes, below 1
						// dislikes, exactly 1 indifferent.
						foreach (string item3 in new List<string>
						{
							"indifferent",
							"likes",
							"dislikes"
						})
						{
							if (item2.IndexOf(item3) == 0)
							{
								string _resource_type = item2.Substring(item3.Length + 1);
								_resource_type = _resource_type.Replace(".", string.Empty);
								int num2 = DORLERIOResources.resource_types.IndexOf(_resource_type);
								int _game_value2 = 0;
								_game_value2 = Funcs.JSONToInt(preferences[num2]);
								string text4 = "indifferent";
								if (_game_value2 > 1)
								{
									text4 = "likes";
								} else if (_game_value2 < 1) {
									text4 = "dislikes";
								}
								if (!string.Equals(text4, item3))
								{
									flag = false;
									break;
								}
							}
						}
					}
				}
				// replaceKeywords returns null when a keyword would name this character itself,
				// and such an entry is treated as failing.
				if (_replace_keywords && flag && replaceKeywords(list2[i].str) == null)
				{
					flag = false;
				}
				if (flag)
				{
					// Each passing entry adds a [number, text] pair, and num tracks the highest
					// number seen.
					num = Mathf.Max(num, Funcs.JSONToInt(list2[i - 2]));
					list.Add(list2[i - 2]);
					JSONObject val = null;
					if (_replace_keywords)
					{
						val = JSONObject.CreateStringObject(replaceKeywords(list2[i].str));
					} else {
						val = list2[i];
					}
					list.Add(val);
				}
			}
		}
		// Drops whole pairs below the top priority. For the others only the number is removed,
		// which leaves just the texts. Indices step back after each removal so no element is
		// skipped.
		for (int j = 0; j < list.Count; j += 2)
		{
			if (Funcs.JSONToInt(list[j]) < num)
			{
				list.RemoveRange(j, 2);
				j -= 2;
			} else {
				list.RemoveRange(j, 1);
				j--;
			}
		}
		return list;
	}

	public delegate int conditionValToValDelegate(string _condition_value);

	/// <summary>
	/// Reads the operator right after the condition name and compares the game value with the
	/// converted remainder. "=" and "==" both mean equal. Two-character operators are tested before
	/// the one-character ones they start with, so "&gt;=" is not read as "&gt;". An unrecognised
	/// operator passes.
	/// </summary>
	private bool compare(string _condition, string _condition_name, int _game_value, conditionValToValDelegate _condition_value_to_value)
	{
		if (_condition.Substring(_condition_name.Length, 2) == "==")
		{
			return _game_value == _condition_value_to_value(_condition.Substring(_condition_name.Length + 2));
		}
		if (_condition.Substring(_condition_name.Length, 1) == "=")
		{
			return _game_value == _condition_value_to_value(_condition.Substring(_condition_name.Length + 1));
		}
		if (_condition.Substring(_condition_name.Length, 2) == ">=")
		{
			return _game_value >= _condition_value_to_value(_condition.Substring(_condition_name.Length + 2));
		}
		if (_condition.Substring(_condition_name.Length, 1) == ">")
		{
			return _game_value > _condition_value_to_value(_condition.Substring(_condition_name.Length + 1));
		}
		if (_condition.Substring(_condition_name.Length, 2) == "!=")
		{
			return _game_value != _condition_value_to_value(_condition.Substring(_condition_name.Length + 2));
		}
		if (_condition.Substring(_condition_name.Length, 2) == "<=")
		{
			return _game_value <= _condition_value_to_value(_condition.Substring(_condition_name.Length + 2));
		}
		if (_condition.Substring(_condition_name.Length, 1) == "<")
		{
			return _game_value < _condition_value_to_value(_condition.Substring(_condition_name.Length + 1));
		}
		return true;
	}

	public delegate List<JSONObject> filterDelegate(JSONObject _pool);

	/// <summary>
	/// Draws one entry from the filtered pool without repeats, keeping the history in the eternal
	/// "$filterPoolOnce" state under the given id.
	/// </summary>
	protected JSONObject filterPoolOnce(JSONObject _pool, string _id, bool _replace_keywords = true)
	{
		return filterPoolOnce(Main.npcs.getEternalNPCState("$filterPoolOnce"), _pool, _id, (JSONObject _p) => {
			return filterPool(_p, _replace_keywords);
		});
	}

	/// <summary>
	/// Filters the pool, then drops candidates whose pool index is found in the history for _id.
	/// When every candidate has been used, the history is cleared and the pick comes from all
	/// candidates. The chosen index is recorded. Returns null when nothing passes the filter.
	/// </summary>
	public static JSONObject filterPoolOnce(JSONObject _state, JSONObject _pool, string _id, filterDelegate _filter)
	{
		if (!_state.HasField("filterPoolOnce"))
		{
			_state.AddField("filterPoolOnce", new JSONObject());
		}
		if (!_state["filterPoolOnce"].HasField(_id))
		{
			_state["filterPoolOnce"].AddField(_id, new JSONObject());
		}
		List<JSONObject> list = _filter(_pool);
		if (list.Count == 0)
		{
			return null;
		}
		List<JSONObject> list2 = new List<JSONObject>(list);
		List<JSONObject> list3 = new List<JSONObject>(list2);
		for (int i = 0; i < list3.Count; i++)
		{
			int num = _pool.list.IndexOf(list3[i]);
			JSONObject val = new JSONObject();
			val.Add(num);
			if (_state["filterPoolOnce"] != null && _state["filterPoolOnce"][_id] != null && _state["filterPoolOnce"][_id].list != null && _state["filterPoolOnce"][_id].list.Contains(val))
			{
				list2.RemoveAt(list2.IndexOf(list3[i]));
			}
		}
		JSONObject result;
		if (list2.Count == 0)
		{
			_state["filterPoolOnce"].SetField(_id, new JSONObject());
			result = list[(int)(UnityEngine.Random.value * (float)list.Count)];
		} else {
			result = list2[(int)(UnityEngine.Random.value * (float)list2.Count)];
		}
		JSONObject val2 = new JSONObject();
		val2.Add(_pool.list.IndexOf(result));
		_state["filterPoolOnce"][_id].Add(val2);
		return result;
	}

	/// <summary>
	/// Alive character with the highest progress. Ties go to the first in config order, and an
	/// empty list gives an empty string.
	/// </summary>
	public static string getBestFriend()
	{
		List<string> list = getAliveFriends();
		string result = string.Empty;
		int num = -1;
		foreach (string item in list)
		{
			if (Funcs.JSONToInt(Main.npcs.getNPCState(item)["progress"]) > num)
			{
				num = Funcs.JSONToInt(Main.npcs.getNPCState(item)["progress"]);
				result = item;
			}
		}
		return result;
	}

	/// <summary>
	/// Every configured character without an active "death_lover" effect. A throwaway NPC is built
	/// around each stored state only so isEffect can be reused against it.
	/// </summary>
	public static List<string> getAliveFriends()
	{
		List<string> source = new List<string>();
		foreach (string item in Funcs.getValues(Assets.getConfig("npcs_by_obj_name")))
		{
			source.Add(item);
		}
		List<string> list = new List<string>();
		foreach (string item2 in source)
		{
			JSONObject val = new JSONObject();
			val.Add(NPC.nameToID(item2));
			JSONObject val2 = new JSONObject();
			val2.Add("male");
			NPC npc = new NPC(val, new JSONObject(true), val2, new JSONObject(), new JSONObject(false));
			npc.state = Main.npcs.getNPCState(item2);
			if (!npc.isEffect("death_lover"))
			{
				list.Add(item2);
			}
		}
		return list;
	}
	
	/// <summary>
	/// Fills in %-keywords in a pool text. %name is this character, %npc a random other alive
	/// character, and %bestfriend, %goodfriend and %badfriend are chosen by stored progress.
	/// Returns null when %bestfriend or %badfriend would be this character, which filterPool treats
	/// as a failing entry.
	/// </summary>
	public string replaceKeywords(string _res)
	{
		if (_res.IndexOf("%name") != -1)
		{
			_res = _res.Replace("%name", getDisplayname(name));
		}
		if (_res.IndexOf("%npc") != -1)
		{
			List<string> list = getAliveFriends();
			// This character is taken out first, so %npc always names someone else.
			list.RemoveRange(list.IndexOf(name), 1);
			string _name = list[(int)(UnityEngine.Random.value * (float)list.Count)];
			_res = _res.Replace("%npc", getDisplayname(_name));
		}
		// The best friend is computed for every text because %goodfriend needs it as well.
		List<string> list2 = getAliveFriends();
		string text = string.Empty;
		int num = -1;
		foreach (string item in list2)
		{
			if (Funcs.JSONToInt(Main.npcs.getNPCState(item)["progress"]) > num)
			{
				num = Funcs.JSONToInt(Main.npcs.getNPCState(item)["progress"]);
				text = item;
			}
		}
		if (_res.IndexOf("%bestfriend") != -1)
		{
			if (string.Equals(text, name))
			{
				return null;
			}
			_res = _res.Replace("%bestfriend", getDisplayname(text));
		}
		// %goodfriend is the highest progress apart from the best friend. If that turns out to be
		// this character, the best friend is used instead.
		if (_res.IndexOf("%goodfriend") != -1)
		{
			string text2 = string.Empty;
			int num2 = -1;
			foreach (string item2 in list2)
			{
				if (Funcs.JSONToInt(Main.npcs.getNPCState(item2)["progress"]) > num2 && item2 != text)
				{
					num2 = Funcs.JSONToInt(Main.npcs.getNPCState(item2)["progress"]);
					text2 = item2;
				}
			}
			if (string.Equals(text2, name))
			{
				text2 = text;
			}
			_res = _res.Replace("%goodfriend", getDisplayname(text2));
		}
		if (_res.IndexOf("%badfriend") != -1)
		{
			string text3 = string.Empty;
			int num3 = 999999999;
			foreach (string item3 in list2)
			{
				if (Funcs.JSONToInt(Main.npcs.getNPCState(item3)["progress"]) < num3)
				{
					num3 = Funcs.JSONToInt(Main.npcs.getNPCState(item3)["progress"]);
					text3 = item3;
				}
			}
			if (string.Equals(text3, name))
			{
				return null;
			}
			_res = _res.Replace("%badfriend", getDisplayname(text3));
		}
		if (_res.IndexOf("%color") != -1)
		{
			string text4 = Assets.translator.getElement("colors").list[(int)(UnityEngine.Random.value * (float)Assets.translator.getElement("colors").list.Count)].str;
			_res = _res.Replace("%color", text4);
		}
		// %femalenpc and %malenpc name a fixed character, switching to a second one when the
		// speaker is that character.
		if (!string.Equals(name, "Nature Girl"))
		{
			_res = _res.Replace("%femalenpc", getDisplayname("Nature Girl"));
		} else {
			_res = _res.Replace("%femalenpc", getDisplayname("Flower Girl"));
		}
		if (!string.Equals(name, "Hunt Boy"))
		{
			_res = _res.Replace("%malenpc", getDisplayname("Hunt Boy"));
		} else {
			_res = _res.Replace("%malenpc", getDisplayname("Yodel Boy"));
		}
		return _res;
	}
	
	/// <summary>
	/// Closes all interaction UI and restores the idle saved in old_mood. NPC.interacting is
	/// cleared only when the white overlay has finished hiding.
	/// </summary>
	private void stopInteracting(DORLERIO_GameObject _gobject)
	{
		Main.game.the_ui.hideHelpBox();
		Main.game.the_ui.hideInventory();
		Main.game.the_ui.statusEffectDialogOver();
		Main.game.the_ui.hideWhite(() => {
			NPC.interacting = false;
		});
		if (old_mood != null && _gobject.game != null)
		{
			_gobject.setDefaultIdle(old_mood, true);
		}
	}

	/// <summary>
	/// The first loop after interact starts a one-second fade of the meter after a one-second
	/// delay, tagged with the meter for tween lookups.
	/// </summary>
	public override void loop(DORLERIO_GameObject _gobject)
	{
		if (firstLoop)
		{
			if (!no_relationship)
			{
				DOTween.To(() => relationship_meter.alpha, delegate(float x)
				{
					relationship_meter.alpha = x;
				}, 0f, 1f).SetEase(Ease.Linear).SetDelay(1f).SetId(relationship_meter);
			}
			firstLoop = false;
		}
	}

	/// <summary>
	/// Per-frame work: settles the container size, keeps hearts in step with the meter's alpha,
	/// shows or hides the exclamation mark and advances progress toward targetProgress. It triggers
	/// boundary sequences and performs a pending removal when not busy.
	/// </summary>
	public override void update(DORLERIO_GameObject _gobject)
	{
		if (!no_relationship)
		{
			// Once the climb has finished and no interaction is open, the container shrinks back
			// from the gifting size 0.75 to 0.5.
			if (Funcs.JSONToInt(state["progress"]) == targetProgress && relationship_container.scaleX == 0.75f && !NPC.interacting)
			{
				DOTween.To(() => relationship_container.scaleX, delegate(float x)
				{
					relationship_container.scaleX = x;
				}, 0.5f, 0.5f).SetId(relationship_container);
				DOTween.To(() => relationship_container.scaleY, delegate(float x)
				{
					relationship_container.scaleY = x;
				}, 0.5f, 0.5f).SetId(relationship_container);
			}
			if (relationship_container.alpha != 0f && !busy)
			{
				positionRelationshipContainer(_gobject);
			}
			foreach (GenericAnimationSprite heart in hearts)
			{
				heart.alpha = relationship_meter.alpha;
			}
		}
		// The exclamation mark shows for a first conversation ever or a pending effect. It never
		// shows for the Fisherman. It shows for the Mayor only in the menu at year 0 of career 0,
		// and for the Doctor only in career 0.
		if (!Game_UI.doingLightTogether && (firstConversationEver() || willShowEffect())
			&& !string.Equals(name, "Fisherman")
			&& (!string.Equals(name, "Mayor") || (string.Equals(_gobject.game.game_mode, "menu") && Main.current_year == 0 && Main.current_career == 0))
			&& (!string.Equals(name, "Doctor") || Main.current_career == 0))
        {
			_gobject.showExclamation();
        }
		else
        {
			_gobject.hideExclamation();
		}

		if (!busy) {
			if (Funcs.JSONToInt(state["progress"]) < targetProgress)
            {
				// Each step is 20 points, capped at the target. 1990 toward 2300 becomes 2010.
				state.SetField("progress", Mathf.Min(Funcs.JSONToInt(state["progress"]) + 20, targetProgress));
				// A remainder below 20 after a step means a 1000 boundary was just crossed or
				// landed on. For example, 2010 gives 10, so the new level is "Friends" and that
				// level's sequence starts while busy blocks further steps.
				if (Funcs.JSONToInt(state["progress"]) % 1000 < 20)
                {
					busy = true;
					if (string.Equals(relation_levels[(int)Mathf.Floor(state["progress"].f / 1000f)], "Spouses"))
                    {
						// The second crossing into Spouses, after interact restored the saved
						// target, completes the wedding and runs the normal level-up.
						if (state.HasField("wedding") && !state["wedding"]["weddingDone"].b)
                        {
							state["wedding"]["weddingDone"].b = true;
							relationUp(_gobject);
						} else {
							_gobject.game.the_ui.showDialog(filterPoolOnce(Assets.translator.getElement("npc_spouses_dialog_pool"), "npc_spouses_dialog_pool", true).str, _gobject, "talk", new List<DialogOption>
							{
								new DialogOption(Assets.translate("npc_spouses_option_a"), () => {
									_gobject.game.the_ui.showCutScene(Assets.translate("npc_spouses_action"), () => {
										_gobject.game.the_ui.showDialog(Assets.translate("npc_spouses_reaction"), _gobject, "talk", null, () => {
											_gobject.setDefaultIdle("happy");
											old_mood = "happy";
											pushStatusEffect(Assets.getConfig("effect_marriage_happy"));
											state.SetField("effect_displayed", true);
											stopInteracting(_gobject);
											_gobject.game.the_ui.doLightTogether(_gobject);
											Main.scribing.trackMarriage();
											Main.npcs.addLifeEvent("death_scene_effect_married", 20);
											// Saves the full target and pulls progress 20 below
											// its current value, back under the boundary. The
											// wedding then stays pending until the next interact
											// restores the target and update crosses again.
											state.SetField("wedding", new JSONObject());
											state["wedding"].SetField("targetProgress", targetProgress);
											state["wedding"].SetField("weddingDone", false);
											state.SetField("progress", Funcs.JSONToInt(state.GetField("progress")) - 20);
											targetProgress = Funcs.JSONToInt(state.GetField("progress"));
										}, null, 0, 48);
									});
								}), 
								new DialogOption(Assets.translate("npc_spouses_option_b"), () => {
									// Declining returns progress to 50 below the Spouses
									// threshold, 5950, so only further gains reach the question
									// again.
									busy = false;
									targetProgress = relation_levels.IndexOf("Spouses") * 1000 - 50;
									state.SetField("progress", targetProgress);
									setRelationshipMeterFrame();
									setRelationshipMeterHearts(_gobject);
									stopInteracting(_gobject);
								})
							}, delegate
							{
								// Closing the dialog without an option clears busy and ends the
								// interaction; progress stays past the boundary.
								Main.error("shouldn't come here. pressed esc?", true);
								busy = false;
								stopInteracting(_gobject);
							});
						}
					} else if (string.Equals(relation_levels[(int)Mathf.Floor(state["progress"].f / 1000f)], "Lovers")) {
						// Crossing into Lovers asks first. Accepting levels up, and declining sets
						// progress to 4950, 50 below the threshold.
						_gobject.game.the_ui.showDialog(filterPoolOnce(Assets.translator.getElement("npc_lovers_dialog_pool"), "npc_lovers_dialog_pool", true).str, _gobject, "talk", new List<DialogOption>
						{
							new DialogOption(Assets.translate("npc_lovers_option_a"), () => {
								relationUp(_gobject);
							}),
							new DialogOption(Assets.translate("npc_lovers_option_b"), () => {
								busy = false;
								targetProgress = relation_levels.IndexOf("Lovers") * 1000 - 50;
								state.SetField("progress", targetProgress);
								setRelationshipMeterFrame();
								setRelationshipMeterHearts(_gobject);
								stopInteracting(_gobject);
							})
						}, delegate
						{
							Main.error("shouldn't come here. pressed esc?", true);
							busy = false;
							stopInteracting(_gobject);
						});
					} else {
						relationUp(_gobject);
					}
				} else {
					setRelationshipMeterFrame();
				}
			}
			if (!busy && !no_relationship)
			{
				setRelationshipMeterHearts(_gobject);
			}
			if (remove)
			{
				remove = false;
				if (_gobject != null && _gobject.board != null)
				{
					_gobject.board.removeObject(_gobject);
				}
			}
		}
	}
	
	/// <summary>
	/// Plays the meter animation, then shows the new level and a pool-drawn reward set. The boosts,
	/// trophies, energy and recipes are handed out one at a time through the chained nextWrapUp
	/// callback. The last step clears busy. Tracking is recorded at once, before any of this plays.
	/// </summary>
	private void relationUp(DORLERIO_GameObject _gobject) {
		relationship_meter.playAnimation(null, 1, 100, 0, () => {
			setRelationshipMeterHearts(_gobject);
			_gobject.requestAnimation("talk", 1, 0, 0, null, false, true);
			_gobject.game.the_ui.showCutScene(Assets.translate("npc_relation_new_relation_level", new List<string>
			{
				NPC.getDisplayname(name),
				NPC.translateRelation(relation_levels[(int)Mathf.Floor(Funcs.JSONToInt(state["progress"]) / 1000f)])
			}), () => {
				// Reward entries are JSON objects whose "boosts", "trophies", "energy" and
				// "recepis" fields give counts; missing fields count 0.
				JSONObject _rewards = this.filterPoolOnce(Assets.getConfig("npc_leveling_awards_pool"), "npc_leveling_awards_pool", false);
				JSONObject obj = new JSONObject();
				if (_rewards != null)
				{
					obj = _rewards;
				}
				int _boosts = 0;
				int _trophies = 0;
				int _give_energy = 0;
				int _give_recepis = 0;
				if (obj.HasField("boosts"))
				{
					_boosts = Funcs.JSONToInt(obj["boosts"]);
				}
				if (obj.HasField("trophies"))
				{
					_trophies = Funcs.JSONToInt(obj["trophies"]);
				}
				if (obj.HasField("energy"))
				{
					_give_energy = Funcs.JSONToInt(obj["energy"]);
				}
				if (obj.HasField("recepis"))
				{
					_give_recepis = Funcs.JSONToInt(obj["recepis"]);
				}
				string _text;
				// Any energy, or a recipe or trophy that cannot be given, selects the energy text
				// and cancels trophies. Otherwise recipes get their own text, else the plain level
				// text.
				if (_give_energy > 0 || (_give_recepis > 0 && Main.book_of_secrets.getNextRecepiToGive() == null) || (_trophies > 0 && Main.trophies.getNextTrophyToGive() == null))
				{
					_trophies = 0;
					_rewards = this.filterPoolOnce(Assets.translator.getElement("npc_after_new_level_and_npc_gifts_energy"), "npc_after_new_level_and_npc_gifts_energy", true);
					_text = (_rewards == null) ? string.Empty : _rewards.str;
				} else if (_give_recepis > 0) {
					_rewards = this.filterPoolOnce(Assets.translator.getElement("npc_after_new_level_and_npc_gifts_recepi"), "npc_after_new_level_and_npc_gifts_recepi", true);
					_text = (_rewards == null) ? string.Empty : _rewards.str;
				} else {
					_rewards = this.filterPoolOnce(Assets.translator.getElement("npc_after_new_level"), "npc_after_new_level", true);
					_text = (_rewards == null) ? string.Empty : _rewards.str;
				}
				_gobject.game.the_ui.showDialog(_text, _gobject, "talk", new List<DialogOption>(), delegate
				{
					// Each call gives one reward and passes itself as the completion callback, so
					// rewards run strictly in order: boosts, trophies, energy, recipes.
					Game_UI.GameUICallback nextWrapUp = null;
					nextWrapUp = delegate
					{
						if (_boosts > 0)
						{
							_boosts--;
							reward(true, nextWrapUp, _gobject);
						} else if (_trophies > 0) {
							_trophies--;
							reward(false, nextWrapUp, _gobject);
						} else if (_give_energy > 0) {
							// In the menu the energy is saved for next year; in the forest it goes
							// straight to the hero.
							if (string.Equals(Main.game.game_mode, "menu"))
							{
								_gobject.game.the_ui.showCutScene(Assets.translate("after_npc_after_new_level_and_npc_gifts_energy", new List<string>
								{
									_give_energy.ToString()
								}), nextWrapUp, true);
								Main.extra_energy_for_next_year += _give_energy;
							} else {
								_gobject.game.the_ui.showCutScene(Assets.translate("after_npc_after_new_level_and_npc_gifts_energy_in_forest", new List<string>
								{
									_give_energy.ToString()
								}), nextWrapUp, true);
								Main.game.hero.npcEnergy(_give_energy);
							}
							Main.scribing.trackGiftReceived(_gobject.type, "energy", null, _give_energy);
							_give_energy = 0;
						} else if (_give_recepis > 0) {
							_give_recepis--;
							JSONObject nextRecepiToGive = Main.book_of_secrets.getNextRecepiToGive();
							if (nextRecepiToGive == null)
							{
								nextWrapUp();
							} else if (Main.game == null || Main.game.board == null || _gobject == null || _gobject.tile == null) {
								nextWrapUp();
							} else {
								// The recipe is created on the character's tile only to hand it to
								// addRecipe, then removed from the board. A one-second delay
								// precedes the next reward.
								DORLERIO_GameObject recipeObject = Main.game.board.createObjectAt(_gobject.tile.cell_x, _gobject.tile.cell_y, nextRecepiToGive["object"].str, null, false);
								recipeObject.game = _gobject.game;
								recipeObject.x = _gobject.x;
								recipeObject.y = _gobject.y;
								Main.book_of_secrets.addRecipe(nextRecepiToGive["object"].str, nextRecepiToGive["name"].str, recipeObject, true);
								Main.game.board.removeObject(recipeObject);
								Main.scribing.trackGiftReceived(_gobject.type, "recipe", nextRecepiToGive["name"].str, 1);
								Sequence val = DOTween.Sequence();
								val.SetDelay(1f);
								val.OnComplete(nextWrapUp.Invoke);
								val.Play();
							}
						} else {
							// Ends the interaction only if the target reaches no further heart.
							// Otherwise update's next boundary crossing carries on. Frame 3 is the
							// meter's zero-fill frame, see setRelationshipMeterFrame.
							if ((int)Mathf.Floor(targetProgress / 1000f) <= hearts.Count)
							{
								stopInteracting(_gobject);
							}
							relationship_meter.setFrame(3);
							busy = false;
						}
					};
					nextWrapUp();
				});
			});
		});
		Main.scribing.trackRelationshipUpgrade(_gobject.type, (state != null) ? ((int)Mathf.Floor(state["progress"].f / 1000f)) : (-1));
	}

	/// <summary>
	/// Gives the next boost or trophy with its info panel, then calls _done. When none is left to
	/// give, one unit of a random basic resource is given instead.
	/// </summary>
	private void reward(bool _reward_boost, Game_UI.GameUICallback _done, DORLERIO_GameObject _gobject)
	{
		Vector3 _world_pos = _gobject.transform.position;
		string _reward;
		if (_reward_boost)
		{
			_reward = Main.boosts.getNextBoostToGive();
		} else {
			_reward = Main.trophies.getNextTrophyToGive();
		}
		if (_reward != null)
		{
			_gobject.game.the_ui.floatItemToHero(_reward, _world_pos.x, _world_pos.y, () => {
				nonReturnDelegate complete = () => {
					_gobject.requestAnimation("bump", 1, 0, 0, null, false, true);
					if (_done != null)
					{
						_done();
					}
				};
				if (_reward_boost)
				{
					DORLERIO_GameObject boostObject = new DORLERIO_GameObject(_reward);
					Main.game.addChild(boostObject, true);
					_gobject.game.the_ui.showBoostInfo(boostObject, null, true, () => {
						complete();
					});
				} else {
					Main.trophies.addTrophyToRoom(_reward);
					_gobject.game.the_ui.showTrophyInfo(new DORLERIO_GameObject(_reward), true, () => {
						complete();
					});
				}
			});
			Main.scribing.trackGiftReceived(_gobject.type, _reward_boost ? "boost" : "trophy", _reward, 1);
		} else {
			_gobject.game.the_ui.showInventory(() => {
				List<string> list = new List<string>
				{
					"copper",
					"rice",
					"berry",
					"rabbit"
				};
				int num3 = (int)(UnityEngine.Random.value * (float)list.Count);
				string text = list[num3];
				int num4 = 1;
				_gobject.game.the_ui.floatInventoryItemFromPos(text, num4, _world_pos.x, _world_pos.y, () => {
					_gobject.game.the_ui.hideInventory();
					if (_done != null)
					{
						_done();
					}
				});
				Main.scribing.trackGiftReceived(_gobject.type, "resource", text, num4);
			});
		}
	}

	/// <summary>
	/// Maps progress within the current level to frames 3 to 114. For example, 500 gives 0.5 * 112
	/// + 3 = 59, and a fresh level gives 3.
	/// </summary>
	protected void setRelationshipMeterFrame()
	{
		int num = (int)((float)Funcs.JSONToInt(state["progress"]) % 1000f / 1000f * 112f + 3f);
		relationship_meter.name = "Relationship Meter";
		relationship_meter.setFrame(num);
	}

	/// <summary>
	/// Keeps one heart per full level, floor(progress / 1000). Missing hearts are added left to
	/// right, 16 * scaleX / 100 apart. Extra hearts are removed from the end, and a sprite is
	/// disposed only when it still has a parent.
	/// </summary>
	protected void setRelationshipMeterHearts(DORLERIO_GameObject _gobject)
	{
		while ((int)Mathf.Floor(state["progress"].f / 1000f) > hearts.Count)
		{
			GenericAnimationSprite genericSprite = Assets.getGenericSprite("ui_leveling_result_heart", null, true, 2f, -1, -1);
			relationship_container.addChild(genericSprite, true);
			genericSprite.x = relationship_meter.x + (float)hearts.Count * 16f * Main.getScaleX() / 100f;
			genericSprite.y = relationship_meter.y + 0.1f * Main.getScaleY();
			hearts.Add(genericSprite);
		}
		while ((int)Mathf.Floor(state["progress"].f / 1000f) < hearts.Count)
		{
			if (hearts.Count == 0)
			{
				break;
			}
			GenericAnimationSprite genericAnimationSprite = hearts[hearts.Count - 1];
			hearts.RemoveAt(hearts.Count - 1);
			if (genericAnimationSprite.parent != null)
			{
				genericAnimationSprite.dispose();
				genericAnimationSprite = null;
			}
		}
	}
	
	/// <summary>
	/// The shared "chat" stage starts at 2. A trigger is due when the stage equals this character's
	/// level, 2 or 3.
	/// </summary>
	public bool canDoTrigger()
	{
		JSONObject val = Main.npcs.getNPCState("$shared");
		if (!val.HasField("chat"))
		{
			val.AddField("chat", 2);
		}
		if (Funcs.JSONToInt(val["chat"]) == 2 && (int)Mathf.Floor(Funcs.JSONToInt(state["progress"]) / 1000f) == 2)
		{
			return true;
		}
		if (Funcs.JSONToInt(val["chat"]) == 3 && (int)Mathf.Floor(Funcs.JSONToInt(state["progress"]) / 1000f) == 3)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Runs the avatar conversation for the current stage and returns whether a dialog was shown.
	/// Stage 2 sets the hero's gender and moves to stage 3 as soon as the dialog opens. In stage 3,
	/// only option 1 reveals the hero and advances to 4, after the reveal finishes.
	/// </summary>
	protected bool interactTrigger(DORLERIO_GameObject _gobject)
	{
		JSONObject _shared_state = Main.npcs.getNPCState("$shared");
		if (!_shared_state.HasField("chat"))
		{
			_shared_state.AddField("chat", 2);
		}
		if (Funcs.JSONToInt(_shared_state.GetField("chat")) == 2)
		{
			if ((int)Mathf.Floor(state["progress"].f / 1000f) == 2)
			{
				_gobject.game.the_ui.showDialog(this.filterPoolOnce(Assets.translator.getElement("avatar_selection_chat_2_pool"), "avatar_selection_chat_2_pool", true).str, _gobject, "talk", new List<DialogOption>
				{
					new DialogOption(Assets.translate("avatar_selection_chat_2_1"), delegate
					{
						Main.npcs.getNPCState("$hero").SetField("gender", "f");
						_gobject.game.the_ui.showDialog(filterPoolOnce(Assets.translator.getElement("avatar_selection_chat_2a_pool"), "avatar_selection_chat_2a_pool", true).str, _gobject, "talk", null, delegate
						{
							stopInteracting(_gobject);
						});
						Main.scribing.trackNPCInteraction(_gobject.type, "gender_select", "f");
					}),
					new DialogOption(Assets.translate("avatar_selection_chat_2_2"), delegate
					{
						Main.npcs.getNPCState("$hero").SetField("gender", "m");
						_gobject.game.the_ui.showDialog(filterPoolOnce(Assets.translator.getElement("avatar_selection_chat_2b_pool"), "avatar_selection_chat_2b_pool", true).str, _gobject, "talk", null, delegate
						{
							stopInteracting(_gobject);
						});
						Main.scribing.trackNPCInteraction(_gobject.type, "gender_select", "m");
					})
				}, delegate
				{
					stopInteracting(_gobject);
				});
				_shared_state.SetField("chat", 3);
				return true;
			}
		} else if (Funcs.JSONToInt(_shared_state.GetField("chat")) == 3) {
			if ((int)Mathf.Floor(state["progress"].f / 1000f) == 3)
			{
				_gobject.game.the_ui.showDialog(this.filterPoolOnce(Assets.translator.getElement("avatar_selection_chat_3_pool"), "avatar_selection_chat_3_pool", true).str, _gobject, "talk", new List<DialogOption>
				{
					new DialogOption(Assets.translate("avatar_selection_chat_3_1"), delegate
					{
						Main.npcs.getNPCState("$shared").SetField("chat3", "a");
						_gobject.game.hero.reveal(delegate
						{
							_gobject.game.the_ui.showDialog(filterPoolOnce(Assets.translator.getElement("avatar_selection_chat_3a_pool"), "avatar_selection_chat_3a_pool", true).str, _gobject, "talk", null, delegate
							{
								Main.npcs.getNPCState("$shared").SetField("chat3", "a");
								stopInteracting(_gobject);
							});
							_shared_state.SetField("chat", 4);
						});
						Main.scribing.trackNPCInteraction(_gobject.type, "avatar_reveal", "y");
					}),
					new DialogOption(Assets.translate("avatar_selection_chat_3_2"), delegate
					{
						stopInteracting(_gobject);
						Main.scribing.trackNPCInteraction(_gobject.type, "avatar_reveal", "y");
					})
				}, delegate
				{
					stopInteracting(_gobject);
				});
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Reverse of IDToName: returns the first key whose value equals the name, or reports an error
	/// and returns an empty string.
	/// </summary>
	public static string nameToID(string _name)
	{
		JSONObject names = Assets.getConfig("npcs_by_obj_name");
		foreach (string key in names.keys)
		{
			if (string.Equals(names[key].str, _name))
			{
				return key;
			}
		}
		Main.error("shouldn't come here", true);
		return string.Empty;
	}
	
	/// <summary>
	/// On first sight the game object's extra parts are saved into state. On later inits the saved
	/// parts are put back onto the object, so the character looks the same each time it is created.
	/// </summary>
	protected void keepExtraParts(DORLERIO_GameObject _gobject)
    {
		if (!state.HasField("parts") && _gobject.extra_parts != null)
        {
			state.SetField("parts", _gobject.extra_parts);
		}
		else if (state.HasField("parts"))
        {
			_gobject.setExtraParts(state["parts"]);
		}
	}

	/// <summary>
	/// Builds a translation key from a level name: "Good Friends" becomes
	/// "npc_relation_level_good_friends".
	/// </summary>
	public static string translateRelation(string _relation_name)
	{
		string _id = _relation_name.ToLower().Replace(" ", "_");
		return Assets.translate("npc_relation_level_" + _id);
	}
}
