/*
 * Holds Twitch input state: the dispatcher set through SetDispatcher and a map of key codes to
 * pressed flags, which releaseAllKeys walks to send a key-up for each held code.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Twitch : MonoBehaviour {
	private const string KEY_UP = "key up";
	private const string KEY_DOWN = "key down";

	public bool spamInputs = false;
	private Dictionary<uint, bool> keysDownNow = new Dictionary<uint, bool>();
	private ControlDispatcher controls;

	public void SetDispatcher(ControlDispatcher _controls) {
		controls = _controls;
	}

	private void releaseAllKeys() {
		foreach(uint code in keysDownNow.Keys) {
			if(keysDownNow[code] == true) {
				dispatchKey(KEY_UP, code);
			}
		}
	}
}
