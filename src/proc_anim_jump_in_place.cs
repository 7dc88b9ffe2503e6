/*
 * Bounces a sprite _num_jumps times from its current y over _steps frames of speed, then sets it
 * to _final_y and detaches.
 */
using UnityEngine;

public class ProceduralAnimationJumpInPlace : ProceduralAnimation
{
	public delegate void proceduralAnimationDone();

    public ProceduralAnimationJumpInPlace(PA_Group _group, GFXSprite _spr, float _steps, int _num_jumps, float _jump_height, float _final_y, ProceduralAnimationFunction.proceduralAnimationDoneDelegate _animation_done = null)
    {
    	ProceduralAnimationFunction.proceduralAnimationDelegate _func = null;
    	
    	// init runs first because it sets the sprite read below for the floor; the frame delegate
    	// is attached afterwards.
    	init(_group, _spr, _func, _animation_done);
    	
        float _floor_y = sprite.y;
        float _jump_pos = 0.0f;
        // Each jump is a half period of |sin|: 30 steps and 3 jumps give 10 frames per jump and a
        // phase step of 0.314.
        float _jump_speed = 3.14f / (_steps / _num_jumps);

        _func
        =
        delegate(float _speed)
        {
            float _ay = _jump_height * Mathf.Abs(Mathf.Sin(_jump_pos));
            _jump_pos += _jump_speed * _speed;
            sprite.y = _floor_y + _ay;

            _steps -= _speed;

            if (_steps <= 0)
            {
                sprite.y = _final_y;
                removeListeners();
            }

            return;
        };

        on_enter_frame = _func;
    }
}
