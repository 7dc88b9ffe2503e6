/*
 * Runs any per-frame delegate supplied by the caller on a sprite, with optional done and cancel
 * callbacks; the delegate types it declares are the ones the animations here use.
 */
using UnityEngine;

public class ProceduralAnimationFunction : ProceduralAnimation
{
	public delegate void proceduralAnimationDelegate(float _f);
	public delegate void proceduralAnimationDoneDelegate();

    public ProceduralAnimationFunction(PA_Group _group, GFXSprite _spr, proceduralAnimationDelegate _func, proceduralAnimationDoneDelegate _animation_done = null, proceduralAnimationDoneDelegate _animation_cancel = null)
    {
    	init(_group, _spr, _func, _animation_done, _animation_cancel);
    }
}
