/*
 * Slides a panel in from above and back out: Open and Close start a half-second eased lerp, Update
 * advances it on unscaled time and places the panel, and the state moves from Opening to Open or
 * from Closing to Closed, queuing closedEvent once at that last step.
 */
using UnityEngine;

/// <summary>
/// A menu panel that slides open and closed like MenuMain and queues its closed event when the
/// close slide ends.
/// </summary>
public abstract class SlidingPanel : MonoBehaviour
{
	private RectTransform m_transform;
	private MenuState m_state;
	private Lerper m_positionLerp = new Lerper(EasingType.ExpoEaseOut);

	public MenuState state
	{
		get { return m_state; }
	}

	protected abstract IEvent closedEvent { get; }

	protected virtual void Start()
	{
		m_transform = GetComponent<RectTransform>();
		m_state = MenuState.Closed;
	}

	public virtual void Open()
	{
		m_state = MenuState.Opening;
		m_positionLerp.Begin(0f, 1f, 0.5f);
	}

	public void Close()
	{
		m_state = MenuState.Closing;
		// Starting from the current value lets a close during the opening slide turn back from
		// where the panel is.
		m_positionLerp.Begin(m_positionLerp.value, 0f, 0.5f);
	}

	protected virtual void Update()
	{
		// Once the lerp is done this block is skipped, so closedEvent is queued only once per
		// close.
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
				EventManager.instance.QueueEvent(closedEvent);
			}
		}
		m_transform.anchoredPosition = CoolStuff.Lerp(Vector3.up*m_transform.rect.height, Vector3.zero, m_positionLerp);
	}
}
