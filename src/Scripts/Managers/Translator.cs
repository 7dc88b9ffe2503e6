/*
 * Looks up localized strings by key in one loaded JSON object per language and replaces %0, %1 and
 * so on with the given parameters. The constructor maps six language codes to asset names and
 * loads English first; setCurrentLanguage swaps in another object. Lookups of missing keys go
 * through error, which calls the callback set by setErrorFunction or throws when none is set.
 * translatePool treats a key's value as a list and returns one entry at random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Translator
{
	private Dictionary<string, JSONObject> languages = new Dictionary<string, JSONObject>();
	private Dictionary<string, string> language_names = new Dictionary<string, string>();

	/// <summary>
	/// error passes only the message, so _force_show takes its default of true on calls made from
	/// this class.
	/// </summary>
	public delegate void ErrorFunction(string _msg, bool _force_show = true);
	private ErrorFunction error_func;

	public Translator()
	{
		language_names.Add("en", "english");
		language_names.Add("es", "spanish");
		language_names.Add("it", "italian");
		language_names.Add("fr", "french");
		language_names.Add("de", "german");
		language_names.Add("ja", "japanese");
		current_language_name = "en";
		current_language = Assets.LoadJSON(language_names[current_language_name]);
	}
	private JSONObject current_language;
	private string current_language_name;
	public string getCurrentLanguageName()
	{
		return current_language_name;
	}
	public string translate(string _text, List<string> _parameters = null)
	{
		if (!elementExists(_text))
		{
			error("translate: '" + _text + "' doesn't exist");
			// A missing key falls back to the key text itself, with parameters applied, once the
			// error callback returns.
			return replaceParameters(_text, _parameters);
		}
		string _translation = current_language[_text].str;
		return replaceParameters(_translation, _parameters);
	}
	public bool elementExists(string _text)
	{
		return current_language[_text] == null ? false : true;
	}
	public void error(string _error)
	{
		if (error_func != null) {
			error_func(_error);
		} else { 
			throw new System.Exception(_error);
		}
	}
	/// <summary>
	/// Each index i replaces "%i" in turn; e.g. "Hi %0, %1 left" with ["you", "3"] becomes "Hi you,
	/// 3 left". A null list returns the text unchanged.
	/// </summary>
	public string replaceParameters(string _text, List<string> _parameters = null)
	{
		if (_parameters == null) { return _text; }
		string _return_text = _text;
		for (int i = 0; i < _parameters.Count; i++) {
			_return_text = _return_text.Replace("%" + i, _parameters[i]);
		}
		return _return_text;
	}
	public JSONObject getElement(string _text)
	{
		if (!elementExists(_text))
		{
			error("getElement: '" + _text + "' doesn't exist");
		}
		// When a callback is set and the key is missing, execution continues here and the result
		// is null, the same value elementExists tested.
		return current_language[_text];
	}
	public void setErrorFunction(ErrorFunction _ef)
	{
		error_func = _ef;
	}
	public List<string> getLanguageNames()
	{
		return new List<string>(language_names.Keys);
	}
	public void setCurrentLanguage(string _name)
	{
		// Asking for the language already loaded returns early, so nothing is reloaded.
		if (_name == current_language_name) { return; }

		if (!language_names.ContainsKey(_name))
		{
			error("setCurrentLanguage: " + _name + " doesn't exist");
		}
		current_language = Assets.LoadJSON(language_names[_name]);
		current_language_name = _name;
	}
	public JSONObject getCurrentLanguageObject()
	{
		return current_language;
	}
	public string translatePool(string _pool_name, List<string> _parameters = null)
	{
		Funcs.assert(elementExists(_pool_name), "Pool " + _pool_name + " doesn't exist" );

		JSONObject _pool = current_language[_pool_name];

		// Scales a random fraction by the entry count and truncates it; with 4 entries, 0.6 gives
		// 2.4 and so index 2.
		int _idx = (int)(UnityEngine.Random.value * _pool.list.Count);

		string _translation = _pool[_idx].str;

		return replaceParameters(_translation, _parameters);
	}
}
