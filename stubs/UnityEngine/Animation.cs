// Part of the stand-in for the Unity engine: curves, clips and the legacy Animation component.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			inTangent = outTangent = 0f;
		}
	}

	/// <summary>Hermite segments between keys, held flat outside them. Safe to read from any thread.</summary>
	public partial class AnimationCurve
	{
		private Keyframe[] m_keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			m_keys = (Keyframe[])keys.Clone();
			Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
		}

		public Keyframe[] keys { get { return (Keyframe[])m_keys.Clone(); } }

		public float Evaluate(float time)
		{
			Keyframe[] k = m_keys;
			if (k.Length == 0)
				return 0f;
			if (time <= k[0].time)
				return k[0].value;
			if (time >= k[k.Length - 1].time)
				return k[k.Length - 1].value;
			int i = 1;
			while (k[i].time < time)
				i++;
			Keyframe a = k[i - 1], b = k[i];
			float dt = b.time - a.time;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
	}

	/// <summary>Curves for the localScale components of the animated object's own transform.</summary>
	public partial class AnimationClip : Object
	{
		internal List<int> m_axes = new List<int>();
		internal List<AnimationCurve> m_curves = new List<AnimationCurve>();

		/// <summary>relativePath is "" (the animated transform); propertyName "localScale.x", ".y" or ".z".</summary>
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			m_axes.Add(propertyName[propertyName.Length - 1] - 'x');
			m_curves.Add(curve);
		}

		/// <summary>Seconds up to the last key of any curve.</summary>
		public float length
		{
			get
			{
				float end = 0f;
				foreach (AnimationCurve c in m_curves)
				{
					Keyframe[] k = c.keys;
					if (k.Length > 0)
						end = Mathf.Max(end, k[k.Length - 1].time);
				}
				return end;
			}
		}
	}

	public partial class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		/// <summary>Seconds into the clip.</summary>
		public float time { get; set; }
		public float length { get { return clip.length; } }
		public float normalizedTime { set { time = value * length; } }
	}

	/// <summary>
	/// The legacy animation player: holds named states, and Sample() writes the enabled states'
	/// curves straight onto the transform.
	/// </summary>
	public partial class Animation : Behaviour
	{
		private AnimationClip m_clip;
		private List<AnimationState> m_states = new List<AnimationState>();

		/// <summary>The default clip; setting it also adds a state under the clip's name.</summary>
		public AnimationClip clip
		{
			get { return m_clip; }
			set
			{
				m_clip = value;
				if (value != null && this[value.name] == null)
					AddClip(value, value.name);
			}
		}

		public AnimationState this[string name]
		{
			get { return m_states.Find(s => s.name == name); }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			m_states.RemoveAll(s => s.name == newName);
			m_states.Add(new AnimationState { clip = clip, name = newName });
		}

		public void Sample()
		{
			foreach (AnimationState state in m_states)
			{
				if (!state.enabled)
					continue;
				Vector3 scale = transform.localScale;
				for (int i = 0; i < state.clip.m_curves.Count; i++)
					scale[state.clip.m_axes[i]] = state.clip.m_curves[i].Evaluate(state.time);
				transform.localScale = scale;
			}
		}
	}
}
