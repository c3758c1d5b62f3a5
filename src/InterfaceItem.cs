using UnityEngine;

/// <summary>
/// One place the controller's focus can rest: a Button with its links to the items above, below
/// and beside it (null where there is none).
/// </summary>
public class InterfaceItem
{
	public Button button;
	public bool focused;
	public InterfaceItem up;
	public InterfaceItem down;
	public InterfaceItem left;
	public InterfaceItem right;

	public InterfaceItem(Button button)
	{
		this.button = button;
	}

	/// <summary>
	/// Where the focus arrow points.
	/// </summary>
	public Vector3 pointAt
	{
		get { return button.transform.position; }
	}

	/// <summary>
	/// A controller press, the same as a click on the button.
	/// </summary>
	public void Pressed()
	{
		button.Pressed();
	}
}
