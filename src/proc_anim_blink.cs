/*
 * Toggles a sprite's visibility every _frames_per_blink frames and stops once it has turned
 * visible _num_blinks + 1 times, leaving it shown.
 */
using UnityEngine;

public class ProceduralAnimationBlink : ProceduralAnimation
{
    public ProceduralAnimationBlink(PA_Group _group, GFXSprite _spr, int _num_blinks, int _frames_per_blink, ProceduralAnimationFunction.proceduralAnimationDoneDelegate _animation_done = null)
    {
        int _current_frame = 0;

        ProceduralAnimationFunction.proceduralAnimationDelegate _func
        =
        delegate(float _speed)
        {
        	// Convert.ToInt32 rounds to the nearest integer with halves to even, so a speed of 0.5
        	// adds nothing and 1.5 adds 2.
        	_current_frame += System.Convert.ToInt32(_speed);

            if (_current_frame >= _frames_per_blink)
            {
                _current_frame = 0;

                if (sprite.visible)
                {
                    sprite.visible = false;
                }
                else
                {
                    sprite.visible = true;

                    // Post-decrement: with 2 blinks, the checks see 2, 1 and then 0.
                    if (_num_blinks-- <= 0)
                    {
                        removeListeners();
                    }
                }
            }

			return;
        };

        init(_group, _spr, _func, _animation_done, null);
    }
}
