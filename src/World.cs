/*
 * Spins this transform about Y at DegreesPerSec, scaled by Music.timeScale, while the atmosphere
 * turns the other way at half that rate. Awake publishes the serialized managers as static
 * properties for other scripts, and Update recomputes IsDay and IsNight from the sky's hour and
 * feeds the star blocker material.
 */
using UnityEngine;

public class World : MonoBehaviour
{
	[SerializeField]
	private TOD_Sky Sky;
	[SerializeField]
	private Transform Atmosphere;
	[SerializeField]
	private Renderer StarBlocker;
	[SerializeField]
	private PFXFactory PFXManager;
	[SerializeField]
	private MountainMeshMangler MountainMangler;
	[SerializeField]
	private MountainSound SoundManager;
	[SerializeField]
	private FloraManager FloraManager;
	[SerializeField]
	private SpaceDebrisManager DebrisManager;
	[SerializeField]
	private GlobalSettings globalSettings;

	[SerializeField]
	private float DegreesPerSec = 2f;

	public static bool IsDay { get; private set; }
	public static bool IsNight { get; private set; }
	public static bool IsStormy { get; private set; }

	public static PFXFactory PFX { get; private set; }
	public static MountainSound Sound { get; private set; }
	public static MountainMeshMangler Mountain { get; private set; }
	public static FloraManager Flora { get; private set; }
	public static SpaceDebrisManager Debris { get; private set; }
	public static GlobalSettings Settings { get; private set; }

	private Transform m_transform;

	void Awake()
	{
		// Assigned in Awake so other scripts can use these statics from their Start onward.
		PFX = PFXManager;
		Sound = SoundManager;
		Flora = FloraManager;
		Settings = globalSettings;
		Mountain = MountainMangler;
		Debris = DebrisManager;
	}

	void Start ()
	{
		m_transform = transform;

		// Half of all runs rotate in the negative direction.
		if (UnityEngine.Random.value < 0.5f) //go backwards
		{
			DegreesPerSec *= -1f;
		}

		// Called once here so rotation, the day flags and the star blocker are set before the
		// first rendered frame.
		Update();//no pop in
	}

	void Update ()
	{
		float deg = DegreesPerSec * Time.deltaTime;
		deg *= Music.timeScale;
		m_transform.Rotate(0, deg, 0);
		// The atmosphere counter-rotates at half speed: 2 degrees this frame turns it by -1.
		Atmosphere.Rotate(0, -deg * 0.5f, 0);

		// Inclusive at both ends: with DayBeginHour 6 and NightBeginHour 18, hour 18.0 still
		// counts as day.
		IsDay = Sky.Cycle.Hour >= Settings.DayBeginHour && Sky.Cycle.Hour <= Settings.NightBeginHour;
		IsNight = !IsDay;

		MaterialProperties.SetMaterialFloat(StarBlocker, MaterialProperties.BlockStars,
		                                    Settings.StarBlockerCurve.Evaluate( Sky.Cycle.Hour ));
	}
}
