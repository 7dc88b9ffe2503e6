/*
 * Builds procedural animations on GFXSprite objects, each started through init with a group,
 * sprite and completion delegate, plus a per-frame delegate that captures its start values. On
 * each frame the delegate receives a speed factor and advances its progress by that factor. It
 * then writes the sprite's position or scale. At the end it snaps to the exact target and calls
 * removeListeners. Move and Scale drive a 0 to 1 progress through an interpolation function, while
 * MoveJumping counts down its remaining steps and adds a sine arc to the position.
 */
using UnityEngine;

/////////////////////////////////////
// GENERATORS ///////////////////////
/////////////////////////////////////

public class ProceduralAnimationMove : ProceduralAnimation
{
	public delegate float InterpolateDelegate(float _x, float _y, float _z);

	public ProceduralAnimationMove(PA_Group _group, GFXSprite _spr, float _dest_x, float _dest_y, float _speed, ProceduralAnimationFunction.proceduralAnimationDoneDelegate _animation_done = null, InterpolateDelegate _interpolation_funcion = null)
	{
		init (_group, _spr, null, _animation_done);
		
		float _pos = 0;
		float _pos_speed = 0;
		float _start_x = sprite.x;
		float _start_y = sprite.y;
		
		float cat_x = _dest_x - _start_x;
		float cat_y = _dest_y - _start_y;
		
		float h = Mathf.Sqrt(cat_x*cat_x + cat_y*cat_y);
		// A positive _speed is distance per hundred frame units; e.g. a 3-4 displacement (h = 5)
		// at speed 0.5 gives 0.5 / 5 / 100 = 0.001 progress per unit, or 1000 units in total. A
		// negative _speed sets the length to -_speed × 100 units, whatever the distance.
		if(_speed > 0)
			_pos_speed = (1f / (h / _speed)) / 100;
		else
			_pos_speed = ((1f) / -_speed) / 100;
		
		if(_interpolation_funcion == null)
			_interpolation_funcion = PA_Funcs.interpolationLinear;
		
		on_enter_frame = delegate(float _sp) {
			_pos += _pos_speed * _sp;
			// Clamping stops the interpolation from going past the target, and the snap below
			// removes any float drift.
			if(_pos > 1) _pos = 1;
			
			sprite.x = _interpolation_funcion(_start_x, _dest_x, _pos);
			sprite.y = _interpolation_funcion(_start_y, _dest_y, _pos);
			
			if(_pos >= 1)
			{
				sprite.x = _dest_x;
				sprite.y = _dest_y;
				removeListeners();
			}
		};
	}
}


public class ProceduralAnimationMoveJumping : ProceduralAnimation
{
	public ProceduralAnimationMoveJumping(PA_Group _group, GFXSprite _spr, float _dest_x, float _dest_y, float _speed, int _num_jumps, float _jump_height, ProceduralAnimationFunction.proceduralAnimationDoneDelegate _animation_done)
	{
		init(_group, _spr, null, _animation_done);
		
		float _steps = 0;

		float cat_x = _dest_x - sprite.x;
		float cat_y = _dest_y - sprite.y;
		
		float h = Mathf.Sqrt(cat_x*cat_x + cat_y*cat_y);
		// Rounded step count; e.g. h = 500 at speed 0.5 gives 5 / 0.5 = 10 steps, while a negative
		// speed gives -_speed / 100 steps without rounding.
		if(_speed > 0)
			_steps = System.Convert.ToInt32((h / 100) / _speed);
		else
			_steps = (-_speed / 100);
		
		float _speed_x = cat_x / _steps;
		float _speed_y = cat_y / _steps;
		
		float _floor_x = sprite.x;
		float _floor_y = sprite.y;
		
		float _jump_pos = 0;
		// Each jump spans half a sine period; e.g. 10 steps and 2 jumps give 3.14 / 5 per step,
		// and the absolute value turns every half-wave into its own arch.
		float _jump_speed = 3.14f / (_steps / _num_jumps);

		on_enter_frame = delegate(float _s) {
			// The height is read before the phase advances, so the first frame has no lift.
			float _jump = _jump_height * Mathf.Abs(Mathf.Sin(_jump_pos));
			_jump_pos += _jump_speed * _s;
			
			_floor_x += _speed_x * _s;
			_floor_y += _speed_y * _s;

			sprite.x = _floor_x;
			sprite.y = _floor_y - _jump;
			
			_steps -= _s;
			
			if(_steps <= 0)
			{
				sprite.x = _dest_x;
				sprite.y = _dest_y;
				
				removeListeners();
			}
		};
	}
}


public class ProceduralAnimationScale : ProceduralAnimation
{
	public delegate void AnimationDoneDelegate();
	public delegate float InterpolateionDelegate(float _x, float _y, float _z);
	
	public ProceduralAnimationScale(PA_Group _group, GFXSprite _spr, float _dest_scale_x, float _dest_scale_y, int _steps, ProceduralAnimationFunction.proceduralAnimationDoneDelegate _animation_done = null, InterpolateionDelegate _interpolation_funcion = null)
	{
		float _ori_scale_x = _spr.scaleX;
		float _ori_scale_y = _spr.scaleY;
		
		float _pos = 0;
		float _pos_speed = 1f / _steps;
		
		if(_interpolation_funcion == null)
			_interpolation_funcion = PA_Funcs.interpolationLinear;
		
		// Unlike in the other classes, this delegate is built before init and passed in; it reads
		// the sprite field only once frames run.
		ProceduralAnimationFunction.proceduralAnimationDelegate on_enter_frame = delegate(float _speed) {
			_pos += _pos_speed * _speed;
			if(_pos > 1) _pos = 1;
			sprite.scaleX = _interpolation_funcion(_ori_scale_x, _dest_scale_x, _pos);
			sprite.scaleY = _interpolation_funcion(_ori_scale_y, _dest_scale_y, _pos);
			
			if(_pos >= 1)
			{
				sprite.scaleX = _dest_scale_x;
				sprite.scaleY = _dest_scale_y;

				removeListeners();
			}
		};

		init (_group, _spr, on_enter_frame, _animation_done);
	}
}
