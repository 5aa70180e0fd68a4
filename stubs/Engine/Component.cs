// Stand-in for Unity's Component, Behaviour, MonoBehaviour (life cycle and coroutines) and Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

		/// <summary>Unity 4 shortcuts.</summary>
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		public T GetComponent<T>() where T : Component { return m_GameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

		/// <summary>Removes the component (OnDisable, OnDestroy when it woke); a Transform goes only with its object.</summary>
		internal void DestroyNow(bool withObject = false)
		{
			if (m_Destroyed) return;
			if (this is Transform && !withObject)
			{
				Debug.LogError("Can't destroy Transform component of '" + name + "'. Destroy the GameObject instead.");
				return;
			}
			MonoBehaviour b = this as MonoBehaviour;
			if (b != null) b.Destroyed();
			m_Destroyed = true;
			if (!withObject) m_GameObject.m_Components.RemoveAll(c => ReferenceEquals(c, this));
		}
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				MonoBehaviour b = this as MonoBehaviour;
				if (b != null && b.m_Awoken && !m_Destroyed && gameObject.activeInHierarchy) b.EnableChanged(value);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && gameObject.activeInHierarchy; } }
	}

	/// <summary>
	/// A script: Awake when its object is first active, OnEnable/OnDisable as it turns on and off,
	/// Start before its first Update, Update, LateUpdate and FixedUpdate from the frame loop, OnDestroy.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Awoken, m_Started;
		[NonSerialized] bool m_EnableCalled;

		internal void ActivationChanged(bool active)
		{
			if (m_Destroyed) return;
			if (active)
			{
				if (!m_Awoken)
				{
					m_Awoken = true;
					Messages.Call(this, "Awake");
				}
				if (enabled && !m_Destroyed && gameObject.activeInHierarchy) EnableChanged(true);
			}
			else
			{
				EnableChanged(false);
				StopAllCoroutines();
			}
		}

		internal void EnableChanged(bool on)
		{
			if (m_EnableCalled == on) return;
			m_EnableCalled = on;
			Messages.Call(this, on ? "OnEnable" : "OnDisable");
		}

		internal void Destroyed()
		{
			EnableChanged(false);
			StopAllCoroutines();
			if (m_Awoken) Messages.Call(this, "OnDestroy");
		}

		internal void RunStart()
		{
			if (m_Started) return;
			m_Started = true;
			Messages.Call(this, "Start");
		}

		/// <summary>Runs the routine now up to its first yield; it goes on from the frame loop.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			PlayerLoop.s_Coroutines.Add(c);
			c.Resume();
			return c;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in PlayerLoop.s_Coroutines.ToArray())
				if (ReferenceEquals(c.m_Owner, this)) c.Stop();
		}
	}

	/// <summary>Place in the tree (parent, children) and local position, rotation and scale.</summary>
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] Transform m_Parent;
		[NonSerialized] readonly List<Transform> m_Children = new List<Transform>();
		[SerializeField] Vector3 m_LocalPosition;
		[SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
		[SerializeField] Vector3 m_LocalScale = Vector3.one;

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent == null ? p : m_Parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
			return new Vector3(Div(p.x, m_LocalScale.x), Div(p.y, m_LocalScale.y), Div(p.z, m_LocalScale.z));
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		/// <summary>Setting it keeps the world position, rotation and scale, as in Unity.</summary>
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

		public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			if (newParent == m_Parent) return;
			for (Transform t = newParent; t != null; t = t.m_Parent)
				if (t == this) return;
			Vector3 p = position, s = lossyScale;
			Quaternion r = rotation;
			bool was = gameObject.activeInHierarchy;
			Detach();
			if (newParent != null)
			{
				m_Parent = newParent;
				newParent.m_Children.Add(this);
			}
			if (worldPositionStays)
			{
				position = p;
				rotation = r;
				Vector3 ps = m_Parent == null ? Vector3.one : m_Parent.lossyScale;
				m_LocalScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
			}
			if (gameObject.activeInHierarchy != was) gameObject.ActivationChanged(!was);
		}

		internal void Detach()
		{
			if (m_Parent != null) m_Parent.m_Children.RemoveAll(c => ReferenceEquals(c, this));
			m_Parent = null;
		}

		internal List<Transform> Children() { return m_Children.Where(c => !c.m_Destroyed).ToList(); }

		public IEnumerator GetEnumerator() { return Children().GetEnumerator(); }

		/// <summary>
		/// The child by name, or the descendant by path "A/B/C". On a placeholder a missing child is
		/// made, as a placeholder too.
		/// </summary>
		public Transform FindChild(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = t.Children().FirstOrDefault(c => c.name == part);
				// Unlike Unity, where a missing child makes Find and FindChild give null, a
				// placeholder parent here makes the missing part as a new placeholder on its own
				// layer, placed with default local position, rotation and scale.
				if (next == null && t.gameObject.IsPlaceholder)
				{
					GameObject made = new GameObject(part);
					made.IsPlaceholder = true;
					made.layer = t.gameObject.layer;
					made.transform.SetParent(t, false);
					next = made.transform;
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform Find(string name) { return FindChild(name); }
	}
}
