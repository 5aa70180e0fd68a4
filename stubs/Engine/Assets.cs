// Stand-in for Unity's Resources and the art, sound and physics parts: Texture, Texture2D,
// AudioClip, AudioSource, Material, Renderer, Camera, Collider, BoxCollider, ParticleSystem,
// ParticleEmitter. The art is missing here: they are blanks that keep what callers set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		/// <summary>Every live object of the type (or component of it), active or not.</summary>
		public static Object[] FindObjectsOfTypeAll(Type type) { return FindAll(type).ToArray(); }

		/// <summary>
		/// Scans only scene objects and their components in this stub; Unity's FindObjectsOfTypeAll
		/// also returns loaded assets such as textures and materials.
		/// </summary>
		internal static List<Object> FindAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in PlayerLoop.s_Objects.ToArray())
				if (go)
				{
					if (type.IsInstanceOfType(go)) found.Add(go);
					found.AddRange(go.m_Components.Where(c => c && type.IsInstanceOfType(c)).Cast<Object>());
				}
			return found;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class AudioClip : Object
	{
		/// <summary>
		/// Always 0 in this stub, unlike Unity, which gives the clip's length in seconds.
		/// </summary>
		public float length { get { return 0f; } }
	}

	public class Material : Object
	{
		public int renderQueue { get; set; }
		public Texture mainTexture { get; set; }
	}

	/// <summary>A sound player with no sound: it keeps its clip, volume and play state.</summary>
	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] bool m_Mute, m_Loop;
		[NonSerialized] bool m_Playing;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool isPlaying { get { return m_Playing; } }
		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material[] sharedMaterials { get { return m_Materials; } set { m_Materials = value ?? new Material[0]; } }
		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { m_Materials = new[] { value }; }
		}
	}

	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 1f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		float? m_Aspect;
		public float aspect { get { return m_Aspect ?? (float)Screen.width / Screen.height; } set { m_Aspect = value; } }

		/// <summary>The first active and enabled camera.</summary>
		public static Camera main
		{
			// The MainCamera tag is not checked in this stub, unlike Unity, which takes only
			// enabled cameras with that tag.
			get { return (Camera)Resources.FindAll(typeof(Camera)).FirstOrDefault(c => ((Camera)c).isActiveAndEnabled); }
		}
	}

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center, m_Size = Vector3.one;
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }
	}

	public class ParticleSystem : Component
	{
		[NonSerialized] bool m_Playing;
		public bool isPlaying { get { return m_Playing; } }
		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
	}

	public class ParticleEmitter : Component
	{
		public bool emit { get; set; } = true;
	}
}
