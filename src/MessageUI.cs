using System;
using UnityEngine;

namespace DynamicText
{
	/// <summary>
	/// Shows a status or a thought, typed one character at a time after the initial pause, and
	/// raises OnTypingComplete when the whole text is shown. It stays until Clear or the next one.
	/// </summary>
	public class MessageUI : MonoBehaviour
	{
		public static MessageUI instance { get; private set; }

		public float CharactersPerSecond = 20f;

		public Action OnTypingComplete;

		/// <summary>
		/// What is shown so far.
		/// </summary>
		public string text { get; private set; } = "";

		public bool isThought { get; private set; }

		private string m_message;
		private float m_initialPause;
		private float m_pause;
		private float m_typed;
		private bool m_typing;

		void Awake()
		{
			instance = this;
		}

		public void SetInitialPause(float seconds)
		{
			m_initialPause = seconds;
		}

		public void DisplayStatus(string message)
		{
			Display(message, false);
		}

		public void DisplayThought(string message)
		{
			Display(message, true);
		}

		public void Clear()
		{
			text = "";
			m_typing = false;
		}

		private void Display(string message, bool thought)
		{
			m_message = message;
			isThought = thought;
			text = "";
			m_pause = m_initialPause;
			m_typed = 0f;
			m_typing = true;
		}

		void Update()
		{
			if (!m_typing)
			{
				return;
			}
			if (m_pause > 0f)
			{
				m_pause -= Time.deltaTime;
				return;
			}
			m_typed += Time.deltaTime * CharactersPerSecond;
			text = m_message.Substring(0, Mathf.Min(m_message.Length, (int)m_typed));
			if (text.Length == m_message.Length)
			{
				m_typing = false;
				OnTypingComplete();
			}
		}
	}
}
