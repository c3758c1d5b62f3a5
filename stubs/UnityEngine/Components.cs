// Part of the stand-in for the Unity engine: renderers, cameras, lights, canvases and audio (plain data, no device).
using System;

namespace UnityEngine
{
	public partial class Renderer : Component
	{
		Material m_sharedMaterial;
		[NonSerialized] Material m_instance;
		[NonSerialized] MaterialPropertyBlock m_block;

		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; m_instance = null; } }

		/// <summary>The renderer's own copy of its material, made on the first get after a set.</summary>
		public Material material
		{
			get
			{
				if (m_instance == null && m_sharedMaterial != null) m_sharedMaterial = m_instance = Instantiate(m_sharedMaterial);
				return m_instance;
			}
			set { sharedMaterial = value; }
		}

		/// <summary>World-space box around the MeshFilter's mesh bounds.</summary>
		public Bounds bounds
		{
			get
			{
				var filter = GetComponent<MeshFilter>();
				var mesh = filter != null ? filter.sharedMesh : null;
				return mesh == null ? new Bounds(transform.position, Vector3.zero) : transform.TransformBounds(mesh.bounds);
			}
		}

		/// <summary>Keeps a copy of the block's values as they are now.</summary>
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_block = new MaterialPropertyBlock();
			CopyFields(properties, m_block, null);
		}
		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			CopyFields(m_block ?? new MaterialPropertyBlock(), dest, null);
		}
	}

	public partial class MeshRenderer : Renderer { }

	public partial class Camera : Behaviour
	{
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float farClipPlane { get; set; } = 1000f;
		public RenderTexture targetTexture { get; set; }
	}

	public partial class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	public partial class Canvas : Behaviour { }

	public partial class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}

	public partial class Font : Object { }

	public partial class AudioClip : Object
	{
		public float length { get; private set; }

		/// <summary>A silent clip of that many seconds.</summary>
		public static AudioClip Create(string name, float seconds) { return new AudioClip { name = name, length = seconds }; }
	}

	/// <summary>Plays for the clip's length in scaled time, then stops unless it loops.</summary>
	public partial class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		/// <summary>Playback position in the clip, in seconds.</summary>
		public float time { get; set; }

		public void Play()
		{
			time = 0f;
			isPlaying = clip != null;
		}
		public void Stop()
		{
			time = 0f;
			isPlaying = false;
		}

		void Update()
		{
			if (!isPlaying) return;
			time += Time.deltaTime;
			if (time < clip.length) return;
			if (loop && clip.length > 0f) time %= clip.length;
			else Stop();
		}
	}
}
