/*
 * Sends an object in a straight line at a fixed speed toward a target, while the scale of its
 * child mesh pulses and the mesh spins each frame.
 */
using UnityEngine;

public class DeathPlanet : MonoBehaviour
{
	public float RateOfTravel = 100.0f;
	public Vector3 Rotation = Vector3.one;
	public Vector3 PulseAmount = Vector3.one;
	public string ExtinctionMessage = "You have been consumed by a sun.";

	private Transform m_transform;
	public Vector3 target { get; set; }
	public Vector3 position { get { if (!m_transform) { m_transform = transform; } return m_transform.position; }}
	private Vector3 m_velocity;
	public Vector3 velocity { get {return m_velocity;} set { m_velocity = value; }}

	private Transform m_meshTransform;
	private Vector3 m_baseScale;
	private float m_pulseAnim;

	/// <summary>
	/// The target must be set before Start, because the direction and velocity are computed only
	/// once here. If the target equals the start position, Normalize yields zero and the object
	/// stays put.
	/// </summary>
	void Start ()
	{
		m_transform = transform;
		Vector3 n = target - m_transform.position;
		n.Normalize();
		m_velocity = n * RateOfTravel;
		// Aims the object at a point behind itself, so its forward axis points away from the
		// target.
		m_transform.LookAt(m_transform.position - n);

		m_meshTransform = GetComponentInChildren<MeshRenderer>().transform;
		m_baseScale = m_meshTransform.localScale;
	}
	
	void Update ()
	{
		var start = m_transform.position;
		var delta = m_velocity * Time.deltaTime;
		var end = start + delta;

		m_transform.position = end;

		// The phase advances 26 radians per second and wraps at PI, so Sin stays within 0..1
		// before it goes through Easing.Expo.easeIn. The mesh scale is the base scale times (1 +
		// PulseAmount * eased value), applied per axis.
		m_pulseAnim += Time.deltaTime * 26.0f;
		if (m_pulseAnim > Mathf.PI)
		{
			m_pulseAnim -= Mathf.PI;
		}
		var pulse = Vector3.one + PulseAmount * Easing.Expo.easeIn(Mathf.Sin(m_pulseAnim), 0.0f, 1.0f, 1.0f);
		m_meshTransform.localScale = new Vector3(m_baseScale.x * pulse.x, m_baseScale.y * pulse.y, m_baseScale.z * pulse.z);
		m_meshTransform.Rotate(Rotation * Time.deltaTime);
	}
}
