using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DynamicText;

/// <summary>
/// Sends debris at the mountain, turns touches on landed debris into clicks and hovers, saves and
/// loads the debris, and runs the extinction. The mountain stands at the world's origin.
/// </summary>
public class SpaceDebrisManager : MonoBehaviour
{
	[System.Serializable]
	public class DebrisSettings
	{
		public float TumbleDegreesPerSecond = 90.0f;
		public float TwistDegreesPerSecond = 180.0f;
	}

	private static readonly int SingAdd = Shader.PropertyToID("_SingAdd");
	/// <summary>
	/// A touch held longer than this lifts the debris into a hover; a shorter one is a click.
	/// </summary>
	private const float HoldSeconds = 1.0f;

	public static SpaceDebrisManager instance { get; private set; }

	public List<SpaceDebrisInfo> Infos = new List<SpaceDebrisInfo>();
	public SpaceDebris DebrisPrefab;
	public DebrisSettings Settings = new DebrisSettings();
	public float SpawnIntervalMin = 10.0f;
	public float SpawnIntervalMax = 30.0f;
	/// <summary>
	/// Distance from the origin at which debris starts; beyond the forcefield.
	/// </summary>
	public float SpawnDistance = 2000.0f;
	public float HoverHeight = 20.0f;
	public float HoverSpeed = 10.0f;
	/// <summary>
	/// Degrees about the model's z over the seconds of singing.
	/// </summary>
	public AnimationCurve SingWobble;
	/// <summary>
	/// The colour added to the debris over the seconds of singing.
	/// </summary>
	public AnimationCurve SingGlow;
	public DeathPlanet DeathPlanetPrefab;
	public float DeathPlanetDistance = 3000.0f;

	public bool IsLoading { get; private set; }
	public bool extinctionInProgress { get; private set; }

	private int m_nextId = 1;
	private float m_spawnTimer;
	private SpaceDebris m_touched;
	private float m_touchTime;
	private bool m_hovering;
	private Vector3 m_hoverPosition;
	private DeathPlanet m_deathPlanet;

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		UpdateTouch();
		UpdateExtinction();

		if (SaveGame.IsLoading || !World.Mountain.generated)
		{
			return;
		}

