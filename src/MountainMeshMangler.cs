/*
 * Builds a varied mountain from a randomly chosen template mesh, colours each vertex from a baked
 * noise texture, and then moves its snow line and snow cover as play time passes. Start loads the
 * template and bakes three noise grids into the RGB channels of m_perlinForColor. MangleMesh runs
 * next, either from Start or, when AnimateMangling is set, from Generate: it waits for
 * MountainMeshPrep, displaces vertices through applyPerlin, renders the heightmap, assigns
 * colours, fills the collider and writes the static save. On a loaded game, Load reads that save
 * and OnDeserialized rebuilds the mesh from the stored arrays. Update does nothing until generated
 * is true.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using UnityEngine.UI;

public class MountainMeshMangler : MonoBehaviour {
  /// <summary>
  /// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and after it
  /// is destroyed.
  /// </summary>
  public static MountainMeshMangler instance { get; private set; }

  public string[] Templates;
  public MeshFilter MountainTop;
  public Renderer MountainRenderer;
  public string MountainTopHeights;
  public string MountainBottomHeights;

  public AnimationCurve PerlinBlendNormals;
  public AnimationCurve PerlinBlendFirst;
  public AnimationCurve PerlinBlendSecond;

  public AnimationCurve HueVariation;
  public AnimationCurve HueContrast;
  public AnimationCurve SaturationVartiation;
  public AnimationCurve SaturationContrast;
  public AnimationCurve ValueVariation;
  public AnimationCurve ValueContrast;

  public bool AnimateMangling;

  //Keeps track of original bounds, used as base for scaling heightmap
  private Bounds m_originalBounds;
  /// <summary>
  /// Center and size are kept apart from m_originalBounds because the static save writes and reads
  /// them as two vectors, and OnDeserialized rebuilds the Bounds from them.
  /// </summary>
  private Vector3 m_originalBoundsCenter;
  private Vector3 m_originalBoundsSize;

  /// <summary>
  /// These arrays are filled at the end of MangleMesh or by DeserializeStatic, and SerializeStatic
  /// writes them. On load, all six must be non-null or the save is deleted.
  /// </summary>
  private Vector3[] m_meshVerts;
  private int[] m_meshTriangles;
  private Vector3[] m_meshNormals;
  private Vector2[] m_meshUV;
  private Vector2[] m_meshUV2;
  private Color[] m_meshColors;

  public Texture2D heightmap {
    get {
      // Null until RenderHeightmap captures a map or HeightmapCamera.LoadMap supplies one.
      return HeightmapCamera.image;
    }
  }

  void Awake() {
    instance = this;
  }

  public Bounds bounds {
    get {
      // Live bounds of the current mesh, which applyPerlin widens to the displaced extents. Noise
      // and height-texture lookups map x and z through these, while normalised heights use
      // originalBounds.
      return MountainTop.mesh.bounds;
    }
  }

  public Bounds originalBounds {
    get {
      return m_originalBounds;
    }
  }

  public HeightmapCamera HeightmapCamera;
  public Material HeightMapMaterial;
  public bool HueVariationEnabled = true;
  public bool SaturationVartiationEnabled = true;
  public bool ValueVariationEnabled = true;
  /// <summary>
  /// Snow line limits in mesh height units; SetSnowLineProperty maps this range onto the material
  /// value 0..1 in reverse.
  /// </summary>
  public int HighestSnowLine = 500;
  public int LowestSnowLine = 450;
  public bool generated { get; private set; }

  public FloraManager FloraManager;

  public void Generate() {
    // Needed when AnimateMangling is set, because Start then leaves MangleMesh for this call.
    StartCoroutine(MangleMesh());
  }

  public void ResetIdleTime() {
    // Restarting the counter and the MinuteIdle stat together keeps the per-minute increments in
    // Update counting from zero.
    IdlePlaytime = 0.0f;
    SaveGame.ResetStat(AchievementStat.MinuteIdle);
  }

  void OnDestroy() {
    if (m_perlinForColor) {
      // The colour noise texture is created at run time, so it is destroyed here along with the
      // component.
      Destroy(m_perlinForColor);
    }
    instance = null;
  }

  void SetSnowLineProperty(float value) {
    // LowestSnowLine maps to 1 and HighestSnowLine to 0, so with the defaults 450 gives 1 and 500
    // gives 0.
    float result = CoolStuff.Map(value, LowestSnowLine, HighestSnowLine, 1.0f, 0.0f);
    MaterialProperties.SetMaterialFloat(MountainRenderer, MaterialProperties.SnowLine, result);
  }

  void Start() {
    // These material values are set before the loading check, so a loaded game also starts with no
    // snow clip, hidden colours and the highest snow line until OnDeserialized reveals the
    // colours.
    new TextureQualityHandler(MountainRenderer, "Mountain/").LoadMaterial();
    MaterialProperties.SetMaterialFloat(MountainRenderer, MaterialProperties.SnowClip, 0.0f);
    MaterialProperties.SetMaterialFloat(MountainRenderer, MaterialProperties.MountainColorReveal, 0.0f);
    SetSnowLineProperty(HighestSnowLine);

    // A loaded game gets its mesh and noise texture from DeserializeStatic, so template choice and
    // generation are skipped.
    if (SaveGame.IsLoading) {
      return;
    }

    String template = CoolStuff.Any(Templates);
    MountainTop.mesh = Resources.Load<Mesh>("Mountain/" + template);

    // Captured before any displacement; every normalised height below is measured against these
    // undisplaced bounds.
    m_originalBounds = MountainTop.mesh.bounds;
    m_originalBoundsCenter = m_originalBounds.center;
    m_originalBoundsSize = m_originalBounds.size;

    // Three grids are filled with octave and frequency pairs (4,5), (8,8) and (4,5), then packed
    // as r, g and b of one 256x256 texture so the variation methods can sample them bilinearly.
    m_perlinForHue = new float[(int)m_colorPerlinSize.x, (int)m_colorPerlinSize.y];
    m_perlinForSat = new float[(int)m_colorPerlinSize.x, (int)m_colorPerlinSize.y];
    m_perlinForVal = new float[(int)m_colorPerlinSize.x, (int)m_colorPerlinSize.y];
    m_perlinForHue = CoolStuff.generatePerlin(
      m_perlinForHue, m_colorPerlinSize, 4, 5, 1.0f,
      TerrainToolkit.dummyGeneratorProgress
    );
    m_perlinForSat = CoolStuff.generatePerlin(
      m_perlinForSat, m_colorPerlinSize, 8, 8, 1.0f,
      TerrainToolkit.dummyGeneratorProgress
    );
    m_perlinForVal = CoolStuff.generatePerlin(
      m_perlinForVal, m_colorPerlinSize, 4, 5, 1.0f,
      TerrainToolkit.dummyGeneratorProgress
    );

    m_perlinForColor = new Texture2D((int)m_colorPerlinSize.x, (int)m_colorPerlinSize.y);
    for (int x = 0; x < m_colorPerlinSize.x; ++x) {
      for (int y = 0; y < m_colorPerlinSize.y; ++y) {
        m_perlinForColor.SetPixel(x, y, new Color(
          m_perlinForHue[x, y],
          m_perlinForSat[x, y],
          m_perlinForVal[x, y]
        ));
      }
    }
    m_perlinForColor.Apply();

    // Only the packed texture is needed from here on, so the grids are released.
    m_perlinForHue = null;
    m_perlinForSat = null;
    m_perlinForVal = null;

    // Snow starts at the top limit in a Spring state, so Update sees no Autumn-to-Winter or
    // Winter-to-Spring change on its first frame.
    m_lastSeason = Season.Spring;
    m_snowLine = HighestSnowLine;
    m_targetSnowline = HighestSnowLine;

    // Kept hidden until MangleMesh has assigned the prepared geometry.
    GetComponent<Renderer>().enabled = false;

    generated = false;
    if (!AnimateMangling) {
      StartCoroutine(MangleMesh());
    }
  }

  float[,] m_perlinForHue;
  float[,] m_perlinForSat;
  float[,] m_perlinForVal;
  public Texture2D m_perlinForColor;
  private static Vector3 m_colorPerlinSize = new Vector2(256, 256);

  /// <summary>
  /// The static save holds geometry and colour noise and is written once after generation.
  /// Serialize covers the values that change during play. Each save starts with its version
  /// constant, which the readers read and discard.
  /// </summary>
  const string saveFileStatic = "grmbusosdl.sav";
  const uint saveVersionStatic = 1U;
  const uint saveVersionDynamic = 1U;

  public void SaveStatic() {
    SaveGame.WriteToFile(saveFileStatic, SerializeStatic);
  }

  public void Serialize(BinaryWriter writer) {
    // Field order here must match Deserialize exactly: version, playtime, season as int, snow
    // line, target, accumulation.
    writer.Write(saveVersionDynamic);
    writer.Write(TotalPlaytime);
    writer.Write((int)m_lastSeason);
    writer.Write(m_snowLine);
    writer.Write(m_targetSnowline);
    writer.Write(m_snowAccum);
  }

  public void Deserialize(BinaryReader reader) {
    // The version word is consumed but not compared.
    reader.ReadUInt32();
    TotalPlaytime = reader.ReadSingle();
    m_lastSeason = (Season)reader.ReadInt32();
    m_snowLine = reader.ReadSingle();
    m_targetSnowline = reader.ReadSingle();
    m_snowAccum = reader.ReadSingle();
  }

  public void Load() {
    SaveGame.ReadFromFile(saveFileStatic, DeserializeStatic);
  }

  void SerializeStatic(BinaryWriter writer) {
    // Order must match DeserializeStatic field for field.
    writer.Write(saveVersionStatic);
    writer.Write(m_originalBoundsCenter);
    writer.Write(m_originalBoundsSize);
    writer.Write(m_meshVerts);
    writer.Write(m_meshTriangles);
    writer.Write(m_meshNormals);
    writer.Write(m_meshUV);
    writer.Write(m_meshUV2);
    writer.Write(m_meshColors);
    writer.WriteTexture2D(m_perlinForColor);
  }

  void DeserializeStatic(BinaryReader reader) {
    reader.ReadUInt32();
    m_originalBoundsCenter = reader.ReadVector3();
    m_originalBoundsSize = reader.ReadVector3();
    m_meshVerts = reader.ReadVector3Array();
    m_meshTriangles = reader.ReadIntArray();
    m_meshNormals = reader.ReadVector3Array();
    m_meshUV = reader.ReadVector2Array();
    m_meshUV2 = reader.ReadVector2Array();
    m_meshColors = reader.ReadColorArray();
    // Any texture already present is destroyed before the loaded one replaces it.
    if (m_perlinForColor) {
      Destroy(m_perlinForColor);
    }
    m_perlinForColor = reader.ReadTexture2D(m_colorPerlinSize);
    OnDeserialized();
  }

  void OnDeserialized() {
    Mesh mesh;

    // If any mesh array could not be read, the save is deleted and loading restarts; generated
    // stays false, so Update stays idle.
    if (m_meshVerts == null || m_meshTriangles == null || m_meshNormals == null || m_meshColors == null || m_meshUV == null || m_meshUV2 == null) {
      SaveGame.Delete();
      LoadingScreen.instance.Restart();
      return;
    }

    mesh = new Mesh();
    mesh.vertices = m_meshVerts;
    mesh.triangles = m_meshTriangles;
    mesh.normals = m_meshNormals;
    mesh.colors = m_meshColors;
    mesh.uv = m_meshUV;
    mesh.uv2 = m_meshUV2;
    m_originalBounds = new Bounds(m_originalBoundsCenter, m_originalBoundsSize);

    MountainTop.mesh = mesh;
    GetComponent<MeshCollider>().sharedMesh = mesh;

    // A stored heightmap is used if one loads; otherwise a new one is rendered from the rebuilt
    // mesh.
    HeightmapCamera.LoadMap();
    if (HeightmapCamera.image == null) {
      RenderHeightmap();
    }
    else {
      MaterialProperties.SetMaterialTexture(MountainRenderer, MaterialProperties.Heightmap, heightmap);
    }
    // A restored mountain shows its colours fully at once, with no reveal sweep.
    MaterialProperties.SetMaterialFloat(MountainRenderer, MaterialProperties.MountainColorReveal, 1.0f);

    // This branch builds the colour texture from the three separate grids only when the texture is
    // missing and all three grids are present.
    if (m_perlinForColor == null && m_perlinForHue != null && m_perlinForSat != null && m_perlinForVal != null) {
      print("Generating perlin texture from legacy save data...");
      m_perlinForColor = new Texture2D((int)m_colorPerlinSize.x, (int)m_colorPerlinSize.y);
      for (int x = 0; x < m_colorPerlinSize.x; ++x) {
        for (int y = 0; y < m_colorPerlinSize.y; ++y) {
          m_perlinForColor.SetPixel(x, y, new Color(
            m_perlinForHue[x, y],
            m_perlinForSat[x, y],
            m_perlinForVal[x, y]
          ));
        }
      }
      m_perlinForColor.Apply();
    }

    m_perlinForHue = null;
    m_perlinForSat = null;
    m_perlinForVal = null;

    // Enables Update's play-time, snow and material logic.
    generated = true;
  }

  public float snowLine {
    get {
      return m_snowLine;
    }
  }

  public float snowAccum {
    get {
      return m_snowAccum;
    }
  }

  private Season m_lastSeason;
  private float m_snowLine;
  public float m_targetSnowline;
  private float m_snowAccum;
  /// <summary>
  /// Used by getWeight to scale distances.
  /// </summary>
  private float sqrt2 = Mathf.Sqrt(2.0f);

  public float TotalPlaytime;
  [SerializeField]
  private float IdlePlaytime;

  void ChooseNewSnowline() {
    // The int overload of Random.Range excludes its maximum, so with the defaults the target falls
    // in 450..499.
    m_targetSnowline = UnityEngine.Random.Range(LowestSnowLine, HighestSnowLine);
  }

  void Update() {
    if (!generated) return;
    float prevPlaytime = TotalPlaytime;
    // Unscaled time counts real seconds. For example, going from 3599.9 s to 3600.01 s moves the
    // whole hours from 0 to 1, so HourAlive rises once.
    TotalPlaytime += Time.unscaledDeltaTime;
    float prevHoursPlaytime = prevPlaytime / 3600;
    float hoursPlaytime = TotalPlaytime / 3600;
    if ((int)hoursPlaytime > (int)prevHoursPlaytime) {
      SaveGame.IncrementStat(AchievementStat.HourAlive);
    }
    Thoughts.Evolve(prevHoursPlaytime, hoursPlaytime);

    // Idle time only grows while no menu is open; the MinuteIdle stat rises each time the whole
    // minute count goes up.
    if (!MenuController.IsOpen) {
      float prevIdlePlaytime = IdlePlaytime;
      IdlePlaytime += Time.unscaledDeltaTime;
      int prevMinutesIdle = (int)(prevIdlePlaytime / 60);
      int minutesIdle = (int)(IdlePlaytime / 60);
      if (minutesIdle > prevMinutesIdle) {
        SaveGame.IncrementStat(AchievementStat.MinuteIdle);
      }
    }

    // At Music.timeScale 1, snow builds from 0 to full cover in 40 s and melts away in 10 s; both
    // are clamped to 0..1.
    if (Weather.instance.isSnowing) {
      m_snowAccum = Mathf.Clamp(m_snowAccum + 0.025f * Time.deltaTime * Music.timeScale, 0.0f, 1.0f);
    }
    else {
      m_snowAccum = Mathf.Clamp(m_snowAccum - 0.1f * Time.deltaTime * Music.timeScale, 0.0f, 1.0f);
    }

    // Every season moves the line toward the target at 10 units per second. Entering Spring from
    // Winter resets the target to the top, and entering Winter from Autumn picks a new random
    // target.
    switch (Seasons.instance.current) {
      case Season.Spring:
        if (m_lastSeason == Season.Winter) {
          m_targetSnowline = HighestSnowLine;
        }
        m_snowLine = Mathf.MoveTowards(m_snowLine, m_targetSnowline, 10.0f * Time.deltaTime);
        break;

      case Season.Autumn:
        m_snowLine = Mathf.MoveTowards(m_snowLine, m_targetSnowline, 10.0f * Time.deltaTime);
        break;

      case Season.Winter:

        if (m_lastSeason == Season.Autumn) {
          ChooseNewSnowline();
        }

        // In Winter the line only drops while it is snowing, but it climbs back whenever it is
        // below the target.
        if (Weather.instance.isSnowing && m_snowLine > m_targetSnowline) {
          m_snowLine = Mathf.MoveTowards(m_snowLine, m_targetSnowline, 10.0f * Time.deltaTime);
        }
        else if (m_snowLine < m_targetSnowline) {
          m_snowLine = Mathf.MoveTowards(m_snowLine, m_targetSnowline, 10.0f * Time.deltaTime);
        }
        break;

      case Season.Summer:
        m_snowLine = Mathf.MoveTowards(m_snowLine, m_targetSnowline, 10.0f * Time.deltaTime);
        break;
    }
    // Recorded after the switch, so each season change is seen on exactly one frame.
    m_lastSeason = Seasons.instance.current;

    SetSnowLineProperty(m_snowLine);
    MaterialProperties.SetMaterialFloat(MountainRenderer, MaterialProperties.SnowClip, m_snowAccum);

  }

  private Color samplePerlin(Vector3 location, Bounds bound) {
    // Only x and z are used: the location is placed within the given bounds and clamped to 0..1,
    // so points outside the bounds read the texture edge.
    float x = Mathf.Clamp01(CoolStuff.Map(location.x, bound.min.x, bound.max.x, 0, 1));
    float y = Mathf.Clamp01(CoolStuff.Map(location.z, bound.min.z, bound.max.z, 0, 1));
    return (m_perlinForColor.GetPixelBilinear(x, y));
  }

  public float getHueVariation(Vector3 location) {
    /* Find normalized height so we can use it to evaluate the curves */
    float height = location.y;
    float normalizedHeight = CoolStuff.Map(height, m_originalBounds.min.y, m_originalBounds.max.y, 0, 1);

    /*
      Hue can be between 0 and 360, so we find the highest value it
      can ever change from base, and that's the global variation
    */
    float hueVariation = HueVariation.Evaluate(normalizedHeight);

    /* The local variation for hue comes from our pre-generated perlin noise texture */
    float pVal = samplePerlin(location, bounds).r;
    // The eased noise value and the raw one are mixed by the contrast curve; a contrast of 1 uses
    // only the eased value, and 0 uses only the raw one.
    float expoPerlinVal = Easing.Expo.easeInOut(pVal, 0, 1, 1);

    /* Use something to get global + local contrast */
    float contrast = HueContrast.Evaluate(normalizedHeight);
    float final = expoPerlinVal * contrast + pVal * (1 - contrast);

    /* At this point the variable final is between 0 and 1, so let's normalize it to [-huveVariation, hueVariation] */
    float normalizedFinal = -hueVariation + hueVariation * 2 * final;
    // For example, with a variation of 20 and a final of 0.75 the result is -20 + 40 * 0.75 = 10
    // degrees; the caller divides by 360.
    return normalizedFinal;
  }

  public float getSatVariation(Vector3 location) {
    /* Find normalized height so we can use it to evaluate the curves */
    float height = location.y;
    float normalizedHeight = CoolStuff.Map(height, m_originalBounds.min.y, m_originalBounds.max.y, 0, 1);

    /* The highest value saturation can ever change from base is the global variation */
    float satVariation = SaturationVartiation.Evaluate(normalizedHeight);

    /* The local variation for saturation comes from our pre-generated perlin noise texture */
    float pVal = samplePerlin(location, bounds).g;
    float expoPerlinVal = Easing.Expo.easeInOut(pVal, 0, 1, 1);

    /* Use something to get global + local contrast */
    float contrast = SaturationContrast.Evaluate(normalizedHeight);
    // With a variation of 0.1 and a final of 0.25 the result is -0.1 + 0.2 * 0.25 = -0.05.
    float final = expoPerlinVal * contrast + pVal * (1 - contrast);

    /* At this point the variable final is between 0 and 1, so let's normalize it to [-satVariation, satVariation] */
    float normalizedFinal = -satVariation + satVariation * 2 * final;
    return normalizedFinal;
  }

  /// <summary>
  /// Same blend as getSatVariation but returns the 0..1 mix before scaling by the saturation curve.
  /// </summary>
  public float getSatNoise(Vector3 location) {
    /* Find normalized height so we can use it to evaluate the curves */
    float height = location.y;
    float normalizedHeight = CoolStuff.Map(height, m_originalBounds.min.y, m_originalBounds.max.y, 0, 1);

    /* The local variation for saturation comes from our pre-generated perlin noise texture */
    float pVal = samplePerlin(location, bounds).g;
    float expoPerlinVal = Easing.Expo.easeInOut(pVal, 0, 1, 1);

    /* Use something to get global + local contrast */
    float contrast = SaturationContrast.Evaluate(normalizedHeight);
    float final = expoPerlinVal * contrast + pVal * (1 - contrast);

    return final;
  }

  public float getValVariation(Vector3 location) {
    /* Find normalized height so we can use it to evaluate the curves */
    float height = location.y;
    float normalizedHeight = CoolStuff.Map(height, m_originalBounds.min.y, m_originalBounds.max.y, 0, 1);

    /* The highest value the brightness can ever change from base is the global variation */
    float valVariation = ValueVariation.Evaluate(normalizedHeight);

    /* The local variation for value comes from our pre-generated perlin noise texture */
    float pVal = samplePerlin(location, bounds).b;
    float expoPerlinVal = Easing.Expo.easeInOut(pVal, 0, 1, 1);

    /* Use something to get global + local contrast */
    float contrast = ValueContrast.Evaluate(normalizedHeight);
    float final = expoPerlinVal * contrast + pVal * (1 - contrast);

    // Unlike hue and saturation, this is not centred on zero: the range is 0..valVariation, so
    // with 0.2 and a final of 0.5 it adds 0.1.
    float normalizedFinal = valVariation * final;
    return normalizedFinal;
  }

  private float getWeight(float vx, float vy, int hx, int hy) {
    // Euclidean distance from (vx,vy) to the integer point (hx,hy), divided by √2 so that one
    // diagonal unit step yields 1.
    return Mathf.Sqrt((vx - hx) * (vx - hx) + (vy - hy) * (vy - hy)) / sqrt2;
  }

  IEnumerator MangleMesh() {

    Mesh mesh = MountainTop.mesh;

    // Prep is only started when it has no vertices yet, so work that has already begun is reused.
    if (MountainMeshPrep.vertices == null) {
      MountainMeshPrep.Begin(mesh, PerlinBlendFirst, PerlinBlendNormals);
    }

    Texture2D topHeights = Resources.Load<Texture2D>("Mountain/" + MountainTopHeights);
    Texture2D bottomHeights = Resources.Load<Texture2D>("Mountain/" + MountainBottomHeights);

    while (!MountainMeshPrep.complete) {
      yield return null;
    }

    // Each prepared array moves into the mesh and its static field is cleared, so the prep data is
    // not held twice.
    mesh.vertices = MountainMeshPrep.vertices;
    MountainMeshPrep.vertices = null;
    mesh.triangles = MountainMeshPrep.triangles;
    MountainMeshPrep.triangles = null;
    mesh.uv = MountainMeshPrep.uv;
    MountainMeshPrep.uv = null;
    mesh.uv2 = MountainMeshPrep.uv2;
    MountainMeshPrep.uv2 = null;

    // Every vertex starts as neutral grey with full alpha, so the colour channels hold zero
    // offsets until the reveal sweep writes them.
    Color[] colors = new Color[mesh.vertices.Length];

    for (int i = 0; i < colors.Length; ++i) {
      colors[i] = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    }

    mesh.RecalculateNormals();
    MountainMeshPrep.normals = null;

    GetComponent<Renderer>().enabled = true;

    if (AnimateMangling) {

      // The crunch starts with every vertex at the origin, because a new Vector3 array is all
      // zeros. A plane then sweeps down 15 units per frame: vertices in the band between prevY and
      // y take their real positions, and those below y sit at (0, y, 0).
      Vector3[] originalVerts = mesh.vertices;
      Vector3[] crunchedVerts = new Vector3[originalVerts.Length];
      mesh.vertices = crunchedVerts;
      yield return null;

      /* Crunch the mesh */
      float prevY = bounds.max.y + 15;
      float y = bounds.max.y;
      while (y >= bounds.min.y - 15) {
        for (int i = 0; i < originalVerts.Length; ++i) {
          float vertY = originalVerts[i].y;
          if (vertY <= prevY && vertY >= y) {
            crunchedVerts[i] = originalVerts[i];
          }
          else if (vertY < y) {
            crunchedVerts[i] = Vector3.up * y;
          }
        }
        prevY = y;
        mesh.vertices = crunchedVerts;
        yield return null;
        y -= 15.0f;
      }
    }

    // Unity runs a coroutine up to its first yield inside StartCoroutine, so m_bProcessing is
    // already true when the wait below begins.
    StartCoroutine(applyPerlin(mesh, 4, 4, 0.5f, PerlinBlendSecond));

    while (m_bProcessing) {
      yield return null;
    }

    print("Recalculating normals");
    yield return null;
    // Normals are recalculated again because applyPerlin moved the vertices.
    mesh.RecalculateNormals();
    yield return null;
    print("Normal calculation complete");
    yield return null;

    print("Rendering heightmap");
    RenderHeightmap();
    yield return null;
    print("Heightmap renderered");
    MaterialProperties.SetMaterialTexture(MountainRenderer, MaterialProperties.Heightmap, heightmap);

    /* Reveal mesh colors, so it looks like it's compressing */
    print("Revealing mesh colors");
    // A second downward sweep gives colours to the vertices between lastY and curY. The sweep runs
    // from the top of the current bounds to 10 units below the bottom as reveal goes from 0 to 1.
    Vector3[] verts = mesh.vertices;
    bool[] proc = new bool[verts.Length];
    float reveal = 0.0f;
    float lastY = bounds.max.y + 15;

    while (reveal < 1.0f) {
      float curY = CoolStuff.Map(reveal, 0, 1, bounds.max.y, bounds.min.y - 10);
      for (int i = 0; i < verts.Length; ++i) {
        float vertY = verts[i].y;
        if (proc[i] == false && vertY <= lastY && vertY >= curY) {

          float normalizedHeight = CoolStuff.Map(vertY, m_originalBounds.min.y, m_originalBounds.max.y, 0, 1);
          if (normalizedHeight > 1.0f) {
            print("Norm height was high: " + normalizedHeight);
          }

          // The hue offset, converted from degrees to a fraction, goes into r; saturation goes
          // into g and value into b, each around a neutral 0.5.
          Color color = new Color(0.5f, 0.5f, 0.5f, 1.0f);

          if (HueVariationEnabled) {
            color.r += getHueVariation(verts[i]) / 360.0f;
          }

          if (SaturationVartiationEnabled) {
            color.g += getSatVariation(verts[i]);
          }

          if (ValueVariationEnabled) {
            color.b += getValVariation(verts[i]);
          }

          // For vertices above zero, height is taken as a fraction of the original top and
          // compared with topHeights at the vertex's x and z. Where the map is higher, alpha
          // becomes (1 - gap)^4; a gap of 0.2 gives about 0.41.
          if (verts[i].y > 0) {
            float top = originalBounds.max.y;
            float height = verts[i].y / top;
            float u = CoolStuff.Map(verts[i].x, bounds.min.x, bounds.max.x, 0, 1);
            float v = CoolStuff.Map(verts[i].z, bounds.min.z, bounds.max.z, 0, 1);
            float mapHeight = topHeights.GetPixelBilinear(u, v).grayscale;
            float gap = mapHeight - height;
            if (gap > 0) {
              color.a = Mathf.Pow(1 - gap, 4);
            }
          }
          else {
            // Below zero, depth is also divided by the original top and compared with
            // bottomHeights in the same way.
            float top = originalBounds.max.y;
            float depth = -verts[i].y / top;
            float u = CoolStuff.Map(verts[i].x, bounds.min.x, bounds.max.x, 0, 1);
            float v = CoolStuff.Map(verts[i].z, bounds.min.z, bounds.max.z, 0, 1);
            float mapDepth = bottomHeights.GetPixelBilinear(u, v).grayscale;
            float gap = mapDepth - depth;
            if (gap > 0) {
              color.a = Mathf.Pow(1 - gap, 4);
            }
          }

          colors[i] = color;
        }
      }
      lastY = curY;
      // The reveal advances 0.5 per scaled second of frame time, about 2 s in all when animated.
      reveal += Time.deltaTime * 0.5f;
      // Without animation the loop never yields, so deltaTime stays the same for every pass. At
      // 0.02 s per frame it runs 100 passes in one frame.
      if (AnimateMangling) {
        mesh.colors = colors;
        MaterialProperties.SetMaterialFloat(MountainRenderer, MaterialProperties.MountainColorReveal, reveal);
        yield return null;
      }

    }

    // The loop can overshoot 1, so the final value is set exactly.
    mesh.colors = colors;
    reveal = 1.0f;
    MaterialProperties.SetMaterialFloat(MountainRenderer, MaterialProperties.MountainColorReveal, reveal);

    // Cached here so SaveStatic below has the finished geometry to write.
    m_meshVerts = verts;
    m_meshTriangles = mesh.triangles;
    m_meshNormals = mesh.normals;
    m_meshColors = colors;
    m_meshUV = mesh.uv;
    m_meshUV2 = mesh.uv2;

    print("Apply mesh to mesh collider...");
    yield return null;
    // The collider gets the mesh only after geometry and colours are final.
    GetComponent<MeshCollider>().sharedMesh = mesh;
    yield return null;
    print("Mesh applied");

    Resources.UnloadAsset(topHeights);
    Resources.UnloadAsset(bottomHeights);

    // Flora placement and the static save come after the arrays are cached; generated is set last,
    // so Update starts after all of it.
    FloraManager.Populate(AnimateMangling);
    Quality.SetQualityFromDevice();
    SaveStatic();

    generated = true;
  }

  private void RenderHeightmap() {
    Vector3 pos = HeightmapCamera.transform.position;
    // The camera is raised to the mesh's top, and its far clip is set to that same height.
    pos.y = bounds.max.y;
    HeightmapCamera.transform.position = pos;
    HeightmapCamera.GetComponent<Camera>().farClipPlane = pos.y;

    Material mountainMat = MountainRenderer.sharedMaterial;
    // The mountain renders with the heightmap material during capture, and MountainMaxHeight is
    // set after the swap. The callback puts the original material back and clears the camera's
    // target texture.
    MountainRenderer.sharedMaterial = HeightMapMaterial;

    MaterialProperties.SetMaterialFloat(MountainRenderer, MaterialProperties.MountainMaxHeight, pos.y);

    HeightmapCamera.CaptureMap(() => {
      MountainRenderer.sharedMaterial = mountainMat;
      HeightmapCamera.GetComponent<Camera>().targetTexture = null;
    });
  }

  /// <summary>
  /// True while applyPerlin runs; MangleMesh polls it to know when displacement is done.
  /// </summary>
  bool m_bProcessing = false;

  /* Applies perlin noise onto mesh affecting the y values relative to their height */
  IEnumerator applyPerlin(Mesh mesh, int perlinOctaves, int perlinFrequency, float perlinAmplitude, AnimationCurve perlinCurve) {

    m_bProcessing = true;

    print("applyPerlin...");

    // Works on a copy of the vertices. proc marks each vertex done, so bands that share an edge
    // never move it twice.
    Vector3[] verts = mesh.vertices;
    bool[] proc = new bool[verts.Length];

    Bounds bounds = mesh.bounds;
    Bounds newBounds = mesh.bounds;

    Vector2 perlinSize = new Vector2(512, 512);
    float[,] perlin = new float[(int)perlinSize.x, (int)perlinSize.y];

    // When useTerrainPerlin is false, its initial value, no grid is generated and each vertex
    // calls getPerlin instead.
    if (useTerrainPerlin) {
      print("Generating perlin for applyPerlin...");
      yield return null;
      perlin = CoolStuff.generatePerlin(perlin, perlinSize, perlinOctaves, perlinFrequency, perlinAmplitude, TerrainToolkit.dummyGeneratorProgress);
      yield return null;
      print("Finished generating perlin");
    }

    // A random offset shifts the getPerlin lookup so that each run gets a different pattern.
    int perlinOffset = UnityEngine.Random.Range(-100000, 100000);

    float lastY = bounds.max.y + 10;
    float y = bounds.max.y;

    while (y >= bounds.min.y - 10) {
      for (int i = 0; i < verts.Length; ++i) {
        Vector3 v = verts[i];
        if (proc[i] == false && v.y <= lastY && v.y >= y) {

          // x and z map across the mesh bounds onto the 512x512 grid indices 0..511.
          int x = (int)CoolStuff.Map(v.x, bounds.min.x, bounds.max.x, 0, perlinSize.x - 1);
          int z = (int)CoolStuff.Map(v.z, bounds.min.z, bounds.max.z, 0, perlinSize.y - 1);
          float pVal = useTerrainPerlin ? perlin[x, z] : 0.6f * CoolStuff.getPerlin(x + perlinOffset, z + perlinOffset, perlinOctaves, perlinFrequency, perlinAmplitude);

          float curY = v.y;
          // Noise sets a target height as a fraction of the original top for raised vertices, or
          // of the original bottom for lowered ones. The curve at the vertex's normalised height
          // blends toward it. With top 100, y 50, pVal 0.4 and a curve of 0.25, the result is 40 *
          // 0.25 + 50 * 0.75 = 47.5.
          float diffY = v.y > 0 ? pVal * m_originalBounds.max.y : pVal * m_originalBounds.min.y;
          float normalizedHeight = v.y >= 0 ? CoolStuff.Map(v.y, 0, m_originalBounds.max.y, 0, 1) : CoolStuff.Map(v.y, 0, m_originalBounds.min.y, 0, 1);
          float curveFactor = perlinCurve.Evaluate(normalizedHeight);
          float transformedY = diffY * curveFactor + curY * (1 - curveFactor);
          verts[i].y = transformedY;

          // newBounds only grows, and it becomes the mesh bounds at the end, so the bounds
          // property reflects the displaced extents.
          newBounds.Encapsulate(verts[i]);
          proc[i] = true;
        }
      }

      lastY = y;

      // When animating, each 10-unit band is shown with fresh normals on its own frame.
      if (AnimateMangling) {
        mesh.vertices = verts;
        mesh.RecalculateNormals();
        yield return null;
      }
      y -= 10;
    }

    print("Applying final verts and bounds...");
    yield return null;

    mesh.vertices = verts;
    mesh.RecalculateNormals();
    mesh.bounds = newBounds;
    yield return null;

    print("Changes applied.");
    // Cleared last, after the final vertices and bounds are applied, so MangleMesh resumes with
    // the displaced mesh.
    m_bProcessing = false;
  }

  /// <summary>
  /// Chooses between a grid generated up front and per-vertex getPerlin calls in applyPerlin.
  /// </summary>
  private bool useTerrainPerlin = false;
}
