using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Delivers events to the listeners of their runtime type. TriggerEvent delivers at once;
/// QueueEvent delivers in the next Update, in order, each time the event was queued.
/// </summary>
public class EventManager : MonoBehaviour
{
	public static EventManager instance { get; private set; }

	private Dictionary<Type, Action<IEvent>> m_listeners = new Dictionary<Type, Action<IEvent>>();
	private List<IEvent> m_queue = new List<IEvent>();

	void Awake()
	{
		instance = this;
	}

	public void AddListener<T>(Action<T> listener) where T : IEvent
	{
		Action<IEvent> listeners;
		m_listeners.TryGetValue(typeof(T), out listeners);
		m_listeners[typeof(T)] = listeners + ((evt) => listener((T)evt));
	}

	public void TriggerEvent(IEvent evt)
	{
		Action<IEvent> listeners;
		if (m_listeners.TryGetValue(evt.GetType(), out listeners))
		{
			listeners(evt);
		}
	}

	public void QueueEvent(IEvent evt)
	{
		m_queue.Add(evt);
	}

	/// <summary>
	/// Events queued while these are delivered wait for the next Update.
	/// </summary>
	void Update()
	{
		if (m_queue.Count == 0)
		{
			return;
		}
		IEvent[] events = m_queue.ToArray();
		m_queue.Clear();
		foreach (IEvent evt in events)
		{
			TriggerEvent(evt);
		}
	}
}
