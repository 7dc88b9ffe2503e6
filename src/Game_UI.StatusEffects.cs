/*
 * Handles full-screen UI effects: fading out the white layer, laying out multi-line text one line
 * at a time, and tinting the screen for named status effects. The red, yellow and green effects
 * first fire the cancel dispatcher. Each then adds overlays that fade in after 2 s and subscribes
 * one closure to each of two dispatchers. The dialog-over closure fades the overlays out slowly
 * and the cancel closure fades them out in 1 s. The dialog path keeps its cancel listener until
 * its own fade ends, so a cancel during that fade still runs.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

public partial class Game_UI : GFXSprite
{
	/// <summary>
	/// プロシージャル演出で消す。
	/// </summary>
	/// <param name="_animation_done">完了時に呼ばれる。</param>
	public void hideWhite(ProceduralAnimationFunction.proceduralAnimationDoneDelegate _animation_done = null)
	{
		// With no white layer the callback still runs at once, so callers can always chain on
		// _animation_done.
		if (this.white != null)
		{
			Sequence mySequence = DOTween.Sequence();
			mySequence.SetEase(Ease.Linear);
			// Tweens white.alpha toward 0 over 0.25 s through skipTween.
			mySequence.Append(
				skipTween(
					this.white, 0.25f,
					new getter(() => this.white.alpha),
					new setter((x) => this.white.alpha = x),
					0f, true));
			// Cleanup waits for the fade to finish. Objects go back to the board before white is
			// destroyed, and white_objects is cleared so a later hide does not move them again.
			mySequence.OnComplete(() => {
				//白消し中にTile上の立体物を一旦前面に出していたので、ここで位置を戻す。
				moveWhiteObjectsBack();
				this.white.destroy();
				this.white = null;
				white_objects.Clear();
				if (_animation_done != null) _animation_done();
			});
			// The white sprite is the sequence id, so the fade can be found or killed through that
			// object.
			mySequence.SetId(this.white);
			mySequence.Play();
		}
		else
		{
			if (_animation_done != null) _animation_done();
		}
	}

	private void moveWhiteObjectsBack()
	{
		// Re-adds each lifted object to the board's tiles layer, skipping entries whose Unity
		// gameObject is already gone.
		foreach (DORLERIO_GameObject r in this.white_objects)
		{
			if (r.gameObject != null)
			{
				// The flag is raised only for the addChild call and lowered right after it.
				r.forceDontRemoveFromStage = true;
				this.board.tiles_layer.addChild(r, true);
				r.forceDontRemoveFromStage = false;

				//boardの外に出た時に消えて、戻ってくるとたまにアニメーションしておかしくなるので再生
				if (r.board != null) { r.board.setSpecialAnimations(r); }
			}
		}
	}

	public bool isHelpBox()
	{
		// True only when help_box exists and is visible.
		if ((this.help_box == null) || (!this.help_box.visible))
			return false;
		return true;
	}

	public GFXTextField createMultilineText(string _str, float _center_x, float _center_y, float _width = 350f, bool _bold = false, int _text_size = 18)
	{
		//ここから、スペース削除と、改行区切りの処理をしていく
		_str = Funcs.trimWhitespace(_str);  //前後の空白を消す
		_str = _str.Replace("/n", "\n");  //"/n" と書かれた改行にも対応する。
		_str = _str.Replace(@"\n", "\n");  //もしかしたらこうやって来る文字列があるかもしれないので。

		// The field is 75 px high, scaled by screen. Any line whose textHeight exceeds that height
		// is treated as too long and gets split below.
		GFXTextField _tf = Funcs.createQuickText(string.Empty, 0f, 0f, _width * Main.getScaleX(), 75f * Main.getScaleY(), 2703682u, _text_size * Main.getScaleX(), _bold ? Assets.REGULAR_BOLD_FONT : Assets.REGULAR_FONT, "left");

		//改行で区切り、_widthの幅に収まらない行は自動改行する。
		List<string> _strings = new List<string>(_str.Split('\n'));
		// Each pass finds the first overflowing line _j, splits it once and pushes the remainder
		// onto the following line. The next pass checks that line again, until every line fits.
		for (;;)
		{
			bool _break_now = true;
			int _j;
			for (_j = 0; _j < _strings.Count; _j++)
			{
				_tf.text = _strings[_j];
				// Overflow is judged by rendered height, not by character count.
				if (_tf.height < _tf.textHeight)
				{
					_break_now = false;
					break;
				}
			}
			if (_break_now) break;

			//自動改行の処理
			int _found = -1;
			// Prefers a sentence end: the last '.', '?' or '!' at or before index Length-3.
			// Example: for "Hi. Go now!" (length 11) the search starts at 8, so the '!' at 10 is
			// missed and the '.' at 2 is used.
			foreach (string _deli in new string[] { ".", "?", "!" })
			{
				int _n = _strings[_j].Length - 3;
				if (_n < 0) _n = 0;
				_found = Mathf.Max(_found, _strings[_j].LastIndexOf(_deli, _n));
			}
			// If a quote follows the punctuation, the split point moves one right so the closing
			// quote stays with its sentence.
			if ((_strings[_j].Length > _found + 1) && (_found > 0))
			{
				if ((_strings[_j][_found + 1] == '\'') || (_strings[_j][_found + 1] == '\"'))
				{
					_found = _found + 1; //"."の右の"や'にスペースをつけない。
				}
			}
			if (_found == -1)
			{
				// Without punctuation, falls back to the last space at or before the middle of the
				// line.
				_found = _strings[_j].LastIndexOf(" ", _strings[_j].Length / 2);
			}
			if (_found == -1)
			{
				//空白が見つからないなら見た目下手になるが、とにかく改行させる
				if (_strings[_j].Length > 2)
				{
					// Without a space the line is cut at its midpoint. Example: a 10-character
					// word gives _found 5, so it splits into characters 0–5 and 6–9.
					_found = _strings[_j].Length / 2;
				}
			}
			if (_found == -1)
			{
				// An overflowing line of 2 or fewer characters cannot be split, so wrapping stops
				// and the remaining lines are used as they are.
				Main.warn("was not able to split string small enough: " + _strings[_j]);
				break;
			}

			// The split character itself (punctuation, quote or space) ends the left part.
			string _ls = Funcs.trimSpace(_strings[_j].Substring(0, _found + 1));
			string _rs = Funcs.trimSpace(_strings[_j].Substring(_found + 1));
			_found = -1;
			_strings[_j] = _ls;
			// The remainder is prepended to the following line so the text keeps its order, and
			// the next pass may split it again. If this was the last line, the remainder becomes a
			// new line.
			if (_strings.Count > _j + 1)
			{
				string _sp = " ";
				// No joining space when the remainder is empty or ends in a newline.
				if ((_rs.Length == 0) || (_rs[_rs.Length - 1] == '\n'))
				{
					_sp = String.Empty;
				}
				_strings[_j + 1] = _rs + _sp + _strings[_j + 1];
			}
			else
			{
				_strings.Add(_rs);
			}
		}

		//文章を順に表示されて行くように設定
		this.multilineNextText = delegate
		{
			// Each call shows and removes the first pending line. The captured _strings list
			// persists between calls.
			_tf.text = _strings[0];
			float _text_width = _tf.width;
			// Centres on the smaller of field width and text width.
			if (_tf.textWidth < _text_width)
			{
				_text_width = _tf.textWidth;
			}
			// Widths are in pixels and positions in hundreds of pixels. Example: text 200 px wide
			// with _center_x 3 gives x = 3 - 1 = 2.
			_tf.x = _center_x - _text_width / 2f / 100f;
			// Only when the text is at least as wide as the field, so the field width was used, is
			// x nudged right by 0.265.
			if (_text_width != _tf.textWidth)
			{
				_tf.x += 0.265f;
			}
			// The y position is the negated centre plus half the text height. Japanese text gets a
			// further quarter height.
			_tf.y = -_center_y + _tf.textHeight / 2f / 100f;
			if (Assets.getCurrentLanguageName() == "ja")
			{
				_tf.y += _tf.textHeight / 4f / 100f; //日本語は下が見切れるので補正
			}
			// After the last line the delegate clears itself, so a null multilineNextText means
			// there are no more lines.
			_strings.RemoveAt(0);
			if (_strings.Count == 0)
			{
				this.multilineNextText = null;
			}
		};
		// The first line is already shown when the field is returned.
		this.multilineNextText();

		return _tf;
	}

	/// <summary>
	/// 状態異常演出を行う。
	/// 状態異常演出でないときにこのメソッドをコールした場合は何もしない。
	/// </summary>
	/// <param name="_effect"></param>
	public void doStatusEffect(string _effect)
	{
		switch (_effect)
		{
			case "red":
				this.doStatusEffectRed();
				break;
			case "green":
				this.doStatusEffectGreen();
				break;
			case "yellow":
				this.doStatusEffectYellow();
				break;
			case "storm":
				this.doStatusEffectStorm();
				break;
			case "dark_alone":
				this.doStatusEffectDarkAlone();
				break;
			case "gray_world":
				this.doStatusEffectGrayWorld();
				break;
			case "hearts":
				this.doStatusEffectHearts();
				break;
		}
	}

	public void statusEffectDialogOver()
	{
		// Does nothing when there is no dialog dispatcher.
		if (this._dialog_over_dispatcher != null)
		{
			this._dialog_over_dispatcher.dispatchEvent("_");
		}
	}

	public void cancelStatusEffects()
	{
		// Every effect's cancel closure listens here, so this ends any running effect with its 1 s
		// fade.
		this._cancel_effect_dispatcher.dispatchEvent("_");
	}

	public void doStatusEffectRed()
	{
		// Must run before this effect adds its listeners at the end; otherwise this dispatch would
		// cancel the new effect as well.
		this.cancelStatusEffects();

		var _container = GFXSprite.GetGFXSprite("Status Effect Red Container");
		this.layer_ui_effects.addChild(_container, true);

		// An additive full-screen tint that rises to alpha 0.5 over 5 s after a 2 s delay.
		GFXSprite _overlay = this.createWhiteLayer(8858914u);
		_overlay.blendMode = "add";
		_overlay.alpha = 0f;
		{
			Tween tween = DOTween.To(
				new DOGetter<float>(() => _overlay.alpha),
				new DOSetter<float>((x) => { _overlay.alpha = x; }),
				0.5f, 5f);
			Sequence mySequence = DOTween.Sequence();
			mySequence.SetDelay(2f);
			mySequence.SetEase(Ease.Linear);
			mySequence.Append(tween);
			mySequence.SetId(_overlay);
			mySequence.Play();
		}
		this.layer_ui_effects.addChild(_overlay, true);

		// A vignette layer that rises to full alpha on the same 2 s + 5 s timing.
		GFXSprite _overlay_vignete = this.getEventEffectColor(0, 0, 0, 0.7137255f, 0f, 0f);
		this.layer_ui_effects.addChild(_overlay_vignete, true);
		Main.game.adaptBigLayer(_overlay_vignete, false, true);
		_overlay_vignete.alpha = 0f;
		{
			Tween tween = DOTween.To(
				new DOGetter<float>(() => _overlay_vignete.alpha),
				new DOSetter<float>((x) => { _overlay_vignete.alpha = x; }),
				1f, 5f);
			Sequence mySequence = DOTween.Sequence();
			mySequence.SetDelay(2f);
			mySequence.SetEase(Ease.Linear);
			mySequence.Append(tween);
			mySequence.SetId(_overlay_vignete);
			mySequence.Play();
		}

		// Stays true until one of the closures finishes its tint fade.
		this.hero_sad = true;

		// Declared as null first so each closure can refer to itself and to the other when
		// removing listeners.
		DORLERIO_EventDispatcher.Callback _dialog_over_closure = null;
		DORLERIO_EventDispatcher.Callback _cancel_closure = null;

		// Dialog over fades both layers out over 4 s from their current alpha. The cancel listener
		// is removed only when the tint fade ends.
		_dialog_over_closure = () =>
		{
			// Removed at once so a second dialog-over event cannot start another fade.
			this._dialog_over_dispatcher.removeEventListener("_", _dialog_over_closure);

			var _hero_sad_end = new TweenCallback(() =>
			{
				if (this.layer_ui_effects != null)
				{
					this.layer_ui_effects.removeChild(_overlay, true);
				}
				this._cancel_effect_dispatcher.removeEventListener("_", _cancel_closure);
				this.hero_sad = false;
				_overlay_vignete.removeFiltersChildren(true);
			});
			{
				Tween tween = DOTween.To(
					new DOGetter<float>(() => _overlay.alpha),
					new DOSetter<float>((x) => { _overlay.alpha = x; }),
					0f, 4f);
				Sequence mySequence = DOTween.Sequence();
				mySequence.SetEase(Ease.Linear);
				mySequence.Append(tween);
				mySequence.OnComplete(_hero_sad_end);
				mySequence.SetId(_overlay);
				mySequence.Play();
			}

			var _overlay_vignete_transparent = new TweenCallback(() =>
			{
				// Removes and disposes the vignette only if the effects layer still exists.
				if (this.layer_ui_effects != null)
				{
					this.layer_ui_effects.removeChild(_overlay_vignete, true);
					_overlay_vignete.dispose();
				}
			});
			{
				Tween tween = DOTween.To(
					new DOGetter<float>(() => _overlay_vignete.alpha),
					new DOSetter<float>((x) => { _overlay_vignete.alpha = x; }),
					0f, 4f);
				Sequence mySequence = DOTween.Sequence();
				mySequence.SetEase(Ease.Linear);
				mySequence.Append(tween);
				mySequence.OnComplete(_overlay_vignete_transparent);
				mySequence.SetId(_overlay_vignete);
				mySequence.Play();
			}
		};

		// Cancel does the same teardown in 1 s instead of 4 s and removes both listeners
		// immediately.
		_cancel_closure = () =>
		{
			this._dialog_over_dispatcher.removeEventListener("_", _dialog_over_closure);
			this._cancel_effect_dispatcher.removeEventListener("_", _cancel_closure);

			var _hero_sad_end = new TweenCallback(() =>
			{
				if (this.layer_ui_effects != null)
				{
					this.layer_ui_effects.removeChild(_overlay, true);
				}

				this.hero_sad = false;
				_overlay_vignete.removeFiltersChildren(true);
			});

			var _overlay_vignete_transparent = new TweenCallback(() =>
			{
				if (this.layer_ui_effects != null)
				{
					this.layer_ui_effects.removeChild(_overlay_vignete, true);
					_overlay_vignete.dispose();
				}
			});

			{
				Tween tween = DOTween.To(
					new DOGetter<float>(() => _overlay.alpha),
					new DOSetter<float>((x) => { _overlay.alpha = x; }),
					0f, 1f);
				Sequence mySequence = DOTween.Sequence();
				mySequence.SetEase(Ease.Linear);
				mySequence.Append(tween);
				mySequence.OnComplete(_hero_sad_end);
				mySequence.SetId(_overlay);
				mySequence.Play();
			}

			{
				Tween tween = DOTween.To(
					new DOGetter<float>(() => _overlay_vignete.alpha),
					new DOSetter<float>((x) => { _overlay_vignete.alpha = x; }),
					0f, 1f);
				Sequence mySequence = DOTween.Sequence();
				mySequence.SetEase(Ease.Linear);
				mySequence.Append(tween);
				mySequence.OnComplete(_overlay_vignete_transparent);
				mySequence.SetId(_overlay_vignete);
				mySequence.Play();
			}
		};

		// Listeners are added only after cancelStatusEffects has fired, so starting this effect
		// does not cancel it.
		this._dialog_over_dispatcher.addEventListener("_", _dialog_over_closure);
		this._cancel_effect_dispatcher.addEventListener("_", _cancel_closure);
	}

	public void doStatusEffectYellow()
	{
		this.cancelStatusEffects();

		// Same lifecycle as the red effect, but the tint is weaker (alpha 0.3) and hero_sad is
		// never touched.
		GFXSprite _overlay = this.createWhiteLayer(10850048u);
		_overlay.blendMode = "add";
		_overlay.alpha = 0f;
		{
			Tween tween = DOTween.To(
				new DOGetter<float>(() => _overlay.alpha),
				new DOSetter<float>((x) => { _overlay.alpha = x; }),
				0.3f, 5f);
			Sequence mySequence = DOTween.Sequence();
			mySequence.SetDelay(2f);
			mySequence.SetEase(Ease.Linear);
			mySequence.Append(tween);
			mySequence.SetId(_overlay);
			mySequence.Play();
		}
		this.layer_ui_effects.addChild(_overlay, true);

		GFXSprite _overlay_vignete = this.getEventEffectColor(0, 0, 0, 1f, 0.8235294f, 0f);
		this.layer_ui_effects.addChild(_overlay_vignete, true);
		Main.game.adaptBigLayer(_overlay_vignete, true, true);
		_overlay_vignete.alpha = 0f;
		{
			Tween tween = DOTween.To(
				new DOGetter<float>(() => _overlay_vignete.alpha),
				new DOSetter<float>((x) => { _overlay_vignete.alpha = x; }),
				1f, 5f);
			Sequence mySequence = DOTween.Sequence();
			mySequence.SetDelay(2f);
			mySequence.SetEase(Ease.Linear);
			mySequence.Append(tween);
			mySequence.SetId(_overlay_vignete);
			mySequence.Play();
		}

		DORLERIO_EventDispatcher.Callback _dialog_over_closure = null;
		DORLERIO_EventDispatcher.Callback _cancel_closure = null;

		_dialog_over_closure = () =>
		{
			this._dialog_over_dispatcher.removeEventListener("_", _dialog_over_closure);

			var _hero_sad_end = new TweenCallback(() =>
			{
				// As in red, the cancel listener stays until the tint fade completes.
				this._cancel_effect_dispatcher.removeEventListener("_", _cancel_closure);
				_overlay_vignete.removeFiltersChildren(true);
				if (this.layer_ui_effects != null)
				{
					this.layer_ui_effects.removeChild(_overlay, true);
				}
			});
			{
				Tween tween = DOTween.To(
					new DOGetter<float>(() => _overlay.alpha),
					new DOSetter<float>((x) => { _overlay.alpha = x; }),
					0f, 4f);
				Sequence mySequence = DOTween.Sequence();
				mySequence.SetEase(Ease.Linear);
				mySequence.Append(tween);
				mySequence.OnComplete(_hero_sad_end);
				mySequence.SetId(_overlay);
				mySequence.Play();
			}

			var _overlay_vignete_transparent = new TweenCallback(() =>
			{
				if (this.layer_ui_effects != null)
				{
					this.layer_ui_effects.removeChild(_overlay_vignete, true);
					_overlay_vignete.dispose();
				}
			});
			{
				Tween tween = DOTween.To(
					new DOGetter<float>(() => _overlay_vignete.alpha),
					new DOSetter<float>((x) => { _overlay_vignete.alpha = x; }),
					0f, 4f);
				Sequence mySequence = DOTween.Sequence();
				mySequence.SetEase(Ease.Linear);
				mySequence.Append(tween);
				mySequence.OnComplete(_overlay_vignete_transparent);
				mySequence.SetId(_overlay_vignete);
				mySequence.Play();
			}
		};

		_cancel_closure = () =>
		{
			// Both listeners go at once, and both layers fade out in 1 s.
			this._dialog_over_dispatcher.removeEventListener("_", _dialog_over_closure);
			this._cancel_effect_dispatcher.removeEventListener("_", _cancel_closure);

			var _hero_sad_end = new TweenCallback(() =>
			{
				if (this.layer_ui_effects != null)
				{
					this.layer_ui_effects.removeChild(_overlay, true);
				}
				_overlay_vignete.removeFiltersChildren(true);
			});
			{
				Tween tween = DOTween.To(
					new DOGetter<float>(() => _overlay.alpha),
					new DOSetter<float>((x) => { _overlay.alpha = x; }),
					0f, 1f);
				Sequence mySequence = DOTween.Sequence();
				mySequence.SetEase(Ease.Linear);
				mySequence.Append(tween);
				mySequence.OnComplete(_hero_sad_end);
				mySequence.SetId(_overlay);
				mySequence.Play();
			}

			var _overlay_vignete_transparent = new TweenCallback(() =>
			{
				if (this.layer_ui_effects != null)
				{
					this.layer_ui_effects.removeChild(_overlay_vignete, true);
					_overlay_vignete.dispose();
				}
			});
			{
				Tween tween = DOTween.To(
					new DOGetter<float>(() => _overlay_vignete.alpha),
					new DOSetter<float>((x) => { _overlay_vignete.alpha = x; }),
					0f, 1f);
				Sequence mySequence = DOTween.Sequence();
				mySequence.SetEase(Ease.Linear);
				mySequence.Append(tween);
				mySequence.OnComplete(_overlay_vignete_transparent);
				mySequence.SetId(_overlay_vignete);
				mySequence.Play();
			}
		};

		this._dialog_over_dispatcher.addEventListener("_", _dialog_over_closure);
		this._cancel_effect_dispatcher.addEventListener("_", _cancel_closure);
	}

	public void doStatusEffectGreen()
	{
		this.cancelStatusEffects();

		// Both green layers live in _container, so teardown fades and removes the container as one
		// unit.
		var _container = GFXSprite.GetGFXSprite("Status Effect Green");
		this.layer_ui_effects.addChild(_container, true);

		GFXSprite _overlay = this.createWhiteLayer(3697725u);
		_overlay.blendMode = "add";
		_overlay.alpha = 0f;

		var overlay_vignete = this.getEventEffectColor(0, 0, 0, 0.21960784f, 0.42352942f, 0.23921569f);
		Main.game.adaptBigLayer(overlay_vignete, false, true);
		overlay_vignete.alpha = 0f;

		// The layers join the container, and hero_sad is set, only when an empty 2 s sequence
		// completes.
		var _hero_pale_start = new TweenCallback(() =>
		{
			this.hero_sad = true;
			_container.addChild(_overlay, true);

			_container.addChild(overlay_vignete, true);
		});

		Sequence mySequence2 = DOTween.Sequence();
		mySequence2.SetDelay(2f);
		mySequence2.OnComplete(_hero_pale_start);
		mySequence2.Play();

		{
			// After the 2 s delay the tint pulses between 0 and 0.5, one second each way, looping
			// endlessly as a yoyo.
			Tween tween = DOTween.To(
				new DOGetter<float>(() => _overlay.alpha),
				new DOSetter<float>((x) => { _overlay.alpha = x; }),
				0.5f, 1f);
			tween.SetDelay(2f);
			tween.SetEase(Ease.Linear);
			tween.SetLoops(-1, LoopType.Yoyo);
			tween.SetId(_overlay);
		}

		{
			// The vignette pulses the same way, between 0 and full alpha.
			Tween tween = DOTween.To(
				new DOGetter<float>(() => overlay_vignete.alpha),
				new DOSetter<float>((x) => { overlay_vignete.alpha = x; }),
				1f, 1f);
			tween.SetDelay(2f);
			tween.SetEase(Ease.Linear);
			tween.SetLoops(-1, LoopType.Yoyo);
			tween.SetId(overlay_vignete);
		}

		DORLERIO_EventDispatcher.Callback _dialog_over_closure = null;
		DORLERIO_EventDispatcher.Callback _cancel_closure = null;

		// Dialog over fades the whole container's alpha over 5 s, then removes the container and
		// the cancel listener.
		_dialog_over_closure = () =>
		{
			this._dialog_over_dispatcher.removeEventListener("_", _dialog_over_closure);

			var _pale_out = new TweenCallback(() =>
			{
				this._cancel_effect_dispatcher.removeEventListener("_", _cancel_closure);
				if (this.layer_ui_effects != null)
				{
					this.layer_ui_effects.removeChild(_container, true);
				}
				this.hero_sad = false;
				// The vignette's color transform is removed at the end of either teardown path.
				overlay_vignete.removeColorTransform();
			});
			{
				Tween tween = DOTween.To(
					new DOGetter<float>(() => _container.alpha),
					new DOSetter<float>((x) => { _container.alpha = x; }),
					0f, 5f);
				tween.SetEase(Ease.Linear);
				tween.OnComplete(_pale_out);
				tween.SetId(_container);
			}
		};

		// Cancel fades the container in 1 s and drops both listeners immediately.
		_cancel_closure = () =>
		{
			this._dialog_over_dispatcher.removeEventListener("_", _dialog_over_closure);
			this._cancel_effect_dispatcher.removeEventListener("_", _cancel_closure);

			var _pale_out = new TweenCallback(() =>
			{
				if (this.layer_ui_effects != null)
				{
					this.layer_ui_effects.removeChild(_container, true);
				}
				this.hero_sad = false;
				overlay_vignete.removeColorTransform();
			});

			{
				Tween tween = DOTween.To(
					new DOGetter<float>(() => _container.alpha),
					new DOSetter<float>((x) => { _container.alpha = x; }),
					0f, 1f);
				tween.SetEase(Ease.Linear);
				tween.OnComplete(_pale_out);
				tween.SetId(_container);
			}
		};

		// Added last, after the cancel event has already fired, as in the other effects.
		this._dialog_over_dispatcher.addEventListener("_", _dialog_over_closure);
		this._cancel_effect_dispatcher.addEventListener("_", _cancel_closure);
	}
}
