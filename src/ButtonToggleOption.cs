/// <summary>
/// An on/off option. The state flips before OnPress, so handlers read the new state.
/// </summary>
public class ButtonToggleOption : Button
{
	public bool state;

	public override void Pressed()
	{
		state = !state;
		base.Pressed();
	}
}
