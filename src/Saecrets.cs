using System;
using UnityEngine;

/// <summary>
/// The secret panel: a toggle per unlocked plague, which begins or ends it. It queues SaecretsClosed
/// when the close slide ends.
/// </summary>
public class Saecrets : SlidingPanel
{
	/// <summary>
	/// One per Weather.instance.Plagues, in the same order; those of locked plagues are hidden.
	/// </summary>
	public ButtonToggleOption[] PlagueToggles;

	public InterfaceItem firstItem { get; private set; }

	public bool unlocked
	{
		get { return Array.Exists(Weather.instance.Plagues, (plague) => plague.unlocked); }
	}

	protected override IEvent closedEvent
	{
		get { return new SaecretsClosed(); }
	}

	protected override void Start()
	{
		base.Start();
		foreach (ButtonToggleOption toggle in PlagueToggles)
		{
			toggle.OnPress += HandleToggle;
		}
	}

	/// <summary>
	/// Lists the unlocked plagues' toggles top to bottom, each showing whether its plague is on.
	/// </summary>
	public override void Open()
	{
		base.Open();
		firstItem = null;
		InterfaceItem last = null;
		for (int i = 0; i < PlagueToggles.Length; i++)
		{
			Plague plague = Weather.instance.Plagues[i];
			ButtonToggleOption toggle = PlagueToggles[i];
			toggle.gameObject.SetActive(plague.unlocked);
			if (!plague.unlocked)
			{
				continue;
			}
			toggle.state = plague.isActive;
			toggle.up = last;
			if (last == null)
			{
				firstItem = toggle.item;
			}
			else
			{
				last.down = toggle.item;
			}
			last = toggle.item;
		}
	}

	private void HandleToggle(Button btn)
	{
		Plague plague = Weather.instance.Plagues[Array.IndexOf(PlagueToggles, btn)];
		if (((ButtonToggleOption)btn).state)
		{
			plague.Begin();
		}
		else
		{
			plague.End();
		}
	}
}