		m_spawnTimer -= Time.deltaTime;
		if (m_spawnTimer <= 0.0f)
		{
			m_spawnTimer = Random.Range(SpawnIntervalMin, SpawnIntervalMax);
			Spawn();
		}
	}

	private void Spawn()
	{
		SpaceDebrisInfo info = CoolStuff.Any(Infos);
		Vector3 dir = Random.onUnitSphere;
		dir.y = Mathf.Abs(dir.y);

		// The target is a point of the mountain's base on the far side of the origin, so the piece
		// never starts farther from the origin than from its target (SpaceDebris dies past that).
		Bounds b = World.Mountain.bounds;
		Vector2 r = Random.insideUnitCircle * Mathf.Min(b.extents.x, b.extents.z);
		var offset = new Vector3(r.x, 0.0f, r.y);
		if (Vector3.Dot(offset, dir) > 0.0f)
		{
			offset = -offset;
		}

		SpaceDebris debris = Instantiate(DebrisPrefab, dir * SpawnDistance, Quaternion.identity);
		debris.name = info.name;
		debris.target = new Vector3(offset.x, b.min.y, offset.z);
		debris.id = m_nextId++;
		debris.Init(info, Random.Range(0, info.Models.Count));
		Debug.Log("Debris " + info.name + " " + debris.id + " spawned");
	}

	public void DebrisTouched(SpaceDebris debris)
	{
		m_touched = debris;
		m_touchTime = Time.time;
	}

	public void DebrisReleased(SpaceDebris debris)
	{
		if (debris != m_touched)
		{
			return;
		}

		if (m_hovering)
		{
			debris.EndHover();
		}
		else
		{
			debris.OnClick(true);
		}
		m_touched = null;
		m_hovering = false;
	}

	private void UpdateTouch()
	{
		if (m_hovering)
		{
			m_touched.position = Vector3.MoveTowards(m_touched.position, m_hoverPosition, HoverSpeed * Time.deltaTime);
		}
		else if (m_touched && Time.time - m_touchTime > HoldSeconds)
		{
			m_touched.BeginHover();
			m_hovering = true;
			m_hoverPosition = m_touched.position + Vector3.up * HoverHeight;
		}
	}

	/// <summary>
	/// Sets the model's rotation to this frame's step of the wobble. SpaceDebris composes it onto
	/// the rotation the model had, so the steps add up to the curve. True once t is past the curve.
	/// </summary>
	public bool ApplySingAnimation(Transform model, float t)
	{
		float step = SingWobble.Evaluate(t) - SingWobble.Evaluate(t - Time.deltaTime);
		model.localRotation = Quaternion.Euler(0.0f, 0.0f, step);
		return IsPast(SingWobble, t);
	}

	public bool ApplySingAdd(MaterialPropertyBlock properties, float t)
	{
		properties.SetFloat(SingAdd, SingGlow.Evaluate(t));
		return IsPast(SingGlow, t);
	}

	private static bool IsPast(AnimationCurve curve, float t)
	{
		Keyframe[] keys = curve.keys;
		return t >= keys[keys.Length - 1].time;
	}

	/// <summary>
	/// Sends a sun at the mountain. The forcefield, when on, destroys it; otherwise the mountain
	/// is consumed and a new one begins.
	/// </summary>
	public void BeginExtinction()
	{
		Vector3 dir = Random.onUnitSphere;
		dir.y = Mathf.Abs(dir.y);
		Vector3 mountain = World.Mountain.transform.position;
		m_deathPlanet = Instantiate(DeathPlanetPrefab, mountain + dir * DeathPlanetDistance, Quaternion.identity);
		m_deathPlanet.target = mountain;
		extinctionInProgress = true;
		EventManager.instance.TriggerEvent(new ExtinctionBegan());
	}

	private void UpdateExtinction()
	{
		if (m_deathPlanet == null)
		{
			return;
		}

		Vector3 sun = m_deathPlanet.position;
		Collider field = Forcefield.collision;
		if (field.enabled && Vector3.Distance(sun, field.bounds.center) <= field.bounds.extents.x)
		{
			Destroy(m_deathPlanet.gameObject);
			EventManager.instance.QueueEvent(new MountainSaved());
		}
		else if (Vector3.Dot(m_deathPlanet.target - sun, m_deathPlanet.velocity) < 0.0f)
		{
			// The sun has passed its target, the mountain's centre. A new mountain begins once the
			// message is shown.
			MessageUI.instance.DisplayStatus(m_deathPlanet.ExtinctionMessage);
			MessageUI.instance.OnTypingComplete += LoadingScreen.instance.Restart;
			SaveGame.Delete();
		}
		else
		{
			return;
		}
		m_deathPlanet = null;
		extinctionInProgress = false;
	}

	/// <summary>
	/// Every live piece as SpaceDebris.SaveData.
	/// </summary>
	public void Serialize(BinaryWriter writer)
	{
		SpaceDebris[] all = FindObjectsOfType<SpaceDebris>();
		writer.Write(all.Length);
		foreach (SpaceDebris debris in all)
		{
			writer.Write(JsonUtility.ToJson(new SpaceDebris.SaveData(debris)));
		}
	}

	/// <summary>
	/// Call while SaveGame.IsLoading. Pieces that lay on other debris attach once all exist.
	/// </summary>
	public void Deserialize(BinaryReader reader)
	{
		IsLoading = true;
		var loaded = new List<SpaceDebris>();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; ++i)
		{
			var data = JsonUtility.FromJson<SpaceDebris.SaveData>(reader.ReadString());
			SpaceDebris debris = Instantiate(DebrisPrefab);
			debris.name = data.infoName;
			debris.ApplyLoadedData(Infos.Find(info => info.name == data.infoName), data);
			loaded.Add(debris);
			m_nextId = Mathf.Max(m_nextId, data.id + 1);
		}

		foreach (SpaceDebris debris in loaded)
		{
			if (debris.parentId > 0)
			{
				debris.SetParent(loaded.Find(p => p.id == debris.parentId), true);
			}
		}
		IsLoading = false;
	}
}
