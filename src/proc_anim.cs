/*
 * Base for per-frame sprite animations run by a PA_Group. init registers the animation with the
 * group, stores its frame, done and cancel delegates, and subscribes to the sprite's removal
 * event. The group calls update with a speed factor each frame. removeListeners detaches the
 * animation, fires its callbacks and clears its references.
 */
using UnityEngine;

public class ProceduralAnimation
{
	public delegate void ProceduralAnimaionDelegate(float speed);
	public delegate void ProceduralAnimationDoneDelegate();

	private GFXSprite _sprite;
	private PA_Group animation_group;

	public ProceduralAnimationFunction.proceduralAnimationDelegate on_enter_frame;
	public ProceduralAnimationFunction.proceduralAnimationDoneDelegate animation_done;
	public ProceduralAnimationFunction.proceduralAnimationDoneDelegate animation_cancel;
	
	public ProceduralAnimation()
	{
		
	}
	
	public void update(float _speed)
	{
		if (on_enter_frame != null)
		{
			on_enter_frame(_speed);
		}
		
		return;
	}

	public void init(PA_Group _group, GFXSprite _spr, ProceduralAnimationFunction.proceduralAnimationDelegate _on_enter_frame, ProceduralAnimationFunction.proceduralAnimationDoneDelegate _animation_done, ProceduralAnimationFunction.proceduralAnimationDoneDelegate _animation_cancel = null)
	{
		animation_group = _group;
		animation_group.addAnimation(this);

		_sprite = _spr;
		on_enter_frame = _on_enter_frame;
		animation_done = _animation_done;
        animation_cancel = _animation_cancel;
		
		_sprite.addRemovedEvent(onRemovedFromStage);
		
		return;
	}
	
	public GFXSprite sprite
	{
		get
		{
			return _sprite;
		}
	}

	private void onRemovedFromStage()
	{
		removeListeners(null, false);
		
		return;
	}

	public void removeListeners(UnityEngine.Event _evt = null, bool _ignore_animation_done = false, bool _remove_right_away = false, bool _is_canceled = false)
	{
		// Already detached, so a second call does nothing and the callbacks do not fire twice.
		if (animation_group == null)
		{
			return;
		}
		
		if (_remove_right_away)
		{
			if (animation_group.isAnimationQueuedForRemoval(this))
			{
				animation_group.unqueueForRemoval(this);
			}
			
			animation_group.removeAnimationRightAway(this);
		}
		else
		{
			if (animation_group.isAnimationQueuedForRemoval(this))
			{
				return;
			}
			
			animation_group.removeAnimationAfterGroupDone(this);
		}
		
		// Done fires for a cancel too unless it is ignored, so a canceled animation calls done
		// first, then cancel.
		if (animation_done != null && !_ignore_animation_done)
		{
			animation_done();
		}
		if (animation_cancel != null && _is_canceled)
		{
			animation_cancel();
		}
		
		_sprite = null;
		animation_group = null;
		
		on_enter_frame = null;
		animation_done = null;
		animation_cancel = null;
		
		return;
	}
}
