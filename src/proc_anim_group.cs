/*
 * Keeps the list of running procedural animations and steps them once per updateAnimations call.
 * While that loop runs, removals requested by animations are only queued and applied after the
 * loop; at other times they happen at once. Animations whose sprite or game object is gone are
 * canceled instead of updated.
 */
using UnityEngine;
using System.Collections.Generic;

public class PA_Group
{
	private List<ProceduralAnimation> animations = new List<ProceduralAnimation>();
	private List<ProceduralAnimation> remove_animations = new List<ProceduralAnimation>();
	/// <summary>
	/// True except during updateAnimations; decides whether removeAnimationAfterGroupDone removes
	/// at once or queues.
	/// </summary>
	private bool remove_animations_right_away = true;
	public int frame = 0;

    public PA_Group()
    {
    }

	public void destroy()
	{
		// Drops all animations without firing done or cancel callbacks.
		animations = new List<ProceduralAnimation>();
		remove_animations = new List<ProceduralAnimation>();
		
		return;
	}

    public void addAnimation(ProceduralAnimation _ani)
    {
    	animations.Add(_ani);
    	return;
    }
    
    public void removeAnimationRightAway(ProceduralAnimation _ani)
    {
    	int i = animations.IndexOf(_ani);
    	
    	if (i != -1)
    	{
    		animations.RemoveAt(i);
    	}
    	
    	return;
    }
    
    public void removeAnimationAfterGroupDone(ProceduralAnimation _ani)
    {
    	if (remove_animations_right_away)
    	{
    		removeAnimationRightAway(_ani);
    	}
    	else
    	{
    		remove_animations.Add(_ani);
    	}
    	
    	return;
    }

    public bool isAnimationQueuedForRemoval(ProceduralAnimation _ani)
    {
    	if (remove_animations.IndexOf(_ani) == -1)
    	{
    		return false;
    	}
    	
    	return true;
    }
    
    public void unqueueForRemoval(ProceduralAnimation _ani)
    {
    	int i = remove_animations.IndexOf(_ani);
    	
    	if (i != -1)
    	{
    		remove_animations.RemoveAt(i);
    	}
    	
    	return;
    }

    public void updateAnimations(float _speed)
    {
        frame++;
    	remove_animations = new List<ProceduralAnimation>();
    	// Removing from animations inside the index loop would shift the list and skip the next
    	// animation, so removals are queued until the loop ends.
    	remove_animations_right_away = false;
        // Count is read on each pass, so animations added by a callback during the loop are also
        // stepped this frame.
        for (int i = 0; i < animations.Count; ++i)
        {
            ProceduralAnimation ani = (ProceduralAnimation)animations[i];
            // Unity's overloaded null check also treats a destroyed game object as null, so such
            // animations are canceled, firing done and then cancel.
            if (ani.sprite != null && ani.sprite.gameObject != null)
            {
            	ani.update(_speed);
            }
            else
            {
            	ani.removeListeners(null, false, false, true);
            }
        }
    	remove_animations_right_away = true;
    	
    	foreach (ProceduralAnimation ani in remove_animations)
    	{
    		removeAnimationRightAway(ani);
    	}

        return;
    }

    public int numAnimations()
    {
    	return animations.Count;
    }

    public List<ProceduralAnimation> getAllAnimationsForSprite(GFXSprite _spr)
    {
    	List<ProceduralAnimation> _result = new List<ProceduralAnimation>();

    	foreach (ProceduralAnimation _ani in animations)
    	{
    		if (_ani.sprite == _spr)
    		{
    			_result.Add(_ani);
    		}
    	}
    	
    	return _result;
    }
    
    public ProceduralAnimation getFirstAnimationForSprite(GFXSprite _spr)
    {
    	foreach (ProceduralAnimation _ani in animations)
    	{
    		if (_ani.sprite == _spr)
    		{
    			return _ani;
    		}
    	}
    	
    	return null;
    }
    
    public void removeAllAnimationsForSprite(GFXSprite _spr, bool _ignore_animation_done_callbacks)
    {
    	ProceduralAnimation _ani;
    	
    	// Ends because removeListeners clears each animation's sprite, so
    	// getFirstAnimationForSprite stops matching it even when its removal is only queued.
    	do
    	{
    		_ani = getFirstAnimationForSprite(_spr);
    		
    		if (_ani != null)
    		{
    			_ani.removeListeners(null, _ignore_animation_done_callbacks, false);
    		}
    	} while (_ani != null);
    }
}
