/*
 * Fades a sprite from the alpha it has at construction to a target alpha over a number of steps,
 * using an interpolation function that defaults to linear.
 */
using UnityEngine;

public class ProceduralAnimationAlpha : ProceduralAnimation
{
    public delegate float InterpolateDelegate(float _x, float _y, float _z);

    public ProceduralAnimationAlpha(PA_Group _group, GFXSprite _spr, float _dest_alpha, int _steps, ProceduralAnimationFunction.proceduralAnimationDoneDelegate _animation_done = null, InterpolateDelegate _interpolation_funcion = null)
    {
        float _ori_alpha = _spr.alpha;
        float _pos = 0.0f;
        float _pos_speed = 1.0f / (float)_steps;

        if (_interpolation_funcion == null)
        {
            _interpolation_funcion = PA_Funcs.interpolationLinear;
        }

        ProceduralAnimationFunction.proceduralAnimationDelegate _func
        =
        delegate(float _speed)
        {
        	// Progress grows by speed divided by steps: fading from 1 to 0 over 10 steps at speed
        	// 1, three frames give position 0.3 and alpha 0.7.
        	_pos += _pos_speed * _speed;

            if (_pos > 1)
            {
                _pos = 1.0f;
            }

            sprite.alpha = _interpolation_funcion(
            _ori_alpha,
                _dest_alpha,
                _pos
            );

            if (_pos >= 1)
            {
				// Snaps to the exact target before detaching.
				sprite.alpha = _dest_alpha;
                removeListeners();
            }

			return;
        };

        init(_group, _spr, _func, _animation_done, null);
    }
}
