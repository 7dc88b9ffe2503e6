// Replacement for the Rewired input library: ReInput.players hands out the one keyboard player, whose actions are read through the action map Resources/rewired_actions.json.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		static PlayerHelper helper;

		public static PlayerHelper players
		{
			get
			{
				if (helper == null) helper = new PlayerHelper();
				return helper;
			}
		}

		public sealed class PlayerHelper
		{
			readonly Dictionary<int, Player> list = new Dictionary<int, Player>();
			ActionMap map;

			/// <summary>
			/// Any id gets a Player on first request, and all players share one action map. Rewired
			/// only knows the players set up in its Input Manager.
			/// </summary>
			public Player GetPlayer(int playerId)
			{
				if (map == null) map = ActionMap.load("rewired_actions");
				Player player;
				if (!list.TryGetValue(playerId, out player))
				{
					player = new Player(map);
					list[playerId] = player;
				}
				return player;
			}
		}
	}

	internal class ActionMap
	{
		public Dictionary<string, List<KeyValuePair<KeyCode, float>>> axes = new Dictionary<string, List<KeyValuePair<KeyCode, float>>>();
		public Dictionary<string, KeyCode> buttons = new Dictionary<string, KeyCode>();
		public Dictionary<string, string> key_names = new Dictionary<string, string>();

		/// <summary>
		/// Reads axes and buttons from a JSON text resource rather than from Rewired's Input
		/// Manager.
		/// </summary>
		public static ActionMap load(string _resource)
		{
			ActionMap map = new ActionMap();
			TextAsset asset = Resources.Load<TextAsset>(_resource);
			if (asset == null)
			{
				Debug.LogError("Rewired: action map Resources/" + _resource + " is missing");
				return map;
			}
			using (JsonDocument doc = JsonDocument.Parse(asset.text))
			{
				JsonElement section;
				if (doc.RootElement.TryGetProperty("axes", out section))
				{
					foreach (JsonProperty axis in section.EnumerateObject())
					{
						List<KeyValuePair<KeyCode, float>> keys = new List<KeyValuePair<KeyCode, float>>();
						foreach (JsonProperty key in axis.Value.EnumerateObject())
						{
							KeyCode code;
							if (parseKey(key.Name, out code)) keys.Add(new KeyValuePair<KeyCode, float>(code, key.Value.GetSingle()));
						}
						map.axes[axis.Name] = keys;
					}
				}
				if (doc.RootElement.TryGetProperty("buttons", out section))
				{
					foreach (JsonProperty button in section.EnumerateObject())
					{
						KeyCode code;
						string name = button.Value.GetString();
						if (parseKey(name, out code))
						{
							map.buttons[button.Name] = code;
							map.key_names[button.Name] = name;
						}
					}
				}
			}
			return map;
		}

		static bool parseKey(string _name, out KeyCode _code)
		{
			if (Enum.TryParse<KeyCode>(_name, out _code)) return true;
			Debug.LogWarning("Rewired: unknown key " + _name + " in the action map");
			return false;
		}
	}
}
