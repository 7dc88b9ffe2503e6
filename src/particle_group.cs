/*
 * Groups emitters as children of one sprite and forwards destroy, update and extra movement to
 * each of them in order. Emitters add themselves here through SetGroup when they are constructed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleGroup : GFXSprite
{
	public List<ParticleEmiter> emiters = new List<ParticleEmiter>();
    
    public ParticleGroup()
        : base("Particle Group")
    {
    }

	public override void destroy()
	{
		for (int i = 0; i < emiters.Count; i++)
		{
			// Each emitter returns its particles to the shared pool; the emitter list itself is
			// left as is.
			emiters[i].destroy();
		}

        return;
    }
    
    public void addEmiter(ParticleEmiter _emiter)
    {
    	emiters.Add(_emiter);
    	addChild(_emiter, true);

    	return;
    }

    public void update()
    {
        foreach (ParticleEmiter _emiter in emiters)
        {
        	_emiter.update();
        }

        return;
    }
    
    public void add_extra_movement(float _extra_x, float _extra_y)
    {
        foreach (ParticleEmiter _emiter in emiters)
        {
        	_emiter.add_extra_movement(_extra_x, _extra_y);
        }
    }
}
