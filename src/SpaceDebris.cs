/*
 * Runs one piece of falling debris from spawn to removal. Init builds the model from
 * SpaceDebrisInfo and collects renderers, particle, light and rotation animations and mouse
 * forwarding, then, unless a save is loading, randomizes scale, speed, spin and lifetime;
 * ApplyLoadedData instead sets the saved values and then calls Init. Each frame while Alive,
 * Update raycasts along the velocity to land on the mountain or on another debris, which becomes
 * its parent, and it gathers snow, animates and sings. Explode and Die move it into explosion or
 * fade-out states that end in Destroy. A parent link is kept both as parentId and in the parent's
 * m_children list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queued when falling debris lands. The destroyed and uprooted events below are triggered from
/// Die(bool) and BeginHover.
/// </summary>
public class SpaceDebrisImpact : IEvent
{
	public SpaceDebrisImpact(SpaceDebris sd) { debris = sd; }
	public SpaceDebris debris { get; private set; }
}

public class SpaceDebrisDestroyed : IEvent
{
	public SpaceDebrisDestroyed(SpaceDebris sd) { debris = sd; }
	public SpaceDebris debris { get; private set; }
}

public class SpaceDebrisUprooted : IEvent
{
	public SpaceDebrisUprooted(SpaceDebris sd) { debris = sd; }
	public SpaceDebris debris { get; private set; }
}

public class SpaceDebris : MonoBehaviour
{
	private const string ImpactPFXName = "ImpactFX";

	public int id = -1;
	/// <summary>
	/// -1 means no parent (falling or hovering), 0 means resting on the mountain, and any positive
	/// value is the id of the parent debris.
	/// </summary>
	public int parentId = -1;
	/// <summary>
	/// The transform that spins while falling. When it is set, child debris attach under it so they
	/// turn along with it.
	/// </summary>
	public Transform RotateThis;
	public Vector2 gridLocation;

	private SpaceDebrisInfo m_info;
	private GameObject m_model;
	private int m_modelIndex;
	private Transform m_transform;
	private MeshRenderer[] m_renderers;
	private Collider[] m_colliders;
	private Vector3 m_velocity;
	private Vector3 m_rotate;
	/// <summary>
	/// The distance from spawn to target. Update kills the debris once its distance from the world
	/// origin grows past this value.
	/// </summary>
	private float m_startDistance;

	private bool m_bImpacted;
	/// <summary>
	/// Set on the first landing only, so the landing stat is counted once even if the debris is
	/// later relaunched.
	/// </summary>
	private bool m_bFirstImpact;
	private float m_snowAccum;

	/// <summary>
	/// -1 marks the hue as unset. Init picks a random hue only in that case, so a hue restored from
	/// a save is kept.
	/// </summary>
	private float m_hue = -1.0f;

	[SerializeField]
	[ReadOnly]
	private DeathState m_deathState;
	[SerializeField]
	private float m_deathTimer;

	private List<LightGeoAnimation> m_lightAnims = new List<LightGeoAnimation>();
	private List<RotationAnimation> m_rotators = new List<RotationAnimation>();
	private ThingBehavior m_behavior;
	private List<ParticleAnimation> m_pfxAnims = new List<ParticleAnimation>();
	private List<PFXParticles> m_pfx = new List<PFXParticles>();
	private PFXParticles m_explodePFX;
	private List<PFXParticles> m_pfxTrails = new List<PFXParticles>();

	private SoundVoice m_singVoice;
	/// <summary>
	/// -1 means not singing. OnClick sets it to 0, Update advances it, and it returns to -1 when
	/// both sing animations report done.
	/// </summary>
	private float m_singTime = -1;

	private bool m_bHovering;
	private bool m_bInDome;

	private List<SpaceDebris> m_children = new List<SpaceDebris>();

	private MaterialPropertyBlock m_properties;

	public Vector3 target { get; set; }

	public MountainMeshMangler mountain { get { return MountainMeshMangler.instance; } }

	public SpaceDebrisInfo info { get { return m_info; } }

	/// <summary>
	/// Starts from a zero-size box at the pivot and grows it to enclose every renderer, so the
	/// pivot is always inside.
	/// </summary>
	public Bounds bounds
	{
		get
		{
			Bounds b = new Bounds(m_transform.position, Vector3.zero);
			foreach(var rend in m_renderers)
			{
				b.Encapsulate(rend.bounds);
			}

			return b;
		}
	}

	/// <summary>
	/// Caches the transform on demand, because callers can reach this property before Init has
	/// stored it.
	/// </summary>
	public Vector3 position
	{
		get
		{
			if (!m_transform)
			{
				m_transform = transform;
			}
			return m_transform.position;
		}
		set
		{
			if (!m_transform)
			{
				m_transform = transform;
			}
			m_transform.position = value;
		}
	}

	public Vector3 localPosition
	{
		get
		{
			if (!m_transform)
			{
				m_transform = transform;
			}
			return m_transform.localPosition;
		}
		set
		{
			if (!m_transform)
			{
				m_transform = transform;
			}
			m_transform.localPosition = value;
		}
	}

	public Collider collider
	{
		get
		{
			// Needs Init to have filled m_colliders. It returns the first collider, or null when
			// there are none.
			if (m_colliders.Length > 0)
			{
				return m_colliders[0];
			}
			return null;
		}
	}

	/// <summary>
	/// Must run before the first Update, and before SetParent, Die or Destroy, because those use
	/// the lists and the property block filled here.
	/// </summary>
	public void Init(SpaceDebrisInfo info, int modelIdx)
	{
		m_info = info;
		m_transform = transform;

		m_modelIndex = modelIdx;
		GameObject modelPrefab = info.GetModel(modelIdx);

		if (modelPrefab == null)
		{
			Debug.LogError("Null model from " + info.name + " with modelIdx " + modelIdx);
		}

		m_model = Instantiate(modelPrefab, m_transform, false);
		m_renderers = GetComponentsInChildren<MeshRenderer>();

		// One property block is shared by all renderers. An alpha clip of 0 is fully visible, and
		// the fade-out raises it toward 1.
		m_properties = new MaterialPropertyBlock();
		m_properties.SetFloat(MaterialProperties.AlphaClip, 0.0f);

		if (m_hue == -1.0f)
		{
			m_hue = Random.value;
		}

		m_properties.SetFloat(MaterialProperties.Hue, m_hue);

		Transform firstLight = null;
		for (int i = 0; i < m_renderers.Length; ++i)
		{
			var go = m_renderers[i].gameObject;
			if (go.CompareTag("ThingLight"))
			{
				m_lightAnims.Add(new LightGeoAnimation(m_renderers[i]));
			}
			else if (go.CompareTag("ThingPFX"))
			{
				// Meshes tagged ThingPFX are turned into particle systems and their own renderer
				// is hidden. NightParticle systems also get a light animation, and TrailParticle
				// systems join the trail list.
				var filter = go.GetComponent<MeshFilter>();
				PFXParticles pfx = World.PFX.CreateFromMeshFilter(filter);
				if (pfx != null)
				{
					if (pfx.gameObject.CompareTag("NightParticle"))
					{
						var anim = new ParticleAnimationLight(pfx.mainSystem);
						m_pfxAnims.Add(anim);

						if (firstLight == null)
						{
							firstLight = anim.GetLightTransform();
							if (firstLight == null)
							{
								firstLight = pfx.gameObject.transform;
							}
						}
					}

					m_pfx.Add(pfx);

					if (pfx.gameObject.CompareTag("TrailParticle"))
					{
						m_pfxTrails.Add(pfx);
					}
				}
				m_renderers[i].enabled = false;
			}

			// Every renderer gets the block, including those just hidden.
			m_renderers[i].SetPropertyBlock(m_properties);
		}

		// Make rotators for rotation names (no runtime searching)
		CreateRotatorsRecursive(info, m_model.transform);

		m_colliders = GetComponentsInChildren<Collider>();
		if (m_colliders.Length > 0)
		{
			foreach(var coll in m_colliders)
			{
				// Skips colliders that already forward mouse events, so a collider never gets a
				// second set of handlers.
				if (coll && coll.GetComponent<MouseEventForwarding>() == null)
				{
					var m = coll.gameObject.AddComponent<MouseEventForwarding>();
					m.MouseDown += HandleMouseDown;
					m.MouseUp += HandleMouseUp;
				}
			}
		}

		// The behavior is chosen by info name. Any other name leaves m_behavior null, and Update
		// and OnClick check for that.
		switch (info.name)
		{
			case "Clock":
			{
				m_behavior = new Clock(m_model);
				break;
			}
			case "Bomb":
			{
				m_behavior = new Bomb(this);
				break;
			}
			case "Gramophone":
			{
				m_behavior = new Gramophone(this, m_model.transform);
				break;
			}
		}

		// While a save is loading, the random launch setup below is skipped, because
		// ApplyLoadedData restores those fields itself.
		if (SaveGame.IsLoading)
		{
			return;
		}

		// The scale is uniform, so the particles scale by its x component.
		m_transform.localScale = Vector3.one * Random.Range(m_info.ScaleMin, m_info.ScaleMax);
		SetParticleScale(m_transform.localScale.x);
		var dir = target - m_transform.position;
		m_startDistance = dir.magnitude;
		dir /= m_startDistance;
		m_velocity = dir * Random.Range(m_info.RateOfTravelMin, m_info.RateOfTravelMax);
		m_transform.LookAt(dir - m_transform.position);

		// Tumble spins on a random axis at up to TumbleDegreesPerSecond, since insideUnitSphere
		// has a length of at most 1. Twist spins only about local z, in either direction.
		if (m_info.EntryType == SpaceDebrisEntryType.Tumble)
		{
			m_rotate = Random.insideUnitSphere * World.Debris.Settings.TumbleDegreesPerSecond;

			RotateThis = m_model.transform;
		}
		else if (m_info.EntryType == SpaceDebrisEntryType.Twist)
		{
			float twistSpeed = World.Debris.Settings.TwistDegreesPerSecond;
			m_rotate = new Vector3(0, 0, Random.Range(-twistSpeed, twistSpeed));

			RotateThis = m_model.transform;
		}

		// Lifetime in seconds is between 0.8 and 1.2 times Planet.hours. For example, with
		// Planet.hours = 100 and a random value of 0.5, Lerp gives 100.
		var minDeath = 0.8f * Planet.hours;
		var maxDeath = 1.2f * Planet.hours;
		m_deathTimer = Mathf.Lerp(minDeath, maxDeath, Drawings.RandomValue(2));
	}

	/// <summary>
	/// A snapshot of everything needed to rebuild the debris: info by name, model by index, death
	/// state as an int, plus its local transform.
	/// </summary>
	[System.Serializable]
	public struct SaveData
	{
		public string infoName;
		public int modelIndex;
		public int id;
		public int parentId;
		public float deathTimer;
		public Vector2 gridLocation;
		public Vector3 velocity;
		public Vector3 rotate;
		public float startDistance;
		public bool impacted;
		public bool firstImpact;
		public float snowAccum;
		public float hue;
		public int deathState;
		public bool hovering;
		public Vector3 localScale;
		public Vector3 localPosition;
		public Quaternion localRotation;
		public Quaternion rotateThisRotation;

		public SaveData(SpaceDebris debris)
		{
			infoName = debris.m_info.name;
			modelIndex = debris.m_modelIndex;
			id = debris.id;
			parentId = debris.parentId;
			deathTimer = debris.m_deathTimer;
			gridLocation = debris.gridLocation;
			velocity = debris.m_velocity;
			rotate = debris.m_rotate;
			startDistance = debris.m_startDistance;
			impacted = debris.m_bImpacted;
			firstImpact = debris.m_bFirstImpact;
			snowAccum = debris.m_snowAccum;
			hue = debris.m_hue;
			deathState = (int)debris.m_deathState;
			hovering = debris.m_bHovering;

			localScale = debris.m_transform.localScale;
			localPosition = debris.m_transform.localPosition;
			localRotation = debris.m_transform.localRotation;

			// Identity is stored when there is no spinning transform.
			if (debris.RotateThis)
			{
				rotateThisRotation = debris.RotateThis.localRotation;
			}
			else
			{
				rotateThisRotation = Quaternion.identity;
			}
		}
	}

	/// <summary>
	/// Saved transform values are kept after loading, because debris resting on another debris only
	/// gets them applied when SetParent(..., true) runs once the parent exists.
	/// </summary>
	private Vector3 m_loadedScale;
	private Vector3 m_loadedPosition;
	private Quaternion m_loadedRotation;

	/// <summary>
	/// Fields are set before Init, so Init keeps the saved hue and model index. With
	/// SaveGame.IsLoading set, Init also leaves the saved velocity, spin and lifetime alone.
	/// </summary>
	public void ApplyLoadedData(SpaceDebrisInfo info, SaveData data)
	{
		id = data.id;
		parentId = data.parentId;
		m_deathTimer = data.deathTimer;
		gridLocation = data.gridLocation;
		m_velocity = data.velocity;
		m_rotate = data.rotate;
		m_startDistance = data.startDistance;
		m_bImpacted = data.impacted;
		m_bFirstImpact = data.firstImpact;
		m_snowAccum = data.snowAccum;
		m_hue = data.hue;
		m_deathState = (DeathState)data.deathState;
		m_bHovering = data.hovering;
		m_loadedScale = data.localScale;
		m_loadedPosition = data.localPosition;
		m_loadedRotation = data.localRotation;
		m_modelIndex = data.modelIndex;

		// Perform initialization
		Init(info, m_modelIndex);

		// Both spinning entry types restore the model's saved spin in the same way.
		if (m_info.EntryType == SpaceDebrisEntryType.Tumble)
		{
			RotateThis = m_model.transform;
			RotateThis.localRotation = data.rotateThisRotation;
		}
		else if (m_info.EntryType == SpaceDebrisEntryType.Twist)
		{
			RotateThis = m_model.transform;
			RotateThis.localRotation = data.rotateThisRotation;
		}

		// Debris resting on the mountain is re-attached and registered with flora right away.
		// Debris resting on another debris is kept at zero scale until SetParent restores it.
		// Debris with no parent takes its saved transform directly.
		if (m_bImpacted)
		{
			if (parentId == 0)
			{
				m_transform.parent = mountain.transform;
				m_transform.localScale = m_loadedScale;
				m_transform.localPosition = m_loadedPosition;
				m_transform.localRotation = m_loadedRotation;
				World.Flora.AddDebris(this);
			}
			else if (parentId > 0)
			{
				m_transform.localScale = Vector3.zero;
			}
		}
		else
		{
			m_transform.localScale = m_loadedScale;
			m_transform.localPosition = m_loadedPosition;
			m_transform.localRotation = m_loadedRotation;
		}

		// Debris saved while hovering is relaunched along its forward axis at maximum speed.
		if (m_bHovering)
		{
			EndHover();
		}

		// Living debris with a zero timer gets a new lifetime of 0.1 to 1.0 times Planet.hours.
		if (m_deathState == DeathState.Alive && m_deathTimer == 0.0f)
		{
			m_deathTimer = Mathf.Lerp(0.1f * Planet.hours, 1.0f * Planet.hours, Random.value);
		}

		SetParticleScale(m_loadedScale.x);
	}

	private void SetParticleScale(float scale)
	{
		for (int i = 0; i < m_pfx.Count; ++i)
		{
			m_pfx[i].SetScale(scale);
		}
	}

	private void StopTrailParticles()
	{
		for (int i = 0; i < m_pfxTrails.Count; ++i)
		{
			m_pfxTrails[i].Stop();
		}
	}

	/// <summary>
	/// Walks the model depth-first and adds a rotator to each transform whose name is in
	/// RotationNames, using the entry at the same index in RotationAmounts. With duplicate names,
	/// IndexOf picks the first.
	/// </summary>
	private void CreateRotatorsRecursive(SpaceDebrisInfo info, Transform target)
	{
		int idx = info.RotationNames.IndexOf(target.name);
		if (idx != -1)
		{
			m_rotators.Add(new RotationAnimation(target.transform, info.RotationAmounts[idx]));
		}

		for (int i = 0; i < target.childCount; ++i)
		{
			var child = target.GetChild(i);
			CreateRotatorsRecursive(info, child);
		}
	}

	/// <summary>
	/// Stores the parent's id and adds this debris to the parent's children without checking for
	/// duplicates. The saved local transform is applied only when fromSave is set, after
	/// re-parenting, so it is relative to the new parent.
	/// </summary>
	public void SetParent(SpaceDebris parent, bool fromSave)
	{
		parentId = parent.id;

		if (parent.RotateThis)
		{
			m_transform.parent = parent.RotateThis;
		}
		else
		{
			m_transform.parent = parent.transform;
		}

		if (fromSave)
		{
			m_transform.localScale = m_loadedScale;
			m_transform.localPosition = m_loadedPosition;
			m_transform.localRotation = m_loadedRotation;
		}

		parent.m_children.Add(this);
	}

	private enum DeathState
	{
		Alive,
		Explode,
		ExplosionSim,
		FadingOut
	}

	/// <summary>
	/// Only marks the state. The teardown happens in the next Update.
	/// </summary>
	public void Explode()
	{
		m_deathState = DeathState.Explode;
	}

	/// <summary>
	/// Starts the fade-out and tears down right away, without an explosion.
	/// </summary>
	public void Die()
	{
		m_deathState = DeathState.FadingOut;
		Die(false);
	}

	/// <summary>
	/// Called on children when their parent dies. The child is launched along its forward axis at
	/// maximum speed, detached, and falls again.
	/// </summary>
	private void ParentDestroyed()
	{
		var dir = m_transform.TransformDirection(Vector3.forward);
		m_velocity = dir * m_info.RateOfTravelMax;
		m_transform.parent = null;

		m_bImpacted = false;
		parentId = -1;
	}

	/// <summary>
	/// A child that dies or is uprooted leaves its parent's list.
	/// </summary>
	private void LeaveParent()
	{
		// Only debris parents keep child lists. The parent is found through the transform
		// hierarchy, so this must run before the transform is detached.
		if (parentId > 0)
		{
			m_transform.parent.GetComponentInParent<SpaceDebris>().m_children.Remove(this);
		}
	}

	private void ReleaseChildren()
	{
		for(int i = 0; i < m_children.Count; ++i)
		{	
			m_children[i].ParentDestroyed();
		}
		m_children.Clear();
	}

	/// <summary>
	/// Touches are reported only while the debris has landed, but releases are always reported.
	/// </summary>
	private void HandleMouseDown()
	{
		if (m_bImpacted)
		{
			SpaceDebrisManager.instance.DebrisTouched(this);
		}
	}

	private void HandleMouseUp()
	{
		SpaceDebrisManager.instance.DebrisReleased(this);	
	}

	/// <summary>
	/// LeaveParent must come before parentId and the transform parent are cleared, because it needs
	/// both.
	/// </summary>
	public void BeginHover()
	{
		m_bImpacted = false;
		m_bHovering = true;
		
		LeaveParent();
		parentId = -1;
		m_transform.parent = null;
		EventManager.instance.TriggerEvent(new SpaceDebrisUprooted(this));
	}

	public void EndHover()
	{
		if (m_bHovering)
		{
			m_bHovering = false;
			var dir = m_transform.TransformDirection(Vector3.forward);
			m_velocity = dir * m_info.RateOfTravelMax;
		}
	}

	/// <summary>
	/// Restarts the sing animation, fading out any earlier voice, and triggers the behavior, the
	/// lights and the particle bursts. Only clicks by the player count toward the stat.
	/// </summary>
	public void OnClick(bool byPlayer)
	{
		if (m_singVoice != null)
		{
			m_singVoice.Stop(VoiceStopMode.WithFadeOut);
		}
		m_singVoice = World.Sound.PlaySingSound(this);
		m_singTime = 0;

		if (m_behavior != null)
		{
			m_behavior.OnClick();
		}

		for (int i = 0; i < m_lightAnims.Count; ++i)
		{
			m_lightAnims[i].OnClick();
		}

		for (int i = 0; i < m_pfxAnims.Count; ++i)
		{
			m_pfxAnims[i].Burst();
		}

		if (byPlayer)
		{
			SaveGame.IncrementStat(AchievementStat.ObjectSings);
		}
	}

	/// <summary>
	/// Snow builds up whenever it is snowing. It melts only below the snow line or outside winter.
	/// Hovering debris melts ten times faster and passes no-snow down, so its children melt too.
	/// Each child is updated with the same values, so one call covers the whole stack.
	/// </summary>
	private void UpdateSnow(bool isSnowing, bool notWinter, float snowLine, float accumRate, float meltRate)
	{
		var oldAmt = m_snowAccum;

		if (parentId == -1) // Hovering
		{
			// Melt faster
			meltRate *= 10.0f;
			m_snowAccum = Mathf.Clamp01(m_snowAccum - meltRate);
			// Force no snow, it's probably clear on the mountain
			isSnowing = false;
			notWinter = true;
		}
		else
		{
			if (isSnowing)
			{
				m_snowAccum = Mathf.Clamp01(m_snowAccum + accumRate);
			}
			else if (m_snowAccum > 0.0f)
			{
				if (position.y < snowLine || notWinter)
				{
					m_snowAccum = Mathf.Clamp01(m_snowAccum - meltRate);
				}
			}
		}
		// The block is sent to the renderers only when the amount changed.
		if (oldAmt != m_snowAccum)
		{
			m_properties.SetFloat(MaterialProperties.SnowClip, m_snowAccum);
			for(int i = 0; i < m_renderers.Length; ++i)
			{
				m_renderers[i].SetPropertyBlock(m_properties);
			}
		}
		for(int i = 0; i < m_children.Count; ++i)
		{
			m_children[i].UpdateSnow(isSnowing, notWinter, snowLine, accumRate, meltRate);
		}
	}

	private void Update()
	{
		// prevent any actions while loading
		if (SpaceDebrisManager.instance.IsLoading)
		{
			return;
		}

		switch (m_deathState)
		{
			case DeathState.Alive:
			{
				if (m_behavior != null)
				{
					m_behavior.Update(Time.deltaTime);
				}

				// Lifetime ticks down only while not hovering.
				if (!m_bHovering)
				{
					m_deathTimer -= Time.deltaTime;
					if(m_deathTimer <= 0.0f)
					{
						Die();
						break;
					}
				}

				// Falling
				if (!m_bImpacted && !m_bHovering)
				{
					// Disable my colliders when raycasting, WOOPS
					Collider[] colliders = GetComponentsInChildren<Collider>();
					foreach(var c in colliders)
					{
						c.enabled = false;
					}

					var start = m_transform.position;
					var delta = m_velocity * Time.deltaTime;
					var end = start + delta;

					var normalizedDir = m_velocity.normalized;
					Ray ray = new Ray(start, normalizedDir);

					RaycastHit hit;
					// The first cast finds the surface ahead. The second cast, from this frame's
					// end point against that same collider, misses once the step reaches the
					// surface, and then the debris snaps to the first hit point. For example, a
					// surface 3 units ahead with a 5-unit step lands this frame, while one 10
					// units ahead keeps falling.
					if (Physics.Raycast(ray, out hit, 10000.0f))
					{
						var startHitPoint = hit.point;

						ray = new Ray(end, normalizedDir);
						var hitCol = hit.collider;
						var hitTransform = hit.transform;

						if (!hitCol.Raycast(ray, out hit, 10000.0f))
						{
							m_velocity = Vector3.zero;
							end = startHitPoint;
							StopTrailParticles();

							// Hitting the forcefield explodes the debris instead of landing it.
							if (hitCol == Forcefield.collision)
							{
								Explode();
							}
							else
							{
								CameraControl.instance.Shake(10.0f);

								// On the mountain, parentId 0 marks the landing and flora returns
								// the grid cell. On another debris, this one becomes its child.
								if (hitTransform == mountain.transform)
								{
									parentId = 0;
									m_transform.parent = hitTransform;
									gridLocation = World.Flora.ImpactOccurred(startHitPoint, bounds);
								}
								else
								{
									var parentDebris = hitTransform.GetComponentInParent<SpaceDebris>();
									if (parentDebris)
									{
										SetParent(parentDebris, false);
									}
									else
									{
										Debug.LogError("SpaceDebris impacted " + hitTransform.name + ", which is neither mountain or debris, so it will explodddde.");
										Explode();
									}
								}

								m_bImpacted = true;
								// The landing stat counts only a first landing made on the
								// mountain.
								if (!m_bFirstImpact)
								{
									m_bFirstImpact = true;
									if (parentId == 0)
									{
										SaveGame.IncrementStat(AchievementStat.ObjectLanded);
									}
								}

								EventManager.instance.QueueEvent(new SpaceDebrisImpact(this));
							}
							print(name +" impacted with " + hitCol.name + " and now has parent " + m_transform.parent + " with id " + parentId);
						}
					}

					// Restore my colliders after the raycast, WOOPS
					foreach(var c in colliders)
					{
						c.enabled = true;
					}

					// Trail particles start when the debris enters the atmosphere bounds and stop
					// when it leaves them, toggled only when the state changes.
					if (m_pfxTrails.Count > 0 && m_velocity != Vector3.zero)
					{
						var cw = Weather.instance.Sky.Components;
						var inDome = cw.AtmosphereRenderer.bounds.Contains(end);
						if (inDome != m_bInDome)
						{
							var play = inDome && !m_bInDome;
							for (int i = 0; i < m_pfxTrails.Count; ++i)
							{
								if (play)
								{
									m_pfxTrails[i].Play();
								}
								else
								{
									m_pfxTrails[i].Stop();
								}
							}
							m_bInDome = inDome;
						}
					}

					m_transform.position = end;

					// This block runs only while not impacted, so the impact effect fires only in
					// the frame of landing.
					if (m_bImpacted)
					{
						TriggerImpactFX(end);
					}

					if (!m_bImpacted)
					{
						if (RotateThis)
						{
							RotateThis.Rotate(m_rotate * Time.deltaTime);
						}

						// Debris that has moved farther from the origin than its starting distance
						// has missed and dies.
						if (end.magnitude > m_startDistance)
						{
							Die();
							break;
						}
					}
				}

				// Rotators spin only while falling or hovering, not while resting.
				if (m_rotators.Count > 0)
				{
					if (!m_bImpacted || m_bHovering)
					{
						for (int i = 0; i < m_rotators.Count; ++i)
						{
							m_rotators[i].Update(Time.deltaTime);
						}
					}
				}

				// Snow is updated only from root debris, on the mountain or unparented, and
				// UpdateSnow recurses into stacked children.
				if (parentId <= 0)
				{
					bool isSnowing = Weather.instance.isSnowing;
					bool notWinter = Seasons.instance.current != Season.Winter;
					// Full snow builds up from empty in 20 s (0.05 per second) and melts in 10 s
					// (0.1 per second), or in 1 s while hovering.
					float snowLine = World.Mountain.snowLine - 50.0f; // accumulate snow about 50m below the snow line
					const float accumLimit = 0.05f;
					const float meltRate = accumLimit * 2.0f;
					float accumRate = accumLimit * Time.deltaTime;
					float meltRateFrame = meltRate * Time.deltaTime;

					UpdateSnow(isSnowing, notWinter, snowLine, accumRate, meltRateFrame);
				}

				if (m_bImpacted)
				{
					for (int i = 0; i < m_lightAnims.Count; ++i)
					{
						m_lightAnims[i].Update(Time.deltaTime);
					}

					for (int i = 0; i < m_pfxAnims.Count; ++i)
					{
						m_pfxAnims[i].Update(Time.deltaTime);
					}

					// Singing
					if (m_singTime >= 0.0f)
					{
						m_singTime += Time.deltaTime;

						// Temporarily store the rot because the rotators have already been applied
						// to the local rotation, and the ApplySingAnimation function overwrites the rot
						var storedRotation = m_model.transform.localRotation;

						// Singing ends only when both the motion and the material add report done.
						// The block is re-sent while the add is still running.
						bool isSingAnimDone = SpaceDebrisManager.instance.ApplySingAnimation(m_model.transform, m_singTime);
						bool isSingAddDone = SpaceDebrisManager.instance.ApplySingAdd(m_properties, m_singTime);

						if (isSingAnimDone && isSingAddDone)
						{
							m_singTime = -1;
						}

						if (!isSingAddDone)
						{
							for (int i = 0; i < m_renderers.Length; ++i)
							{
								m_renderers[i].SetPropertyBlock(m_properties);
							}
						}

						// Apply rotators
						m_model.transform.localRotation *= storedRotation;
					}
				}
			}
			break;

			// Die(true) runs once here, and then ExplosionSim waits for the explosion particle to
			// finish.
			case DeathState.Explode:
			{
				Die(true);
				m_deathState = DeathState.ExplosionSim;
			}
			break;

			case DeathState.ExplosionSim:
			{
				// With no explosion particle, the debris is destroyed on the next frame.
				if(m_explodePFX == null || !m_explodePFX.IsAlive())
				{
					Destroy();
				}
			}
			break;

			case DeathState.FadingOut:
			{
				// The alpha clip rises by 1 per second and destruction happens at 0.95, so a fade
				// from 0 takes about 0.95 s.
				var am = m_properties.GetFloat(MaterialProperties.AlphaClip);
				am = Mathf.MoveTowards(am, 1.0f, Time.deltaTime);
				m_properties.SetFloat(MaterialProperties.AlphaClip, am);

				if (am >= 0.95f)
				{
					Destroy();
				}
				else
				{
					for (int i = 0; i < m_renderers.Length; ++i)
					{
						m_renderers[i].SetPropertyBlock(m_properties);
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// A one-shot effect facing opposite to the debris' forward axis, scaled by half its bounds
	/// width. It returns null when World.PFX supplies none.
	/// </summary>
	private PFXParticles TriggerImpactFX(Vector3 atPosition)
	{
		PFXParticles particle = World.PFX.CreateOneShot(ImpactPFXName);
		if (particle != null)
		{
			particle.gameObject.transform.position = atPosition;
			particle.gameObject.transform.rotation = Quaternion.LookRotation(m_transform.TransformDirection(Vector3.back));
			particle.gameObject.transform.localScale = Vector3.one * bounds.extents.x;
			particle.Play();
		}
		return particle;
	}

	/// <summary>
	/// Stops motion, lights, trails and animations, and disables colliders. With an explosion it
	/// also hides the renderers and plays the ExplodeParticle-tagged systems, keeping the first one
	/// to wait on; every other system stops.
	/// </summary>
	private void Die(bool withExplosion)
	{
		m_velocity = Vector3.zero;

		var lights = GetComponentsInChildren<Light>();
		foreach(var l in lights)
		{
			if (l)
			{
				l.enabled = false;
			}
		}

		StopTrailParticles();
		m_lightAnims.Clear();
		m_rotators.Clear();
		m_pfxAnims.Clear();

		if (withExplosion)
		{
			foreach(var rend in m_renderers)
			{
				if (rend)
				{
					rend.enabled = false;
				}
			}
		}

		for(int i = 0; i < m_colliders.Length; ++i)
		{
			m_colliders[i].enabled = false;
		}

		for (int i = 0; i < m_pfx.Count; ++i)
		{
			if(withExplosion && m_pfx[i].gameObject.CompareTag("ExplodeParticle"))
			{
				m_pfx[i].Play();
				if (m_explodePFX == null)
				{
					m_explodePFX = m_pfx[i];
				}
			}
			else
			{
				m_pfx[i].Stop();
			}
		}

		// Falls back to the impact effect, so an explosion still has something to wait on when the
		// model has no explosion particles.
		if (withExplosion && m_explodePFX == null)
		{
			m_explodePFX = TriggerImpactFX(position);
		}

		if (m_singVoice != null)
		{
			m_singVoice.Stop(VoiceStopMode.WithFadeOut);
			m_singVoice = null;
		}

		// Children are relaunched before this debris leaves its own parent, and the destroyed
		// event comes last.
		ReleaseChildren();
		LeaveParent();

		EventManager.instance.TriggerEvent(new SpaceDebrisDestroyed(this));
	}

	/// <summary>
	/// Hands each particle back through World.PFX.Release before removing the object. The
	/// one-argument call resolves to Unity's static Object.Destroy, not to this method.
	/// </summary>
	private void Destroy()
	{
		for (int i = 0; i < m_pfx.Count; ++i)
		{
			World.PFX.Release(m_pfx[i]);
		}
		m_pfx.Clear();

		Destroy(gameObject);
	}
}
