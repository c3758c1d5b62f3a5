using System;
using UnityEngine;

/// <summary>
/// The secret panel: a toggle per unlocked plague, which begins or ends it. It slides open and
/// closed like MenuMain and queues SaecretsClosed when the close slide ends.
/// </summary>
public class Saecrets : MonoBehaviour
{
	/// <summary>
	/// One per Weather.instance.Plagues, in the same order; those of locked plagues are hidden.
	/// </summary>
	public ButtonToggleOption[] PlagueToggles;

	private RectTransform m_transform;
	private MenuState m_state;
	private Lerper m_positionLerp = new Lerper(EasingType.ExpoEaseOut);

	public MenuState state
	{
		get { return m_state; }
	}

	public InterfaceItem firstItem { get; private set; }

	public bool unlocked
	{
		get { return Array.Exists(Weather.instance.Plagues, (plague) => plague.unlocked); }
	}

	void Start()
	{
		m_transform = GetComponent<RectTransform>();
		m_state = MenuState.Closed;
		foreach (ButtonToggleOption toggle in PlagueToggles)
		{
			toggle.OnPress += HandleToggle;
		}
	}

	/// <summary>
	/// Lists the unlocked plagues' toggles top to bottom, each showing whether its plague is on.
	/// </summary>
	public void Open()
	{
		m_state = MenuState.Opening;
		m_positionLerp.Begin(0f, 1f, 0.5f);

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

	public void Close()
	{
		m_state = MenuState.Closing;
		m_positionLerp.Begin(m_positionLerp.value, 0f, 0.5f);
	}

	void Update()
	{
		if (!m_positionLerp.done)
		{
			m_positionLerp.UpdateUnscaled();
			if (m_positionLerp.done && m_state == MenuState.Opening)
			{
				m_state = MenuState.Open;
			}
			else if (m_positionLerp.done && m_state == MenuState.Closing)
			{
				m_state = MenuState.Closed;
				EventManager.instance.QueueEvent(new SaecretsClosed());
			}
		}
		m_transform.anchoredPosition = CoolStuff.Lerp(Vector3.up*m_transform.rect.height, Vector3.zero, m_positionLerp);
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
