using UnityEngine;

/// <summary>
/// The developers' panel, shown while SaveGame.DevMenu is on (BackQuote switches it): unlock all
/// plagues, begin an extinction, switch the forcefield. It slides open and closed like MenuMain and
/// queues DevsOnlyClosed when the close slide ends.
/// </summary>
public class DevsOnly : MonoBehaviour
{
	public Button UnlockPlaguesButton;
	public Button ExtinctionButton;
	public ButtonToggleOption ForcefieldToggle;

	private RectTransform m_transform;
	private MenuState m_state;
	private Lerper m_positionLerp = new Lerper(EasingType.ExpoEaseOut);

	public MenuState state
	{
		get { return m_state; }
	}

	public InterfaceItem firstItem
	{
		get { return UnlockPlaguesButton.item; }
	}

	public bool unlocked
	{
		get { return SaveGame.DevMenu; }
	}

	void Start()
	{
		m_transform = GetComponent<RectTransform>();
		m_state = MenuState.Closed;

		UnlockPlaguesButton.OnPress += HandleButton;
		ExtinctionButton.OnPress += HandleButton;
		ForcefieldToggle.OnPress += HandleButton;

		UnlockPlaguesButton.down = ExtinctionButton.item;
		ExtinctionButton.up = UnlockPlaguesButton.item;
		ExtinctionButton.down = ForcefieldToggle.item;
		ForcefieldToggle.up = ExtinctionButton.item;
	}

	public void Open()
	{
		m_state = MenuState.Opening;
		m_positionLerp.Begin(0f, 1f, 0.5f);
		ForcefieldToggle.state = Forcefield.collision.enabled;
	}

	public void Close()
	{
		m_state = MenuState.Closing;
		m_positionLerp.Begin(m_positionLerp.value, 0f, 0.5f);
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.BackQuote))
		{
			SaveGame.DevMenu = !SaveGame.DevMenu;
			EventManager.instance.QueueEvent(new DevsOnlyToggled());
		}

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
				EventManager.instance.QueueEvent(new DevsOnlyClosed());
			}
		}
		m_transform.anchoredPosition = CoolStuff.Lerp(Vector3.up*m_transform.rect.height, Vector3.zero, m_positionLerp);
	}

	private void HandleButton(Button btn)
	{
		if (btn == UnlockPlaguesButton)
		{
			foreach (Plague plague in Weather.instance.Plagues)
			{
				plague.unlocked = true;
			}
			EventManager.instance.QueueEvent(new SaecretsMenuUnlocked());
		}
		if (btn == ExtinctionButton)
		{
			SpaceDebrisManager.instance.BeginExtinction();
		}
		if (btn == ForcefieldToggle)
		{
			Forcefield.collision.enabled = ForcefieldToggle.state;
		}
	}
}
