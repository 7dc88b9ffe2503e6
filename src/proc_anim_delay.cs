/*
 * Waits a number of frames on a sprite, then detaches, which fires the done callback.
 */
using UnityEngine;

public class ProceduralAnimationDelay : ProceduralAnimation
{
	public delegate void ProceduralAnimationDelayDelegate();

    public ProceduralAnimationDelay(PA_Group _group, GFXSprite _spr, int _num_frames, ProceduralAnimationFunction.proceduralAnimationDoneDelegate _animation_done)
    {
        int _current_frame = 0;

        ProceduralAnimationFunction.proceduralAnimationDelegate _func
        =
        delegate(float _speed)
        {
        	// Speed is rounded to an int, so speeds up to 0.5 never advance the count; a
        	// _num_frames of 0 ends on the first update.
        	_current_frame += System.Convert.ToInt32(_speed);

            if (_current_frame >= _num_frames)
            {
                removeListeners();
            }

			return;
        };

        init(_group, _spr, _func, _animation_done, null);
    }
}
