// Replacement for DOTween (DG.Tweening): float tweens and sequences that advance with the frames' time, by id.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// This stub defines only four eases, while DOTween has many more.
	/// </summary>
	public enum Ease
	{
		Linear,
		InExpo,
		InOutCubic,
		OutSine
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public abstract class Tween
	{
		public object id;

		internal double delay;
		internal double duration;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease ease = Ease.Linear;
		internal bool easeSet;
		internal TweenCallback onUpdate;
		internal TweenCallback onComplete;
		internal bool started;
		internal bool complete;
		internal bool killed;
		internal bool sequenced;
		internal double elapsed;

		internal int loopCount
		{
			get
			{
				if (loops == 0) return 1;
				if (loops < 0 && sequenced) return 1;
				return loops;
			}
		}

		internal double fullDuration
		{
			get { return loopCount < 0 ? double.PositiveInfinity : delay + duration * loopCount; }
		}

		internal bool dead
		{
			get { return killed || complete; }
		}

		internal virtual void startup()
		{
		}

		internal abstract void apply(int _loop, double _local);

		internal virtual void rewind()
		{
			complete = false;
		}

		internal void render(double _time)
		{
			if (dead) return;
			double t = _time - delay;
			if (t < 0) return;
			if (!started)
			{
				started = true;
				startup();
				if (killed) return;
			}
			int n = loopCount;
			int loop;
			double local;
			bool done;
			if (duration <= 0)
			{
				loop = n < 0 ? 0 : n - 1;
				local = 0;
				done = true;
			}
			else if (n >= 0 && t >= duration * n)
			{
				loop = n - 1;
				local = duration;
				done = true;
			}
			else
			{
				loop = (int)Math.Floor(t / duration);
				local = t - loop * duration;
				done = false;
			}
			apply(loop, local);
			if (killed) return;
			if (onUpdate != null) onUpdate();
			if (killed) return;
			if (done)
			{
				complete = true;
				if (onComplete != null) onComplete();
			}
		}

		internal static float evaluate(Ease _ease, bool _set, float _p)
		{
			if (!_set) return -_p * (_p - 2f);
			switch (_ease)
			{
				case Ease.InExpo:
					return _p <= 0f ? 0f : (float)Math.Pow(2, 10 * (_p - 1));
				case Ease.InOutCubic:
					return _p < 0.5f ? 4f * _p * _p * _p : 1f - (float)Math.Pow(-2f * _p + 2f, 3) / 2f;
				case Ease.OutSine:
					return (float)Math.Sin(_p * Math.PI / 2);
				default:
					return _p;
			}
		}
	}

	public abstract class Tweener : Tween
	{
		internal Func<float> getter;
		internal Action<float> setter;
		internal float startValue;
		internal float endValue;

		internal override void startup()
		{
			startValue = getter != null ? getter() : 0f;
		}

		internal override void apply(int _loop, double _local)
		{
			float p = duration > 0 ? (float)(_local / duration) : 1f;
			if (loopType == LoopType.Yoyo && _loop % 2 == 1) p = 1f - p;
			float e = p >= 1f ? 1f : evaluate(ease, easeSet, p);
			if (setter != null) setter(startValue + (endValue - startValue) * e);
		}
	}

	public sealed class Sequence : Tween
	{
		internal class Item
		{
			public double time;
			public Tween tween;
			public TweenCallback callback;
		}

		internal List<Item> items = new List<Item>();
		int lastLoop = -1;
		double lastLocal = -1;

		internal Sequence()
		{
			easeSet = true;
		}

		internal void insert(double _time, Tween _tween, TweenCallback _callback)
		{
			if (_tween != null)
			{
				if (_tween.sequenced) return;
				_tween.sequenced = true;
				DOTween.active.Remove(_tween);
			}
			Item item = new Item { time = _time, tween = _tween, callback = _callback };
			int at = items.Count;
			while (at > 0 && items[at - 1].time > _time) at--;
			items.Insert(at, item);
			double end = _tween != null ? _time + _tween.fullDuration : _time;
			if (end > duration) duration = end;
		}

		internal override void rewind()
		{
			base.rewind();
			lastLoop = -1;
			lastLocal = -1;
			foreach (Item item in items)
			{
				if (item.tween != null) item.tween.rewind();
			}
		}

		internal override void apply(int _loop, double _local)
		{
			double pos = _local;
			if (duration > 0 && easeSet) pos = evaluate(ease, true, (float)(_local / duration)) * duration;
			if (_loop != lastLoop)
			{
				if (lastLoop >= 0)
				{
					run(lastLocal, duration);
					if (killed) return;
					for (int k = lastLoop + 1; k < _loop; k++)
					{
						restart();
						run(-1, duration);
						if (killed) return;
					}
					restart();
				}
				lastLoop = _loop;
				lastLocal = -1;
			}
			run(lastLocal, pos);
			lastLocal = pos;
		}

		void restart()
		{
			foreach (Item item in items)
			{
				if (item.tween != null) item.tween.rewind();
			}
		}

		void run(double _from, double _to)
		{
			Item[] snapshot = items.ToArray();
			foreach (Item item in snapshot)
			{
				if (killed) return;
				if (item.tween != null)
				{
					if (_to >= item.time && !item.tween.dead) item.tween.render(_to - item.time);
				}
				else if (item.callback != null && item.time > _from && item.time <= _to)
				{
					item.callback();
				}
			}
		}
	}

	public static class DOTween
	{
		internal static List<Tween> active = new List<Tween>();
		static GameObject manager;

		static void register(Tween _t)
		{
			if (!manager)
			{
				manager = new GameObject("[DOTween]");
				manager.AddComponent<DOTweenComponent>();
			}
			active.Add(_t);
		}

		internal static void update(float _dt)
		{
			Tween[] snapshot = active.ToArray();
			foreach (Tween t in snapshot)
			{
				if (t.dead || t.sequenced) continue;
				t.elapsed += _dt;
				try
				{
					t.render(t.elapsed);
				}
				catch (Exception _e)
				{
					// safe mode: a tween whose target is gone is killed
					t.killed = true;
					Debug.LogWarning("DOTween safe mode: tween killed (" + _e.GetType().Name + ")");
				}
			}
			active.RemoveAll(t => t.dead || t.sequenced);
		}

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			TweenerCore<float, float, FloatOptions> t = new TweenerCore<float, float, FloatOptions>();
			if (getter != null) t.getter = () => getter();
			if (setter != null) t.setter = (float x) => setter(x);
			t.endValue = endValue;
			t.duration = duration;
			register(t);
			return t;
		}

		public static Sequence Sequence()
		{
			Sequence s = new Sequence();
			register(s);
			return s;
		}

		/// <summary>
		/// This stub compares only against ids, whereas DOTween's Kill also matches a tween's
		/// target.
		/// </summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			if (targetOrId == null) return 0;
			int count = 0;
			foreach (Tween t in active.ToArray())
			{
				if (t.dead || t.sequenced || !targetOrId.Equals(t.id)) continue;
				if (complete && t.loopCount >= 0) t.render(t.fullDuration);
				t.killed = true;
				count++;
			}
			return count;
		}

		/// <summary>
		/// alsoCheckIfIsPlaying is ignored here because tweens in this stub cannot be paused,
		/// whereas in DOTween, setting it to true counts only tweens that are playing.
		/// </summary>
		public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
		{
			if (targetOrId == null) return false;
			foreach (Tween t in active)
			{
				if (!t.dead && !t.sequenced && targetOrId.Equals(t.id)) return true;
			}
			return false;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetId<T>(this T t, object id) where T : Tween
		{
			t.id = id;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (!t.started) t.delay = delay;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			t.easeSet = true;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			if (!t.started) t.loops = loops;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (!t.started)
			{
				t.loops = loops;
				t.loopType = loopType;
			}
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onUpdate = action;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t)
		{
			if (!s.started && t != null) s.insert(s.duration, t, null);
			return s;
		}

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			if (!s.started && t != null) s.insert(atPosition, t, null);
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
		{
			if (!s.started && callback != null) s.insert(s.duration, null, callback);
			return s;
		}

		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			if (!s.started) s.duration += interval;
			return s;
		}
	}

	public static class TweenExtensions
	{
		/// <summary>
		/// Play does nothing here, since tweens in this stub run as soon as they are registered; in
		/// DOTween it resumes a paused tween.
		/// </summary>
		public static T Play<T>(this T t) where T : Tween
		{
			return t;
		}
	}
}
