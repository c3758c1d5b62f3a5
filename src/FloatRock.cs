/*
 * Grows the first child renderer's transform from zero to its authored scale with an eased lerp,
 * and spins it about a random axis each frame.
 */
using UnityEngine;

public class FloatRock : MonoBehaviour {
	
	public float SpinSpeedMin = 8;
	public float SpinSpeedMax = 12;

	public Vector3 scale;
	Vector3 spin;


	Renderer m_renderer;
	Transform m_rockTransform;

	Lerper m_scaleLerp = new Lerper(EasingType.ExpoEaseOut);

	void Start () {
		m_scaleLerp.Begin(0, 1, 1);
		
		m_renderer = GetComponentInChildren<Renderer>();
		m_rockTransform = m_renderer.transform;
		scale = m_rockTransform.localScale;

		// Zeroed only after the authored scale is saved, so growth starts from nothing.
		m_rockTransform.localScale = Vector3.zero;

		// Random axis times a speed between the two limits, in degrees per second.
		spin = UnityEngine.Random.onUnitSphere * Random.Range(SpinSpeedMin, SpinSpeedMax);

	}

	void Update () {
		if (!m_scaleLerp.done){
			m_scaleLerp.Update();
			m_rockTransform.localScale = scale * m_scaleLerp.value;
		}

		if (spin != Vector3.zero){
			m_rockTransform.Rotate(spin * Time.deltaTime);
		}
	}
}
