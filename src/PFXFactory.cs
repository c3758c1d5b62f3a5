using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes particle effects from the registered prefabs, found by name.
/// </summary>
public class PFXFactory : MonoBehaviour
{
	public List<PFXParticles> Particles = new List<PFXParticles>();

	private List<PFXParticles> m_oneShots = new List<PFXParticles>();

	/// <summary>
	/// The effect named like the filter's mesh, attached to the filter's object. Null when there is
	/// none of that name.
	/// </summary>
	public PFXParticles CreateFromMeshFilter(MeshFilter filter)
	{
		PFXParticles pfx = Create(filter.sharedMesh.name);
		if (pfx != null)
		{
			pfx.transform.SetParent(filter.transform, false);
		}
		return pfx;
	}

	/// <summary>
	/// An effect that is released by itself once its particles are gone. Null when there is none
	/// of that name.
	/// </summary>
	public PFXParticles CreateOneShot(string name)
	{
		PFXParticles pfx = Create(name);
		if (pfx != null)
		{
			m_oneShots.Add(pfx);
		}
		return pfx;
	}

	public void Release(PFXParticles pfx)
	{
		Destroy(pfx.gameObject);
	}

	private PFXParticles Create(string name)
	{
		PFXParticles prefab = Particles.Find(p => p.name == name);
		if (prefab == null)
		{
			return null;
		}
		return Instantiate(prefab);
	}

	void Update()
	{
		for (int i = m_oneShots.Count - 1; i >= 0; --i)
		{
			if (!m_oneShots[i].IsAlive())
			{
				Release(m_oneShots[i]);
				m_oneShots.RemoveAt(i);
			}
		}
	}
}
