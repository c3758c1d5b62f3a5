using UnityEngine;

/// <summary>
/// Shader property ids and helpers. SetMaterialFloat and SetMaterialTexture write the renderer's
/// own material, the one on it at the time of the call.
/// </summary>
public static class MaterialProperties
{
	public static readonly int SnowLine = Shader.PropertyToID("_SnowLine");
	public static readonly int SnowClip = Shader.PropertyToID("_SnowClip");
	public static readonly int MountainColorReveal = Shader.PropertyToID("_MountainColorReveal");
	public static readonly int Heightmap = Shader.PropertyToID("_Heightmap");
	public static readonly int MountainMaxHeight = Shader.PropertyToID("_MountainMaxHeight");
	public static readonly int RainbowFade = Shader.PropertyToID("_RainbowFade");
	public static readonly int AlphaClip = Shader.PropertyToID("_AlphaClip");
	public static readonly int Hue = Shader.PropertyToID("_Hue");
	public static readonly int Saturation = Shader.PropertyToID("_Saturation");
	public static readonly int Value = Shader.PropertyToID("_Value");
	public static readonly int BlockStars = Shader.PropertyToID("_BlockStars");
	private static readonly int SnowColor = Shader.PropertyToID("_SnowColor");
	private static readonly int WindVelocity = Shader.PropertyToID("_WindVelocity");

	public static void SetMaterialFloat(Renderer renderer, int id, float value)
	{
		renderer.material.SetFloat(id, value);
	}

	public static void SetMaterialTexture(Renderer renderer, int id, Texture value)
	{
		renderer.material.SetTexture(id, value);
	}

	/// <summary>
	/// Gives every renderer under model, through a property block, the hue, saturation and value
	/// variation of a rock, tree or plant.
	/// </summary>
	public static void SetColorVariation(Component model, float hue, float sat, float val)
	{
		var properties = new MaterialPropertyBlock();
		properties.SetFloat(Hue, hue);
		properties.SetFloat(Saturation, sat);
		properties.SetFloat(Value, val);
		foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>())
		{
			renderer.SetPropertyBlock(properties);
		}
	}

	public static void SetSnowColor(Color color)
	{
		Shader.SetGlobalColor(SnowColor, color);
	}

	public static void SetWindVelocity(Vector3 velocity)
	{
		Shader.SetGlobalVector(WindVelocity, velocity);
	}
}
