// Part of the stand-in for the Unity engine: particle systems as particle data (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Emits emissionRate particles a second (scaled time) while playing, after startDelay; each
	/// starts at the object's position moving along its forward axis at startSpeed, and lives
	/// startLifetime seconds. Stop ends the emission; live particles finish.
	/// </summary>
	public partial class ParticleSystem : Component
	{
		public partial struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public float remainingLifetime;
			public float startLifetime;
			public float startSize;
			public Color32 startColor;
		}

		private List<Particle> m_particles = new List<Particle>();
		private float m_delayLeft;
		private float m_toEmit;

		public bool isPlaying { get; private set; }
		public float emissionRate { get; set; } = 10f;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public int maxParticles { get; set; } = 1000;
		public int particleCount { get { return m_particles.Count; } }

		/// <summary>Starts playing (the delay starts now); nothing happens if it already plays.</summary>
		public void Play()
		{
			if (isPlaying)
				return;
			isPlaying = true;
			m_delayLeft = startDelay;
			m_toEmit = 0f;
		}

		public void Stop() { isPlaying = false; }
		public void Clear() { m_particles.Clear(); }
		public bool IsAlive() { return isPlaying || m_particles.Count > 0; }

		public void Emit(int count)
		{
			Vector3 position = transform.position, velocity = transform.forward * startSpeed;
			for (int i = 0; i < count && m_particles.Count < maxParticles; i++)
			{
				m_particles.Add(new Particle
				{
					position = position, velocity = velocity, remainingLifetime = startLifetime,
					startLifetime = startLifetime, startSize = startSize, startColor = startColor
				});
			}
		}

		/// <summary>Copies the live particles, as many as fit, and returns how many.</summary>
		public int GetParticles(Particle[] particles)
		{
			int n = Math.Min(particles.Length, m_particles.Count);
			m_particles.CopyTo(0, particles, 0, n);
			return n;
		}

		/// <summary>The first size particles replace the live ones; those with no lifetime left die.</summary>
		public void SetParticles(Particle[] particles, int size)
		{
			m_particles.Clear();
			for (int i = 0; i < size; i++)
			{
				if (particles[i].remainingLifetime > 0f)
					m_particles.Add(particles[i]);
			}
		}

		private void Update()
		{
			float dt = Time.deltaTime;
			for (int i = 0; i < m_particles.Count; i++)
			{
				Particle p = m_particles[i];
				p.remainingLifetime -= dt;
				p.position += p.velocity * dt;
				m_particles[i] = p;
			}
			m_particles.RemoveAll(p => p.remainingLifetime <= 0f);

			if (!isPlaying)
				return;
			if (m_delayLeft > 0f)
			{
				m_delayLeft -= dt;
				if (m_delayLeft > 0f)
					return;
				dt = -m_delayLeft;
			}
			if (emissionRate > 0f)
			{
				m_toEmit += emissionRate * dt;
				int n = (int)m_toEmit;
				m_toEmit -= n;
				Emit(n);
			}
		}
	}
}
