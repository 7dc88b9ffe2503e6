/*
 * A sprite that moves by its speeds on each update and counts down its life. When life runs out,
 * it asks its emitter to remove it once the emitter has finished iterating.
 */
using UnityEngine;

public class Particle : GFXSprite
{
	private ParticleEmiter emiter;

	public float speed_x;
	public float speed_y;
	public int life;
	public string gfx_name;

    public Particle(ParticleEmiter _emiter)
        : base("Particle")
    {
    	SetEmiter(_emiter);
    }
    
	/// <summary>
	/// Removal is deferred because this runs from update while the emitter is iterating its
	/// particle list.
	/// </summary>
	public override void destroy()
	{
		emiter.removeParticleAfterProcessing(this);
		return;
	}
	
	public void SetEmiter(ParticleEmiter _emiter)
	{
		emiter = _emiter;
		
		emiter.addParticle(this);
		
		return;
	}

    public void update()
    {
    	// Speeds are in hundredths of a unit per update, and y is subtracted: a speed_y of 250
    	// lowers y by 2.5.
    	x += speed_x / 100.0f;
    	y += speed_y / -100.0f;
    	
    	// Post-decrement: a life of 3 passes the checks at 3, 2 and 1, and the particle is
    	// destroyed on the fourth update.
    	if (life-- <= 0)
    	{
    		destroy();
    	}

        return;
    }
    
    public void add_extra_movement(float _extra_x, float _extra_y)
    {
    	x += _extra_x / 100.0f;
    	y -= _extra_y / 100.0f;
    	
    	return;
    }
    
    public void addSprite(GFXSprite _sprite)
    {
    	addChild(_sprite);
    	return;
    }
}
