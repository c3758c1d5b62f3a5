// Stands in for the InControl controller-input package: one device that the host attaches and presses.
using UnityEngine;

namespace InControl
{
	public static class InputManager
	{
		public static InputDevice ActiveDevice { get; private set; } = InputDevice.Null;

		public static void AttachDevice(InputDevice device)
		{
			ActiveDevice = device;
		}
	}

	/// <summary>
	/// WasPressed is true during the one frame after Press().
	/// </summary>
	public class InputControl
	{
		int m_pressedFrame = -1;

		public bool WasPressed { get { return Time.frameCount == m_pressedFrame; } }

		public void Press()
		{
			m_pressedFrame = Time.frameCount + 1;
		}
	}

	public class TwoAxisInputControl
	{
		public Vector2 Value;
		public InputControl Up = new InputControl();
		public InputControl Down = new InputControl();
		public InputControl Left = new InputControl();
		public InputControl Right = new InputControl();
	}

	public class InputDevice
	{
		public static readonly InputDevice Null = new InputDevice();

		public TwoAxisInputControl LeftStick = new TwoAxisInputControl();
		public TwoAxisInputControl RightStick = new TwoAxisInputControl();
		public TwoAxisInputControl Direction = new TwoAxisInputControl();
		public InputControl Menu = new InputControl();
		public InputControl Action1 = new InputControl();
		public InputControl Action2 = new InputControl();

		public bool MenuWasPressed { get { return Menu.WasPressed; } }

		/// <summary>
		/// The control the host presses by name (Menu, Action1, Action2, Up, Down, Left, Right), or null.
		/// </summary>
		public InputControl GetControl(string name)
		{
			switch (name)
			{
				case "Menu": return Menu;
				case "Action1": return Action1;
				case "Action2": return Action2;
				case "Up": return Direction.Up;
				case "Down": return Direction.Down;
				case "Left": return Direction.Left;
				case "Right": return Direction.Right;
			}
			return null;
		}
	}
}
