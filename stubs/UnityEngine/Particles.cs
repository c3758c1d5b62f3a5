// Part of the stand-in for the Unity engine: particle systems as particle data (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	/// <summary>
	/// Emits emissionRate particles a second (scaled time) while playing, after startDelay; each
	/// starts at the object's position moving along its forward axis at 5 units a second, and lives
	/// startLifetime seconds; at most 1000 live at once. Stop ends the emission; live particles finish.
	/// </summary>
	public partial class ParticleSystem : Component
	{
		public partial struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public float remainingLifetime;
		}

		private List<Particle> m_particles = new List<Particle>();
		private float m_delayLeft;
		private float m_toEmit;

		public bool isPlaying { get; private set; }
		public float emissionRate { get; set; } = 10f;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;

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
		public bool IsAlive() { return isPlaying || m_particles.Count > 0; }

		public void Emit(int count)
		{
			Vector3 position = transform.position, velocity = transform.forward * 5f;
			for (int i = 0; i < count && m_particles.Count < 1000; i++)
				m_particles.Add(new Particle { position = position, velocity = velocity, remainingLifetime = startLifetime });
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
			var live = CollectionsMarshal.AsSpan(m_particles);
			int count = 0;
			foreach (Particle particle in live)
			{
				Particle p = particle;
				p.remainingLifetime -= dt;
				p.position += p.velocity * dt;
				if (p.remainingLifetime > 0f)
					live[count++] = p;
			}
			m_particles.RemoveRange(count, live.Length - count);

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
				if (n > 0)
					Emit(n);
			}
		}
	}
}
