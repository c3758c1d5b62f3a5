using UnityEngine;

/// <summary>
/// While enabled, dragging with the mouse button held turns the camera about y.
/// </summary>
public class TouchInput : MonoBehaviour
{
	public static TouchInput instance { get; private set; }

	public float DegreesPerUnit = 5f;

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		if (Input.GetMouseButton(0) && !CameraControl.instance.overriden)
		{
			CameraControl.instance.transform.Rotate(0f, Input.GetAxis("mouse x") * DegreesPerUnit, 0f);
		}
	}
}
