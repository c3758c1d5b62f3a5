// Stands in for the Time of Day sky package's TOD_Sky: a plain holder, the sky is not rendered.
using UnityEngine;

public class TOD_Sky : MonoBehaviour
{
	public class CycleParameters
	{
		public float Hour;
	}

	public class AtmosphereParameters
	{
		public float Fogginess;
	}

	public class SkyComponents
	{
		public Renderer AtmosphereRenderer;
	}

	public CycleParameters Cycle = new CycleParameters();
	public AtmosphereParameters Atmosphere = new AtmosphereParameters();
	public SkyComponents Components = new SkyComponents();
}
