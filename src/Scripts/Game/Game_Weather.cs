/*
 * A single controller, reused through GetGameWeather, that turns the board's weather into game
 * effects. It picks the effective weather from the configured scale, sets walking energy costs,
 * shows cached weather animations and snow particles, and drives the wind. Ambient loops live in
 * the static ambient_sound_states table. playAmbientSound and the fade methods only set target
 * volumes. updateAmbientSounds, called from updateWind, steps each volume toward its target and
 * starts or stops the sounds. init chooses the ambient set from the game mode and registers
 * checkSoundsForStop to run every frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class Game_Weather : GFXSprite
{
	public string current_weather = string.Empty;
	public string old_weather = string.Empty;
	/// <summary>
	/// The shared instance handed out by GetGameWeather.
	/// </summary>
	protected static Game_Weather weather = null;
	/// <summary>
	/// Animation sprites by name; setWeatherGfx creates each one once and afterwards only shows or
	/// hides it.
	/// </summary>
	protected static Dictionary<string, GFXSprite> cached_weather = new Dictionary<string, GFXSprite>();
	public Game game;
	public Board board;
	private GFXSprite weather_gfx;
	private ParticleGroup weather_particles;
	public bool show_fx;
	public static List<SoundState> _sound_states;
	/// <summary>
	/// Static, so fade state and playback positions carry over when the controller is reused.
	/// </summary>
	public static Dictionary<string, SoundState> ambient_sound_states = new Dictionary<string, SoundState>();
	public SoundObject wind_sound;
	/// <summary>
	/// True while a gust period lasts; it is toggled when real time passes wind_state_change.
	/// </summary>
	public bool wind_season;
	public float wind_state_change;
	public bool old_wind_season;
	public float extra_wind_speed_x;
	private bool particles_set;

	public Game_Weather (Game _game, Board _board, bool _show_fx) : base("Weather Controller")
	{
		this.do_not_destroy = true;
		this.SetVals (_game, _board, _show_fx);
	}

	public static Game_Weather GetGameWeather (Game _game, Board _board, bool _show_fx)
	{
		if (weather == null) {
			weather = new Game_Weather (_game, _board, _show_fx);
		} else {
			// Reuse resets all per-room state through SetVals and reactivates the object.
			weather.SetVals (_game, _board, _show_fx);
			weather.gameObject.SetActive (true);
		}

		return weather;
	}

	public void SetVals (Game _game, Board _board, bool _show_fx)
	{
		this.game = _game;
		this.board = _board;
		this.show_fx = _show_fx;

		// Clearing old_weather makes the next update treat the weather as changed, so it rebuilds
		// the graphics and particles.
		this.old_weather = string.Empty;
		this.current_weather = string.Empty;
		this.wind_season = false;
		this.wind_state_change = 0f;
		this.old_wind_season = false;
		this.extra_wind_speed_x = 0f;
		this.particles_set = false;

		if (this.weather_gfx == null) {
			this.weather_gfx = GFXSprite.GetGFXSprite ("Game Weather");
			this.addChild (this.weather_gfx, true);
		}

		if (this.weather_particles == null) {
			this.weather_particles = new ParticleGroup ();
			this.weather_particles.name = "Weather Particles";
			this.addChild (this.weather_particles, true);
		} else {
			// An existing group gets destroy() but the reference is kept, so the same child is
			// reused.
			this.weather_particles.destroy ();
		}

		this.weather_gfx.gameObject.SetActive (show_fx);
		this.weather_particles.gameObject.SetActive (show_fx);
	}

	public void init ()
	{
		if (show_fx) {
			this.weather_gfx.alpha = 1f;
			this.extra_wind_speed_x = 0f;

			// Passing true makes updateWind set the graphics even when the wind season has not
			// changed.
			this.updateWind (true);
		}

		// Each branch fades out all loops first, so only the sounds requested here rise back up.
		if (this.game.game_mode == "menu") {
			this.fadeOutAllAmbientSounds ();
			if (this.game.isHouseExterior ()) {
				if (Main.bandIsPlayingMusic ()) {
					this.playAmbientSound ("Ambient_Town", 0.4f, 0.05f, 0.05f);
				}

				this.playAmbientSound ("Ambient_Calm_Village", 1f, 0.05f, 0.05f);
			} else if (this.game.isBandstandRoom ()) {
				if (Main.bandIsPlayingMusic ()) {
					this.playAmbientSound ("Ambient_Town", 1f, 0.05f, 0.05f);
				}

				this.playAmbientSound ("Ambient_Calm_Village", 1f, 0.05f, 0.05f);
			} else {
				if (Main.bandIsPlayingMusic ()) {
					this.playAmbientSound ("Ambient_Town", 0.6f, 0.05f, 0.05f);
				}

				this.playAmbientSound ("Ambient_Fountain", 0.4f, 0.05f, 0.05f);
			}
		} else if (this.game.game_mode == "boost_room") {
			this.fadeOutAllAmbientSounds ();
			if (this.game.room_x == 2 && this.game.room_y == 2)
			{
				this.playAmbientSound ("Fireplace", 1f, 0.05f, 0.05f);
			}
		} else if (this.game.game_mode == "tutorial") {
			this.fadeOutAllAmbientSounds ();
			if (this.game.room_x == 0 && this.game.room_y == 0)
			{
				this.playAmbientSound ("Ambient_water_intro_room", 1f, 0.05f, 0.01f);
			}

			this.playAmbientSound ("Ambient_theme", 1f, 0.05f, 0.05f);
		} else {
			this.fadeOutAllAmbientSounds ();

			// Follows current_weather from the last update call; an empty or unknown value falls
			// back to Ambient_Calm.
			switch (current_weather) {
				case "blizzard":
					this.playAmbientSound ("Ambient_Blizzard", 1f, 0.05f, 0.05f);
					break;
				case "deep_snow":
					this.playAmbientSound ("Ambient_Lite_Snow_Storm", 1f, 0.05f, 0.05f);
					break;
				case "peaceful":
					this.playAmbientSound ("Ambient_Peaceful", 1f, 0.05f, 0.05f);
					break;
				case "normal":
				default:
					this.playAmbientSound ("Ambient_Calm", 1f, 0.05f, 0.05f);
					break;
			}
		}

		Main.addEnterFrameEvent (this, new CallbacksList.CallbackDelegate (this.checkSoundsForStop));
	}

	// SOUNDS CONTROL

	public void playAmbientSound (string _name, float _volume = 1f, float _increase_delta = 0.05f, float _decrease_delta = 0.05f)
	{
		Funcs.assert(_name != null, string.Empty);
		Funcs.assert(_name != string.Empty, string.Empty);
		Funcs.assert(_volume >= 0f && _volume <= 1f, string.Empty);

		// An existing state keeps its volume and position, so calling again only changes the fade
		// target.
		SoundState state = null;
		if (Game_Weather.ambient_sound_states.ContainsKey(_name))
		{
			state = Game_Weather.ambient_sound_states[_name];
		}

		if (state == null)
		{
			state = new SoundState(_name, 0f, 0f, 0f);
			state.name = _name;
			state.volume = 0f;
			state.position = 0f;
			Game_Weather.ambient_sound_states[_name] = state;
		}

		// Nothing plays here; updateAmbientSounds starts the sound on its next call once
		// target_volume is above 0.
		state.target_volume = _volume;
		state.increase_delta = _increase_delta;
		state.decrease_delta = _decrease_delta;
	}

	public void fadeOutAmbientSound (string _name)
	{
		if (!Game_Weather.ambient_sound_states.ContainsKey(_name))
		{
			Debug.LogError("Missing sound " + _name);
			return;
		}

		SoundState state = Game_Weather.ambient_sound_states[_name];
		state.target_volume = 0f;
	}

	/// <summary>
	/// For each state it starts playback when a positive target has no sound. It then moves the
	/// volume one step toward the target without overshooting and saves the position. It stops the
	/// sound once the volume reaches 0. Example: volume 1, target 0 and steps of 0.05 stop the
	/// sound after 20 calls.
	/// </summary>
	public void updateAmbientSounds ()
	{
		foreach (string s in ambient_sound_states.Keys)
		{
			SoundState state = ambient_sound_states[s];
			if (state == null)
			{
				ambient_sound_states.Remove(s);
				continue;
			}

			if (state.sound == null && state.target_volume > 0f)
			{
				startPlayingSound(s, state);
			}

			if (state.sound == null)
			{
				continue;
			}

			if (state.volume != state.target_volume)
			{
				if (state.volume > state.target_volume)
				{
					state.volume = Mathf.Max(state.target_volume, state.volume - state.increase_delta);
				}
				else
				{
					state.volume = Mathf.Min(state.target_volume, state.volume + state.decrease_delta);
				}
				state.sound.setVolume(state.volume);
			}

			if (state.sound != null)
			{
				// The saved position lets a restarted sound resume where it stopped.
				state.position = state.sound.position;
			}

			if (state.sound != null && state.volume <= 0f)
			{
				state.sound.stop();
				state.sound = null;
			}
		}
	}

	private void startPlayingSound (string _name, SoundState _state)
	{
		// Non-looping playback from the saved position at the current volume; checkSoundsForStop
		// restarts it when it ends.
		_state.sound = Sounds.play(_name, false, _state.position, _state.volume);
	}

	public void checkSoundsForStop ()
	{
		foreach (string s in Game_Weather.ambient_sound_states.Keys)
		{
			SoundState state = Game_Weather.ambient_sound_states[s];
			if (state.sound != null && !state.sound.source.isPlaying)
			{
				if (state.volume <= 0f)
				{
					return;
				}

				this.startPlayingSound(s, state);
			}
		}
	}

	public void fadeOutAllAmbientSounds ()
	{
		foreach (SoundState state in ambient_sound_states.Values)
		{
			state.target_volume = 0f;
		}
	}

	/// <summary>
	/// Unlike a fade, this zeroes volumes and stops sounds at once, but it keeps the positions.
	/// </summary>
	public void stopAllAmbientSounds ()
	{
		this.fadeOutAllAmbientSounds();

		foreach (SoundState state in Game_Weather.ambient_sound_states.Values)
		{
			state.volume = 0f;
			if (state.sound != null)
			{
				state.sound.stop();
				state.sound = null;
			}
		}
	}

	// SOUNDS CONTROL

	public override void destroy ()
	{
		// Sounds stop before the effects are hidden; clearing show_fx makes a second destroy skip
		// the effect part.
		this.stopWeatherSounds();

		if (this.show_fx)
		{
			this.weather_gfx.gameObject.SetActive(false);
			this.weather_particles.gameObject.SetActive(false);
			this.weather_particles.destroy();
			this.show_fx = false;
		}
	}

	public void updateParticles ()
	{
		if (this.show_fx && this.particles_set)
		{
			if (extra_wind_speed_x != 0) {
				// Wind pushes both the particles and the ambient objects sideways.
				weather_particles.add_extra_movement (extra_wind_speed_x, 0f);
				game.ambient_objects.wind (extra_wind_speed_x);
			}
			this.weather_particles.update();
		}
	}

	public void stopWeatherSounds ()
	{
		stopAllAmbientSounds ();

		if (this.wind_sound != null) {
			this.wind_sound.stop ();
		}
	}

	public void updateWind (bool _just_entered_room = false)
	{
		this.updateAmbientSounds ();

		// realtimeSinceStartup ignores Time.timeScale, so gust timing runs even while the game is
		// slowed or paused.
		float t = UnityEngine.Time.realtimeSinceStartup;

		if (t > this.wind_state_change) {
			// Each toggle schedules the next one: a windy period lasts a random 5 to 10 seconds, a
			// calm one 20 to 30.
			this.wind_season = ((!this.wind_season)?true:false);

			float delta_rnd = 0f;

			if (this.wind_season) {
				delta_rnd = Funcs.randomNumber (5, 10);
			} else {
				delta_rnd = Funcs.randomNumber (20, 30);
			}

			this.wind_state_change = t + delta_rnd;
		}

		// Blizzard and deep snow force constant wind; zeroing wind_state_change makes the timer
		// toggle on every call, and this line sets the season back to true.
		if (this.current_weather == "blizzard" || this.current_weather == "deep_snow")
		{
			this.wind_season = true;
			wind_state_change = 0f;
		}

		// No wind in peaceful weather, the menu or the boost room, so the wind sound below fades
		// out.
		if (this.current_weather == "peaceful" || this.game.game_mode == "menu" || this.game.game_mode == "boost_room")
		{
			this.wind_season = false;
		}

		if (this.show_fx && this.current_weather == "normal" && this.game.game_mode != "menu" && this.game.game_mode != "boost_room") {
			// While wind lasts, alpha climbs 0.025 per call and drops back to 0.25 once it passes
			// 0.5, so it pulses between those values; without wind it falls to 0 in the same
			// steps.
			if (this.wind_season && this.weather_gfx.alpha < 1f) {
				this.weather_gfx.alpha += 0.025f;

				if (this.weather_gfx.alpha > 0.5f) {
					this.weather_gfx.alpha = 0.25f;
				}
			}
			if (!this.wind_season && this.weather_gfx.alpha > 0) {
				this.weather_gfx.alpha -= 0.025f;

				if (this.weather_gfx.alpha < 0f) {
					this.weather_gfx.alpha = 0f;
				}
			}

			if (this.old_wind_season) {
				// The push follows alpha: at alpha 0.5 the sideways speed is -2.
				this.extra_wind_speed_x = -this.weather_gfx.alpha * 4;
			} else {
				this.extra_wind_speed_x = 0f;
			}

			// When wind ends, the wind graphic stays until alpha reaches 0, and only then does
			// old_wind_season flip.
			if (this.wind_season != this.old_wind_season || _just_entered_room) {
				if (this.wind_season) {
					this.setWeatherGfx ("weather_wind");
					this.old_wind_season = this.wind_season;
				} else {
					if (this.weather_gfx.alpha == 0f) {
						this.setWeatherGfx ();
						this.old_wind_season = this.wind_season;
					}
				}
			}
		}

		if (this.game.game_mode != "menu") {
			// The looping wind sound starts silent and is recreated if it or its audio source is
			// gone.
			if (this.wind_sound == null || this.wind_sound.source == null) {
				this.wind_sound = Sounds.play ("Wind_Animation", true, 0f, 0f);
			}
			if (this.wind_sound != null) {
				bool sounds_on = Sounds.sounds_on;
				// The volume moves 0.025 per call, so 0 to 1 takes 40 calls; with sounds off it is
				// left unchanged.
				if (sounds_on) {
					float new_wind_sound_volume;
					if (this.wind_season) {
						new_wind_sound_volume = this.wind_sound.volume + 0.025f;
						if (new_wind_sound_volume > 1f) {
							new_wind_sound_volume = 1f;
						}
					} else {
						new_wind_sound_volume = this.wind_sound.volume - 0.025f;
						if (new_wind_sound_volume < 0f) {
							new_wind_sound_volume = 0f;
						}
					}
					this.wind_sound.setVolume (new_wind_sound_volume);
				}
			}
		}
	}

	public JSONObject getWeatherType (string _weather_type)
	{
		JSONObject weather_types = Assets.getConfig ("weather_types");
		// An unknown type logs an error and returns null.
		if (!weather_types.HasField (_weather_type)) {
			Main.error ("unknown weather type " + _weather_type, true);
			return null;
		}

		return weather_types [_weather_type];
	}

	public void update ()
	{
		// Reads the board's weather, shifts it by the improver, applies energy costs, and rebuilds
		// visuals only when the effective weather changes.
		this.current_weather = this.board.weather;

		float weather_improver = this.board.getWeatherImprover();

		List<string> weather_scale = Funcs.JSONToList<string> (Assets.getConfig ("weather_scale"));
		int new_weather_in_scale = weather_scale.IndexOf(this.current_weather);
		if (new_weather_in_scale == -1) {
			Main.error ("cant find current weather in weather_scale : " + this.current_weather, true);
		}
		// The improver moves the index down by its floor, clamped to the list. Example: index 3
		// with 1.7 becomes 2. A weather missing from the scale (-1) ends at index 0.
		new_weather_in_scale -= (int)Mathf.Floor(weather_improver);
		if (new_weather_in_scale < 0) {
			new_weather_in_scale = 0;
		}
		if (new_weather_in_scale > weather_scale.Count - 1) {
			new_weather_in_scale = weather_scale.Count - 1;
		}

		this.current_weather = weather_scale[new_weather_in_scale];

		JSONObject w_type = this.getWeatherType (this.current_weather);
		this.game.energy_per_step = w_type ["energy_per_step"].f;
		this.game.energy_per_step_holding_something = w_type ["energy_per_step_holding_something"].f;

		if (this.current_weather != this.old_weather) {
			// Entering or leaving peaceful weather reinitializes the ambient objects on the board.
			if (this.current_weather == "peaceful" || this.old_weather == "peaceful") {
				this.game.ambient_objects.initBoard();
			}

			this.old_weather = this.current_weather;

			if (w_type.HasField ("animation")) {
				this.setWeatherGfx(w_type ["animation"].str);
			} else {
				this.setWeatherGfx();
			}

			this.game.setFullScreenOverlay();
			if (this.show_fx) {
				this.weather_gfx.alpha = 1f;
			}

			this.setWeatherParticles (this.current_weather);
		}
	}

	public void Clear ()
	{
		foreach (GFXSprite obj in cached_weather.Values)
		{
			obj.gameObject.SetActive(false);
		}
	}

	public void setWeatherGfx (string _animation_name = null)
	{
		if (!show_fx) {
			return ;
		}

		// With weather animations turned off, every cached sprite is hidden and nothing is
		// created.
		if (Main.no_weather_animations) {
			foreach (GFXSprite obj in cached_weather.Values)
			{
				obj.gameObject.SetActive(false);
			}

			return;
		}

		foreach (GFXSprite obj in cached_weather.Values)
		{
			obj.gameObject.SetActive(false);
		}

		// A null name leaves all animations hidden.
		if (_animation_name != null) {
			if (cached_weather.ContainsKey(_animation_name)) {
				cached_weather[_animation_name].gameObject.SetActive(true);
			} else {
				cached_weather[_animation_name] = Assets.getSpecialAnimationSprite (_animation_name, false);

				if (_animation_name == "weather_sun")
				{
					// The sun animation gets a new Photoshop/Overlay material on each of its
					// sprite renderers.
					SpriteRenderer[] src = cached_weather[_animation_name].gameObject.GetComponentsInChildren<SpriteRenderer>();

					for (int i = 0; i < src.Length; ++i)
					{
						src[i].sharedMaterial = new Material(Shader.Find ("Photoshop/Overlay"));
					}
				}

				weather_gfx.addChild (cached_weather[_animation_name], true);
			}
		}
	}
	
	public void setWeatherParticles (string _climate)
	{
		if (!this.show_fx) {
			return ;
		}

		// The boost room hides the particles and sets up no emitter.
		if (game.game_mode == "boost_room")
		{
			if (this.weather_particles != null)
			{
				this.weather_particles.gameObject.SetActive(false);
			}
			return;
		}

		// Only normal and deep_snow emit snow. Deep snow doubles speed, halves particle life and
		// emits every 15 instead of 20; a life of 190 becomes 95.
		if (_climate == "normal" || _climate == "deep_snow") {
			this.particles_set = true;
			int _speed_mult = (_climate == "normal")?1:2;
			ParticleEmiter pe = ParticleEmiter.GetParticleEmiter (this.weather_particles, delegate(ParticleEmiter _e) {
				int rnd_type = Funcs.randomNumber (1, 7);
				string particle_anim = "fx_snowflake_" + rnd_type;
				Particle p = ParticleEmiter.GetParticle (_e, particle_anim);
				p.x = Funcs.randomNumber (50f * Main.getScaleX() / 100f, 6f * Main.getScaleX());
				if (this.old_wind_season) {
					p.x += 2;
				}
				p.y = 0.5f * Main.getScaleY();
				p.speed_x = _speed_mult * Funcs.randomNumber (-12, 12) / 10 * Main.getScaleX ();
				p.speed_y = 3 * _speed_mult * Main.getScaleY ();
				if (rnd_type <= 4) {
					p.life = Funcs.randomNumber (80, 190);
				} else {
					p.life = 190;
				}
				p.life /= _speed_mult;
			});
			pe.total_particles = 0;
			pe.new_particle_every = (_climate == "normal")?20:15;

			// Ninety updates fill the screen, so snow is already falling when the room appears.
			for (int i = 0; i < 90; i++) {
				this.weather_particles.update ();
			}
		}
	}

	// SOUNDS CONTROL

	public static void ResetSoundStates ()
	{
		// Replaces the list with an empty one; ambient_sound_states is left untouched.
		_sound_states = new List<SoundState> ();
	}
}

/// <summary>
/// Fade state for one ambient loop: current and target volume, step sizes, the position to resume
/// from, and the playing sound or null.
/// </summary>
public class SoundState
{
	public string name;
	public float volume;
	public float position;
	public float target_volume;
	public float increase_delta;
	public float decrease_delta;
	public SoundObject sound;
	
	public SoundState (string _name, float _t_vol = 0f, float _i_delta = 0f, float _d_delta = 0f)
	{
		this.name = _name;
		this.volume = 0f;
		this.position = 0f;
		this.target_volume = _t_vol;
		this.increase_delta = _i_delta;
		this.decrease_delta = _d_delta;
	}
}
