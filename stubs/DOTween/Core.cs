// Replacement for DOTween (DG.Tweening.Core): getter/setter delegates, the typed tweener and the hidden component that advances every tween each frame.
using System.Collections.Generic;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	/// <summary>
	/// Empty here. DOTween's TweenerCore holds the getter, the setter and the start and end values.
	/// </summary>
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
	{
	}

	public class DOTweenComponent : MonoBehaviour
	{
		private void Update()
		{
			DOTween.update(Time.deltaTime);
		}
	}
}
