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
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
				return a.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
	}

	/// <summary>Curves for the localPosition / localScale components of transforms under the animated object.</summary>
	public partial class AnimationClip : Object
	{
		internal List<KeyValuePair<string, string>> m_bindings = new List<KeyValuePair<string, string>>();
		internal List<AnimationCurve> m_curves = new List<AnimationCurve>();

		/// <summary>
		/// relativePath names a transform below the animated one ("" for itself); propertyName is
		/// e.g. "localScale.x" or "m_LocalPosition.y". A null curve removes the binding.
		/// </summary>
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			int i = m_bindings.IndexOf(new KeyValuePair<string, string>(relativePath, propertyName));
			if (i >= 0)
			{
				m_bindings.RemoveAt(i);
				m_curves.RemoveAt(i);
			}
			if (curve != null)
			{
				m_bindings.Add(new KeyValuePair<string, string>(relativePath, propertyName));
				m_curves.Add(curve);
			}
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
	/// curves straight onto the transforms (several states blend by weight).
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
			m_states.Add(new AnimationState { clip = clip, name = newName, weight = 1f });
		}

		public void Sample()
		{
			var sums = new Dictionary<KeyValuePair<string, string>, Vector2>();
			foreach (AnimationState state in m_states)
			{
				if (!state.enabled || state.weight <= 0f)
					continue;
				for (int i = 0; i < state.clip.m_curves.Count; i++)
				{
					var key = state.clip.m_bindings[i];
					sums.TryGetValue(key, out Vector2 sum);
					sum.x += state.clip.m_curves[i].Evaluate(state.time) * state.weight;
					sum.y += state.weight;
					sums[key] = sum;
				}
			}
			foreach (var entry in sums)
			{
				Transform target = entry.Key.Key == "" ? transform : transform.Find(entry.Key.Key);
				if (target == null)
					continue;
				string property = entry.Key.Value.Replace("m_L", "l");
				float value = entry.Value.x / entry.Value.y;
				int axis = property.EndsWith(".x") ? 0 : property.EndsWith(".y") ? 1 : 2;
				if (property.StartsWith("localScale."))
				{
					Vector3 scale = target.localScale;
					scale[axis] = value;
					target.localScale = scale;
				}
				else if (property.StartsWith("localPosition."))
				{
					Vector3 position = target.localPosition;
					position[axis] = value;
					target.localPosition = position;
				}
			}
		}
	}
}
