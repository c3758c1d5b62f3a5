using UnityEngine;

/// <summary>
/// One of the three top buttons. Disabled, it is hidden; visible is false while the application
/// has no focus; open gives it the look of its panel being open.
/// </summary>
public class ButtonMenu : Button
{
	public bool open;
	public bool visible = true;

	public Vector3 position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}
}
