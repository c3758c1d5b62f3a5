/*
 * Start hands all three buttons to one HandleButton, which picks the action by comparing the
 * sender with each field. Start also links the buttons into an up/down chain for the controller.
 * Open copies the forcefield collider's state onto the toggle, and Update reads the key before
 * calling the base Update.
 */
using UnityEngine;

/// <summary>
/// The developers' panel, shown while SaveGame.DevMenu is on (BackQuote switches it): unlock all
/// plagues, begin an extinction, switch the forcefield. It queues DevsOnlyClosed when the close slide
/// ends.
/// </summary>
public class DevsOnly : SlidingPanel
{
	public Button UnlockPlaguesButton;
	public Button ExtinctionButton;
	public ButtonToggleOption ForcefieldToggle;

	public InterfaceItem firstItem
	{
		get { return UnlockPlaguesButton.item; }
	}

	public bool unlocked
	{
		get { return SaveGame.DevMenu; }
	}

	protected override IEvent closedEvent
	{
		get { return new DevsOnlyClosed(); }
	}

	protected override void Start()
	{
		base.Start();

		UnlockPlaguesButton.OnPress += HandleButton;
		ExtinctionButton.OnPress += HandleButton;
		ForcefieldToggle.OnPress += HandleButton;

		// Each link is set in both directions. The top button's up and the bottom one's down stay
		// null, so focus stops at the ends.
		UnlockPlaguesButton.down = ExtinctionButton.item;
		ExtinctionButton.up = UnlockPlaguesButton.item;
		ExtinctionButton.down = ForcefieldToggle.item;
		ForcefieldToggle.up = ExtinctionButton.item;
	}

	public override void Open()
	{
		base.Open();
		// The toggle shows the collider's real state. Because the toggle flips before OnPress, the
		// next press sets the opposite state.
		ForcefieldToggle.state = Forcefield.collision.enabled;
	}

	protected override void Update()
	{
		if (Input.GetKeyDown(KeyCode.BackQuote))
		{
			SaveGame.DevMenu = !SaveGame.DevMenu;
			EventManager.instance.QueueEvent(new DevsOnlyToggled());
		}

		base.Update();
	}

	private void HandleButton(Button btn)
	{
		if (btn == UnlockPlaguesButton)
		{
			foreach (Plague plague in Weather.instance.Plagues)
			{
				plague.unlocked = true;
			}
			// This is queued after the loop, so listeners see every plague already unlocked.
			EventManager.instance.QueueEvent(new SaecretsMenuUnlocked());
		}
		if (btn == ExtinctionButton)
		{
			SpaceDebrisManager.instance.BeginExtinction();
		}
		if (btn == ForcefieldToggle)
		{
			// The state was flipped before OnPress, so the collider receives the new value.
			Forcefield.collision.enabled = ForcefieldToggle.state;
		}
	}
}
