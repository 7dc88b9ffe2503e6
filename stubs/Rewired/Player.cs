// Replacement for the Rewired input library: a player whose named actions read the typed keys (UnityEngine.Input.GetKeyDown) through the action map.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public class Player
	{
		readonly ActionMap map;
		readonly ControllerHelper helper;

		internal Player(ActionMap _map)
		{
			map = _map;
			helper = new ControllerHelper(_map);
		}

		public ControllerHelper controllers
		{
			get { return helper; }
		}

		/// <summary>
		/// Only keys pressed this frame count, unlike Rewired, which reads held input.
		/// </summary>
		public float GetAxis(string actionName)
		{
			List<KeyValuePair<KeyCode, float>> keys;
			if (!map.axes.TryGetValue(actionName, out keys)) return 0f;
			float value = 0f;
			foreach (KeyValuePair<KeyCode, float> key in keys)
			{
				if (Input.GetKeyDown(key.Key)) value += key.Value;
			}
			return Mathf.Max(-1f, Mathf.Min(1f, value));
		}

		/// <summary>
		/// True only on the press frame, unlike Rewired, where GetButton stays true while the
		/// button is held.
		/// </summary>
		public bool GetButton(string actionName)
		{
			return GetButtonDown(actionName);
		}

		public bool GetButtonDown(string actionName)
		{
			KeyCode code;
			return map.buttons.TryGetValue(actionName, out code) && Input.GetKeyDown(code);
		}

		public bool GetAnyButtonDown()
		{
			foreach (KeyCode code in map.buttons.Values)
			{
				if (Input.GetKeyDown(code)) return true;
			}
			return false;
		}

		public sealed class ControllerHelper
		{
			readonly Controller keyboard = new Controller();
			readonly MapHelper map_helper;

			internal ControllerHelper(ActionMap _map)
			{
				map_helper = new MapHelper(_map);
			}

			public MapHelper maps
			{
				get { return map_helper; }
			}

			public Controller GetLastActiveController()
			{
				return keyboard;
			}

			public sealed class MapHelper
			{
				readonly ActionMap map;

				internal MapHelper(ActionMap _map)
				{
					map = _map;
				}

				public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps)
				{
					string name;
					if (!map.key_names.TryGetValue(actionName, out name)) return null;
					return new ActionElementMap(name);
				}
			}
		}
	}
}
