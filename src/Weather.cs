/*
 * Drives the scene's weather from per-season WeatherSettings: ChangeWeather rolls a cloud cover,
 * turns it into rain, snow or dry skies, sets the fog chance and picks a new wind target. Update
 * eases the wind toward that target, re-rolls the weather when the season changes or its progress
 * passes a random threshold, fades fog, snow color and rainbow, and culls far particles. Plague
 * events from EventManager switch off ordinary rain and snow when the plague brings its own
 * particles. Serialize and Deserialize must keep one field order, and after loading OnDeserialized
 * restarts precipitation from the saved cloud cover without re-rolling it.
 */
using UnityEngine;
using System.IO;

using DebugExtension;

public class Weather : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before Awake runs and after
	/// destruction.
	/// </summary>
	public static Weather instance {get; private set;}

	#region Variables to Adjust
	public TOD_Sky Sky;
	public SilverLiningWithTOD Clouds;

	[Space(10)]

	public Renderer Rainbow;
	/// <summary>
	/// Sampled at m_rainbowLerp's value each frame while that lerp runs, and written to the rainbow
	/// material's fade property.
	/// </summary>
	public AnimationCurve RainbowFade;

	[Space(10)]

	public ParticleSystem Rain;
	public Material RainMatDesktop;
	public Material RainMatMobile;

	[Space(10)]

	public ParticleSystem Snow;

	[Space(10)]

	public AnimationCurve AtmosphereFog;
	/// <summary>
	/// Keyed by the sky's hour, so fog can appear in the morning whatever the weather.
	/// </summary>
	public AnimationCurve MorningFog;

	[Space(10)]

	public Transform DirectionalWind;
	public Animation DirectionalWindStrength;
	/// <summary>
	/// Keyed by m_snowShakeLerp's value, giving the size of the sideways kick added to snow and
	/// snowlike plague particles.
	/// </summary>
	public AnimationCurve SnowglobeWindStrength;

	public WeatherSettings SpringSettings,
						   SummerSettings,
						   AutumnSettings,
						   WinterSettings;

	/// <summary>
	/// Seconds used as the precipitation start delay, the fog lerp length and the divisor of the
	/// fogginess blend in Update, so it must be above zero.
	/// </summary>
	public float TransitionLength = 5f;

	public Plague[] Plagues;
	#endregion

	#region Private Variables
	/// <summary>
	/// Counts down from TransitionLength after rain or snow starts, so isRaining and isSnowing stay
	/// false until the delayed particles actually begin.
	/// </summary>
	private float m_precipDelay;

	// snow and fog
	private Plague m_activePlague;

	// handling weather changes and wind
	private Season m_lastSeason;

	/// <summary>
	/// Current wind. Update turns it toward m_toWindVelocity and feeds it to the clouds, the wind
	/// transform and the shaders.
	/// </summary>
	private Vector3 m_windVelocity;

	// weather settings for current season
	private float m_cloudCover;
	private float m_precipitationThreshold;

	// wind stuff
	private Vector3 m_toWindVelocity;
	/// <summary>
	/// Seconds until ShiftWind picks a new target. Update only counts it down while it is positive.
	/// </summary>
	private float m_windShiftTimer;

	/// <summary>
	/// Fraction of season progress at which Update next re-rolls the weather.
	/// </summary>
	private float m_weatherChangeThreshold;

	/// <summary>
	/// Last frame's fog curve value. A rise from exactly 0 triggers a new roll of m_fogScale.
	/// </summary>
	private float m_lastFogCurve;
	/// <summary>
	/// Probability of the fog roll succeeding, copied from the season settings.
	/// </summary>
	private float m_fogChance;
	/// <summary>
	/// Either 0 or 1: multiplies the fog curve, so 0 keeps the fog distances at their clear values.
	/// </summary>
	private float m_fogScale;
	#endregion

	#region Weather-related Functions
	public Vector3 windVelocity { get { return m_windVelocity; } }
	/// <summary>
	/// Also true during a snowlike plague even if the Snow system is stopped, as long as no
	/// precipitation delay is pending.
	/// </summary>
	public bool isSnowing { get { return (Snow.isPlaying || snowPlague) && m_precipDelay <= 0f; } }
	public bool isRaining { get { return (Rain.isPlaying) && m_precipDelay <= 0f; } }
	/// <summary>
	/// Update sets fogStartDistance to 100 - curve·scale·99, so this turns true once curve·scale
	/// exceeds about 0.91.
	/// </summary>
	public bool isFoggy { get { return RenderSettings.fogStartDistance < 10; } }

	public bool snowPlague { get { return m_activePlague != null && m_activePlague.IsSnowlike; } }
	#endregion

	#region MonoBehaviour Functions
	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		instance = null;
	}

	void Start()
	{
		Rainbow.enabled = false;
		MaterialProperties.SetMaterialFloat(Rainbow, MaterialProperties.RainbowFade, 0f);
		Rain.GetComponent<Renderer>().sharedMaterial = RainMatDesktop;
		// One buffer of 30000 shared by ConstrainParticles for every system, so at most 30000
		// particles per system are read and written back.
		m_particles = new ParticleSystem.Particle[30000];

		EventManager.instance.AddListener<PlagueBegan>(OnPlagueBegan);
		EventManager.instance.AddListener<PlagueEnded>(OnPlagueEnded);

		// Deserialize restores the snow color and m_lastSeason instead when a save is loading.
		if (SaveGame.IsLoading)
			return;

		SetSnowColor();
		// Makes the first Update see a season change and roll weather unless the season is already
		// winter. In that case the roll comes once season progress exceeds the zero
		// m_weatherChangeThreshold.
		m_lastSeason = Season.Winter;
	}
	#endregion

	#region Plagues
	/// <summary>
	/// m_activePlague is assigned before SetForSeason runs, so a plague with particles makes
	/// ShouldRain and ShouldSnow false and stops ordinary rain and snow. A snowlike plague makes
	/// SetForSeason use winter settings. If the old plague had particles and the new one does not,
	/// the fog is dropped and seasonal weather is restored first.
	/// </summary>
	private void OnPlagueBegan(PlagueBegan evt)
	{
		if (m_activePlague)
		{
			m_activePlague.End();
			if (m_activePlague.hasParticles && !evt.plague.hasParticles)
			{
				DisableFog();
				SetForSeason();
			}
		}

		m_activePlague = evt.plague;

		if (m_activePlague.IsSnowlike)
			m_targetSnowColor = m_activePlague.SnowColor;

		if (m_activePlague.hasParticles)
		{
			SetForSeason();
			EnableFog();
		}

		if (m_activePlague.InfluencesFog)
			m_fogTintTarget = m_activePlague.FogTint;
		else
			m_fogTintTarget = Color.white;
	}

	/// <summary>
	/// Ignores end events for any plague other than the active one, so a stale event cannot clear a
	/// newer plague.
	/// </summary>
	private void OnPlagueEnded(PlagueEnded evt)
	{
		if (m_activePlague != evt.plague)
			return;

		if (m_activePlague.hasParticles)
		{
			DisableFog();
			SetForSeason();
		}

		m_activePlague = null;
		m_targetSnowColor = Color.white;
		m_fogTintTarget = Color.white;
	}
	#endregion

	#region Utility Functions
	private ParticleSystem.Particle[] m_particles;
	/// <summary>
	/// Optionally adds a random horizontal kick of up to shakeAmt to each particle's velocity, with
	/// y zeroed, then kills any particle whose position is more than 1300 units from the origin
	/// (1300² = 1690000) by setting a negative remaining lifetime before writing the particles
	/// back.
	/// </summary>
	private void ConstrainParticles(ParticleSystem system, float shakeAmt)
	{
		// collapse particles

		int numParts = system.GetParticles( m_particles);
		for (int i = 0; i < numParts; ++i)
		{
			if (shakeAmt > 0f)
			{
				Vector3 addedVel = Random.onUnitSphere * shakeAmt;
				addedVel.y = 0f;
				m_particles[i].velocity += addedVel;
			}

			if (m_particles[i].position.sqrMagnitude > 1690000f)
				m_particles[i].remainingLifetime = -1f;
		}

		system.SetParticles( m_particles, numParts );
	}

	private void ShiftWind()
	{
		// The sine and cosine use two independent random angles, so each component lies in -1..1
		// and the vector's length varies between 0 and √2 rather than being 1.
		Vector2 randWind2 = new Vector2(Mathf.Sin(Random.value * 2f * Mathf.PI), Mathf.Cos(Random.value * 2 * Mathf.PI));
		float windSpeed = GetWindSpeed();
		m_toWindVelocity = new Vector3(randWind2.x * windSpeed, 0, randWind2.y * windSpeed);

		// Integer overload with an exclusive maximum, so the next shift comes after 3 or 4
		// seconds.
		m_windShiftTimer = Random.Range(3, 5);
	}

	private float GetWindSpeed()
	{
		// Stays 0 for any season value outside the four cases.
		float windSpeed = 0;
		switch(Seasons.instance.current)
		{
			case Season.Spring:
			{
				windSpeed = Random.Range(SpringSettings.WindSpeedMin, SpringSettings.WindSpeedMax);
			}
			break;

			case Season.Summer:
			{
				windSpeed = Random.Range(SummerSettings.WindSpeedMin, SummerSettings.WindSpeedMax);
			}
			break;

			case Season.Autumn:
			{
				windSpeed = Random.Range(AutumnSettings.WindSpeedMin, AutumnSettings.WindSpeedMax);
			}
			break;

			case Season.Winter:
			{
				windSpeed = Random.Range(WinterSettings.WindSpeedMin, WinterSettings.WindSpeedMax);
			}
			break;
		}
		return windSpeed;
	}

	private void SetForSeason()
	{
		// A snowlike plague forces winter settings whatever the real season is.
		if (snowPlague)
		{
			// if we're under snow conditions but not in winter weather
			ChangeWeather(WinterSettings);
		}
		else
		{
			switch(Seasons.instance.current)
			{
				case Season.Spring:
				{
					ChangeWeather(SpringSettings);
				}
				break;

				case Season.Summer:
				{
					ChangeWeather(SummerSettings);
				}
				break;

				case Season.Autumn:
				{
					ChangeWeather(AutumnSettings);
				}
				break;

				case Season.Winter:
				{
					ChangeWeather(WinterSettings);
				}
				break;
			}
		}

		// Recording the season stops Update from treating every frame as a season change.
		m_lastSeason = Seasons.instance.current;
	}

	private void EnableFog()
	{
		m_fogTransition.Begin( m_fogTransition, 1, TransitionLength );
	}

	private void DisableFog()
	{
		m_fogTransition.Begin( m_fogTransition, 0, TransitionLength );
	}

	void StartRain()
	{
		if (!Clouds.hidden)
		{
			// Emission grows with cover: cover 1.6 gives 1.6·100 - 100 = 60 particles per second.
			// A cover of 1 or less gives no positive rate.
			Rain.emissionRate = (m_cloudCover * 100f - 100f );
			if (!Rain.isPlaying)
			{
				// The particles start after TransitionLength, matching m_precipDelay and the fog
				// fade-in.
				Rain.startDelay = TransitionLength;
				Rain.Play();
				if (MountainSound.instance)
					MountainSound.instance.RainStarted(TransitionLength * 1.5f);
				EnableFog();

				m_precipDelay = TransitionLength;
			}
		}
	}

	void StopRain()
	{
		if (Rain.isPlaying)
		{
			Rain.Stop();

			if (MountainSound.instance)
				MountainSound.instance.RainStopped(1f);
			// Fog is kept and no rainbow is shown while snow still falls. Otherwise the rainbow
			// fades in after the rain.
			if (!Snow.isPlaying)
			{
				DisableFog();
				m_rainbowLerp.Begin(0, 100, 100);
				Rainbow.enabled = true;
			}
		}
	}

	void StartSnow()
	{
		m_targetSnowColor = Color.white;

		// Snow uses a steeper rate than rain: cover 0.8 gives 0.8·200 - 100 = 60.
		Snow.emissionRate =	(m_cloudCover * 200f - 100f);
		if (!Snow.isPlaying)
		{
			Snow.startDelay = TransitionLength;
			Snow.Play();
			if (MountainSound.instance)
				MountainSound.instance.SnowStarted(TransitionLength * 1.5f);

			m_precipDelay = TransitionLength;
			EnableFog();
		}
	}

	void StopSnow()
	{
		if (Snow.isPlaying)
		{
			Snow.Stop();
			if (MountainSound.instance)
				MountainSound.instance.SnowStopped(1f);
			if (!Rain.isPlaying)
			{
				DisableFog();
			}
		}
	}

	bool ShouldRain()
	{
		// Rain needs no plague with particles, cover at or above the season's threshold, and any
		// season but winter. ShouldSnow is the same test for winter only, so at most one of the
		// two is true.
		return (m_activePlague == null || !m_activePlague.hasParticles)
			&& m_cloudCover >= m_precipitationThreshold
			&& Seasons.instance.current !=  Season.Winter;
	}

	bool ShouldSnow()
	{
		return (m_activePlague == null || !m_activePlague.hasParticles)
			&& m_cloudCover >= m_precipitationThreshold
			&& Seasons.instance.current == Season.Winter;
	}

	void ChangeWeather(WeatherSettings settings)
	{
		m_precipitationThreshold = settings.PrecipitationThreshold;
		// Cover is random within the season's range and drives both cloud coverage and
		// precipitation strength.
		m_cloudCover = Random.Range(settings.CloudCoverMin,settings.CloudCoverMax);
		Clouds.cumulusCoverage = m_cloudCover;

		if (ShouldRain())
		{
			StartRain();
			StopSnow();
		}
		else if (ShouldSnow())
		{
			StartSnow();
			StopRain();
		}
		else
		{
			StopRain();
			StopSnow();
		}

		// The fog chance is only used the next time the fog curve rises from zero.
		m_fogChance = settings.ChanceOfFog;

		ShiftWind();

		// Queued rather than sent at once, so listeners react after this call returns.
		EventManager.instance.QueueEvent( new WeatherChanged() );
	}
	#endregion

	#region Rainbow
	private Lerper m_rainbowLerp = new Lerper();
	#endregion

	#region Snowing
	private Lerper m_snowShakeLerp = new Lerper();

	private Color m_snowColor = Color.white;
	private Color m_targetSnowColor = Color.white;

	private void SetSnowColor()
	{
		MaterialProperties.SetSnowColor( m_snowColor );
	}
	#endregion

	#region Fogging
	private Color m_fogTint = Color.white;
	private Color m_fogTintTarget = Color.white;

	public Color fogTint
	{
		get {return m_fogTint;}
	}

	private Lerper m_fogTransition = new Lerper();
	#endregion

	#region Saving
	/// <summary>
	/// Version 2 added the plague unlock flags and the snow color. Older saves leave those at their
	/// current values.
	/// </summary>
	private const uint weatherSaveVersion = 2;
	public void Serialize( BinaryWriter writer )
	{
		// The field order here must match Deserialize exactly, since the reader has no field tags.
		writer.Write( weatherSaveVersion );
		writer.Write( TimeSaver.instance.Hour );
		writer.Write( TimeSaver.instance.DayLengthInMinutes );
		writer.Write( (int)m_lastSeason );
		writer.Write( m_windVelocity );
		writer.Write( m_cloudCover );
		writer.Write( m_precipitationThreshold );
		writer.Write( m_toWindVelocity );
		writer.Write( m_windShiftTimer );
		writer.Write( m_weatherChangeThreshold );
		writer.Write( m_lastFogCurve );
		writer.Write( m_fogChance );
		writer.Write( m_fogScale );

		// write plague state
		writer.Write( Plagues.Length );
		for (int i = 0; i < Plagues.Length; ++i)
		{
			bool unlocked = Plagues[i] != null && Plagues[i].unlocked;
			writer.Write( unlocked );
		}

		writer.Write( m_snowColor );
	}

	public void Deserialize( BinaryReader reader )
	{
		// time of day
		uint version = reader.ReadUInt32();
		// Time of day is restored and TimeSaver notified before the weather fields are read.
		TimeSaver.instance.Hour = reader.ReadSingle();
		TimeSaver.instance.DayLengthInMinutes = reader.ReadSingle();

		TimeSaver.instance.OnDeserialized();

		m_lastSeason = (Season)reader.ReadInt32();
		m_windVelocity = reader.ReadVector3();
		m_cloudCover = reader.ReadSingle();
		m_precipitationThreshold = reader.ReadSingle();

		m_toWindVelocity = reader.ReadVector3();
		m_windShiftTimer = reader.ReadSingle();

		m_weatherChangeThreshold = reader.ReadSingle();
		m_lastFogCurve = reader.ReadSingle();
		m_fogChance = reader.ReadSingle();
		m_fogScale = reader.ReadSingle();

		if (version >= 2)
		{
			// load plague state
			int numPlagues = reader.ReadInt32();
			// Every saved flag is read even past the current Plagues length, so the stream stays
			// aligned for the snow color that follows.
			for (int i = 0; i < numPlagues; ++i)
			{
				bool unlocked = reader.ReadBoolean();
				if (i < Plagues.Length && Plagues[i])
					Plagues[i].unlocked = unlocked;
			}

			m_snowColor = reader.ReadColor();
		}

		OnDeserialized();
	}

	/// <summary>
	/// Re-applies precipitation like ChangeWeather but keeps the loaded cloud cover, wind and
	/// thresholds, and queues no WeatherChanged event.
	/// </summary>
	void OnDeserialized()
	{
		SetSnowColor();

		Clouds.cumulusCoverage = m_cloudCover;
		if( ShouldRain() )
		{
			StartRain();
			StopSnow();
		}
		else if(ShouldSnow())
		{
			StartSnow();
			StopRain();
		}
		else
		{
			StopRain();
			StopSnow();
		}
	}
	#endregion

	#region Update
	void Update()
	{
		// Nothing runs, including precipitation delays, wind and fog, until the mountain mesh has
		// been generated.
		if (!MountainMeshMangler.instance.generated)
			return;

		// The wind turns at most 10 degrees per second and changes length by at most 0.1 per frame.
		float rotSpeed = 10.0f * Mathf.Deg2Rad * Time.deltaTime;
		m_windVelocity = Vector3.RotateTowards(m_windVelocity, m_toWindVelocity, rotSpeed, 0.1f );
		Clouds.windVelocity = m_windVelocity;
		DirectionalWind.rotation = Quaternion.LookRotation(m_windVelocity.normalized, Vector3.up);
		// The clip is enabled only long enough to sample one pose, with its time set to wind speed
		// / 100 (speed 50 gives 0.5 s), then disabled so it never plays on its own.
		DirectionalWindStrength["Wind"].enabled = true;
		DirectionalWindStrength["Wind"].time = m_windVelocity.magnitude / 100f;
		DirectionalWindStrength.Sample();
		DirectionalWindStrength["Wind"].enabled = false;

		MaterialProperties.SetWindVelocity(m_windVelocity);

		if (m_windShiftTimer > 0)
		{
			m_windShiftTimer -= Time.deltaTime;
			if (m_windShiftTimer <= 0)
			{
				ShiftWind();
			}
		}

		if (m_fogTint != m_fogTintTarget)
		{
			// Moves a quarter of the remaining gap per second, an exponential approach that only
			// stops once the colors are exactly equal.
			float pow = Mathf.Min(Time.deltaTime * 0.25f, 1.0f);
			m_fogTint = Color.Lerp(m_fogTint, m_fogTintTarget, pow);
		}

		// handle seasonal shifts in weather conditions
		if (Seasons.instance.current != m_lastSeason)
		{
			SetForSeason();
			// After a season change the first re-roll comes at 0.2–0.4 progress, and each later
			// one 0.3–0.4 further on: for example 0.3, then about 0.65, then about 1.0.
			m_weatherChangeThreshold = Random.Range(0.2f, 0.4f);
		}
		else if (Seasons.instance.currentSeasonProgress > m_weatherChangeThreshold)
		{
			SetForSeason();
			m_weatherChangeThreshold += Random.Range(0.3f, 0.4f);
		}

		if (m_precipDelay > 0)
		{
			m_precipDelay -= Time.deltaTime;
		}

		// eh, this doesn't really belong here but w/e
		if (isSnowing)
		{
			if (CoolStuff.isShaking)
			{
				// Begin is called again on every frame the shake lasts, so the shake lerp keeps
				// restarting until shaking stops.
				m_snowShakeLerp.Begin(1f,0f, 5);
			}

			// The snow color only fades toward its target while it is snowing.
			if (m_snowColor != m_targetSnowColor)
			{
				float pow = Mathf.Min(Time.deltaTime * 0.25f, 1.0f);
				m_snowColor = Color.Lerp(m_snowColor, m_targetSnowColor, pow);
				SetSnowColor();
			}
		}

		// constrain particle systems to our boundary

		if (m_activePlague)
		{
			var plagueSystem = m_activePlague.GetComponent<ParticleSystem>();
			if ( plagueSystem )
			{
				// Only snowlike plague particles are shaken. Other plague particles are only
				// culled by distance.
				float windShake = m_activePlague.IsSnowlike ? SnowglobeWindStrength.Evaluate(m_snowShakeLerp.value) : 0f;
				ConstrainParticles(plagueSystem,  windShake);
			}
		}

		if (Snow.isPlaying)
		{
			ConstrainParticles( Snow, SnowglobeWindStrength.Evaluate(m_snowShakeLerp.value) );
		}
		if (Rain.isPlaying)
		{
			// Hidden clouds stop the rain, but its particles are still constrained this frame.
			if (Clouds.hidden) StopRain();
			ConstrainParticles(Rain, 0f);
		}
			// else, check if it should be
		else if (!Clouds.hidden && ShouldRain())
		{
			// Rain that stopped because the clouds were hidden resumes once they show again, if
			// the current settings still call for it.
			StartRain();
		}

		// once we're sure that's done, tick the lerpers

		if (!m_snowShakeLerp.done)
		{
			m_snowShakeLerp.Update();
		}

		if (!m_rainbowLerp.done)
		{
			m_rainbowLerp.Update();
			float faded = RainbowFade.Evaluate(m_rainbowLerp.value);
			MaterialProperties.SetMaterialFloat(Rainbow, MaterialProperties.RainbowFade, faded);
			// The renderer is switched off once the fade completes, so a finished rainbow costs
			// nothing to draw.
			if (m_rainbowLerp.done)
			{
				Rainbow.enabled = false;
			}
		}

		// fog
		float delta = Time.deltaTime / TransitionLength;
		// Eases fogginess toward the cloud-based target by deltaTime / TransitionLength of the gap
		// each frame.
		Sky.Atmosphere.Fogginess = Mathf.Lerp(Sky.Atmosphere.Fogginess, AtmosphereFog.Evaluate(Clouds.cumulusCoverage), delta);

		m_fogTransition.Update();
		// Fog follows whichever is higher, the morning curve or the weather fog transition.
		float fogCurveValue = Mathf.Max (MorningFog.Evaluate(Sky.Cycle.Hour), m_fogTransition.value);
		if (m_lastFogCurve == 0 && fogCurveValue > 0)
		{
			// With m_fogChance 0.3, about 70% of rises give no visible fog. Rain always gets fog.
			if (Random.value > m_fogChance && !Rain.isPlaying)
				m_fogScale = 0;
			else
				m_fogScale = 1f;
		}

		// At full curve and scale, fog starts at 1 and ends at 2000. At zero it spans 100 to
		// 10000.
		RenderSettings.fogStartDistance = 100f - fogCurveValue * m_fogScale * 99f;
		RenderSettings.fogEndDistance = 10000f - fogCurveValue * m_fogScale * 8000f;

		m_lastFogCurve = fogCurveValue;
	}
	#endregion
}
