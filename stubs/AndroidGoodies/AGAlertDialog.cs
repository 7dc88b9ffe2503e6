// Stand-in for the native alert dialog of the Android Goodies asset: a GameObject "AGAlertDialog" showing its title and body as texts and its two buttons as clickable texts.
using System;
using UnityEngine;

namespace DeadMosquito.AndroidGoodies
{
	public enum AGDialogTheme
	{
		Default,
		Dark
	}

	public static class AGAlertDialog
	{
		/// <summary>
		/// This stub ignores theme and onDismiss, whereas the asset styles its dialog by the theme
		/// and calls onDismiss when the dialog is dismissed.
		/// </summary>
		public static void ShowMessageDialog(string title, string body, string positiveButtonText, Action onPositiveButtonClick, string negativeButtonText, Action onNegativeButtonClick, Action onDismiss = null, AGDialogTheme theme = AGDialogTheme.Default)
		{
			GameObject dialog = new GameObject("AGAlertDialog");
			addText(dialog, "title", title);
			if (!string.IsNullOrEmpty(body)) addText(dialog, "body", body);
			addText(dialog, "yes", positiveButtonText).AddComponent<AGAlertDialogButton>().init(dialog, onPositiveButtonClick);
			addText(dialog, "no", negativeButtonText).AddComponent<AGAlertDialogButton>().init(dialog, onNegativeButtonClick);
		}

		static GameObject addText(GameObject _dialog, string _name, string _text)
		{
			GameObject child = new GameObject(_name);
			child.transform.SetParent(_dialog.transform, false);
			child.AddComponent<UnityEngine.UI.Text>().text = _text ?? string.Empty;
			return child;
		}
	}

	public class AGAlertDialogButton : MonoBehaviour
	{
		GameObject dialog;
		Action callback;

		internal void init(GameObject _dialog, Action _callback)
		{
			dialog = _dialog;
			callback = _callback;
		}

		void OnMouseDown()
		{
			if (!dialog) return;
			UnityEngine.Object.Destroy(dialog);
			dialog = null;
			if (callback != null) callback();
		}
	}
}
