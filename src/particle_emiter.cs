/*
 * Owns a list of live particles, updates them each frame and spawns new ones on a counter through
 * a creation delegate supplied by the caller. Removed particles are deactivated and kept in a
 * static pool shared by all emitters. GetParticle reuses a pooled particle with the same graphics
 * name before creating a new one. Particles flag themselves for removal during update, and the
 * emitter removes them only after its loop. The static emiter field holds the most recently
 * constructed emitter, and GetParticleEmiter returns it instead of building another.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleEmiter : GFXSprite
{
	protected static List<Particle> particle_pool = new List<Particle>();
	protected static ParticleEmiter emiter = null;
	
	public delegate void ParticleCreationDelegate(ParticleEmiter _e);
	
	private ParticleGroup particle_group;
	private List<Particle> particles = new List<Particle>();
	private List<Particle> particles_to_remove = new List<Particle>();
	private ParticleCreationDelegate create_particle_function;
	public int new_particle_every;
	private int next_particle_counter;
	public int total_particles;

    public ParticleEmiter(ParticleGroup _group, ParticleCreationDelegate _create_particle_function)
        : base("Particle Emitter")
    {
    	SetGroup(_group);
    	create_particle_function = _create_particle_function;
    	emiter = this;
    }
    
	public void SetGroup(ParticleGroup _group)
	{
		particle_group = _group;
		
		particle_group.addEmiter(this);
		
		return;
	}
	
    public static ParticleEmiter GetParticleEmiter(ParticleGroup _group, ParticleCreationDelegate _create_particle_function)
    {
    	if (emiter == null)
    	{
    		emiter = new ParticleEmiter(_group, _create_particle_function);
    	}
    	
    	return emiter;
    }

	public override void destroy()
	{
		// Walks backwards because removeParticle shrinks the list.
		for (int i = particles.Count - 1; i >= 0; i--)
		{
			removeParticle(particles[i]);
		}

		return;
	}

	public void add_extra_movement(float _extra_x, float _extra_y)
	{
		foreach (Particle _spr in particles)
		{
			_spr.add_extra_movement(_extra_x, _extra_y);
		}
	}

    public void update()
    {
    	// A fresh list on each update collects the particles that call
    	// removeParticleAfterProcessing while the loop below runs.
    	particles_to_remove = new List<Particle>();

    	foreach (Particle _spr in particles)
    	{
    		_spr.update();
    	}
    	
    	foreach (Particle _spr in particles_to_remove)
    	{
    		removeParticle(_spr);
    	}
    	
    	// A total_particles of 0 means no limit, a positive value counts down, and -1 stops
    	// spawning. With 3, three particles are created, and the third turns it to -1.
    	if (
    		total_particles >= 0
    		&& 
    		new_particle_every > 0
    	)
    	{
    		// The counter is checked before it drops, so a particle spawns every
    		// new_particle_every + 1 updates: with 2, the counter reads 2, 1, 0 and spawns on the
    		// third update.
    		if (next_particle_counter-- <= 0)
    		{
    			if (total_particles != 0)
    			{
    				total_particles--;
    				
    				if (total_particles <= 0)
    				{
    					total_particles = -1;
    				}
    			}

    			next_particle_counter = new_particle_every;
    			
    			create_particle_function(this);
    		}
    	}
    }
    
    public void addParticle(Particle _particle)
    {
    	particles.Add(_particle);
    	addChild(_particle, true);

    	return;
    }
    
    public void removeParticle(Particle _particle)
    {
    	int i = particles.IndexOf(_particle);
    	
    	if (i != -1)
    	{
    		particles.RemoveAt(i);
    	}

    	_particle.gameObject.SetActive(false);

    	particle_pool.Add(_particle);

        return;
    }
    
    private static Particle CreateParticle(ParticleEmiter e, string name)
    {
    	Particle _particle = new Particle(e);
    	_particle.gfx_name = name;
    	
		GenericAnimationSprite _gfx = Assets.getGenericGfx(name);

    	_particle.addSprite(_gfx);
    	
    	_gfx.playAnimation();
    	
    	return _particle;
    }
    
    public static Particle GetParticle(ParticleEmiter e, string name)
    {
    	Particle _spr = null;

    	for (int i = 0; i < particle_pool.Count && _spr == null; i++)
    	{
    		if (particle_pool[i] != null && particle_pool[i].gfx_name == name)
    		{
    			_spr = particle_pool[i];
    			particle_pool.RemoveAt(i);
    		}
    	}

    	// A reused particle keeps its previous speed and life values.
    	if (_spr != null)
    	{
    		_spr.gameObject.SetActive(true);
    		_spr.SetEmiter(e);
    	}
    	else
    	{
    		_spr = CreateParticle(e, name);
    	}

    	return _spr;
    }
    
    public void removeParticleAfterProcessing(Particle _spr)
    {
    	particles_to_remove.Add(_spr);
    	
    	return;
    }
}
