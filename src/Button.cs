using System;
using UnityEngine;

/// <summary>
/// A menu button, pressed by a click (OnMouseUp) or by the controller through its item. The up,
/// down, left and right links are its item's.
/// </summary>
public class Button : MonoBehaviour
{
	public Action<Button> OnPress;
	public Font font;

	public InterfaceItem item { get; private set; }

	public InterfaceItem up { set { item.up = value; } }
	public InterfaceItem down { set { item.down = value; } }
	public InterfaceItem left { set { item.left = value; } }
	public InterfaceItem right { set { item.right = value; } }

	protected virtual void Awake()
	{
		item = new InterfaceItem(this);
	}

	public virtual void Pressed()
	{
		if (OnPress != null)
		{
			OnPress(this);
		}
	}

	/// <summary>
	/// A disabled button is hidden, so a click does not reach it.
	/// </summary>
	void OnMouseUp()
	{
		if (enabled)
		{
			Pressed();
		}
	}
}
