// Stand-in for Unity's GameObject: name, activity, components, Find, messages, and the deep copy
// that Object.Instantiate makes of a hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
		[NonSerialized] readonly Transform m_Transform;
		[NonSerialized] internal bool m_ActiveSelf = true;

		public int layer { get; set; }

		/// <summary>
		/// A blank stand-in object of the missing scene: a lookup that finds nothing adds the part
		/// asked for (see GetComponent, GetComponentInChildren and Transform.FindChild).
		/// </summary>
		public bool IsPlaceholder { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			PlayerLoop.s_Objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.parent)
					if (!t.gameObject.m_ActiveSelf) return false;
				return !m_Destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (activeInHierarchy != was) ActivationChanged(!was);
		}

		/// <summary>Awake/OnEnable or OnDisable through the object and its active children, parents first.</summary>
		internal void ActivationChanged(bool active)
		{
			foreach (Component c in m_Components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b) b.ActivationChanged(active);
			}
			foreach (Transform child in m_Transform.Children())
				if (child.gameObject.m_ActiveSelf) child.gameObject.ActivationChanged(active);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType) { return AddComponent(componentType, false); }

		/// <summary>Adds the type after those it requires; Awake/OnEnable run at once on an active object.</summary>
		Component AddComponent(Type componentType, bool forPlaceholder)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (FindComponent(r.m_Type) == null) AddComponent(r.m_Type, forPlaceholder);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (forPlaceholder && PlayerLoop.PlaceholderComponentAdded != null) PlayerLoop.PlaceholderComponentAdded(c);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && activeInHierarchy) b.ActivationChanged(true);
			return c;
		}

		internal void Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour) PlayerLoop.s_Behaviours.Add((MonoBehaviour)c);
		}

		internal Component FindComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (c && type.IsInstanceOfType(c)) return c;
			return null;
		}

		/// <summary>
		/// On a placeholder, adds the missing part when it is a concrete component type; the hook
		/// PlayerLoop.PlaceholderComponentAdded sees it before its Awake.
		/// </summary>
		internal Component AddForPlaceholder(Type type)
		{
			if (!IsPlaceholder || m_Destroyed || type.IsAbstract || !typeof(Component).IsAssignableFrom(type)
				|| type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(Transform))
				return null;
			return AddComponent(type, true);
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component GetComponent(Type type) { return FindComponent(type) ?? AddForPlaceholder(type); }

		public T[] GetComponents<T>() where T : Component { return m_Components.OfType<T>().Where(c => c).ToArray(); }

		/// <summary>On a placeholder that has none, one on an inactive part is taken, else T is added to the object itself.</summary>
		public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component
		{
			T found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
			if (found == null && IsPlaceholder) found = GetComponentsInChildren<T>(true).FirstOrDefault() ?? (T)AddForPlaceholder(typeof(T));
			return found;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
		{
			List<T> found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> found) where T : Component
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			found.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.m_Transform.Children()) Collect(child.gameObject, includeInactive, found);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			Messages.Send(this, methodName, null, false, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Messages.Send(this, methodName, value, value != null, options);
		}

		/// <summary>An active object by name, or by path "A/B/C" from a root object.</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in PlayerLoop.s_Objects.ToArray())
			{
				if (!go.activeInHierarchy || go.name != parts[0] || parts.Length > 1 && go.m_Transform.parent != null) continue;
				Transform t = go.m_Transform;
				for (int i = 1; i < parts.Length && t != null; i++)
					t = t.Children().FirstOrDefault(c => c.name == parts[i] && c.gameObject.activeInHierarchy);
				if (t != null) return t.gameObject;
			}
			return null;
		}

		internal void DestroyNow()
		{
			if (m_Destroyed) return;
			if (activeInHierarchy) ActivationChanged(false);
			m_Transform.Detach();
			DestroyTree();
		}

		void DestroyTree()
		{
			foreach (Transform child in m_Transform.Children()) child.gameObject.DestroyTree();
			foreach (Component c in m_Components.ToArray()) c.DestroyNow(true);
			m_Destroyed = true;
		}
	}

	/// <summary>Deep copy of a hierarchy, as Object.Instantiate makes it.</summary>
	internal static class Cloner
	{
		sealed class ByReference : IEqualityComparer<object>
		{
			public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
		}

		/// <summary>
		/// Clones the object with its components and children; returns the map from each original
		/// object and component to its copy. Field values are copied (lists, arrays and [Serializable]
		/// classes by value; references into the hierarchy point at the copy's parts); delegates,
		/// [NonSerialized] fields and other reference types keep what the copy's constructor gave.
		/// </summary>
		internal static Dictionary<object, object> Clone(GameObject original)
		{
			Dictionary<object, object> map = new Dictionary<object, object>(new ByReference());
			GameObject copy = Make(original, null, map);
			copy.name = original.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map.ToArray())
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
			if (copy.activeInHierarchy) copy.ActivationChanged(true);
			return map;
		}

		static GameObject Make(GameObject original, Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(original.name);
			copy.m_ActiveSelf = original.activeSelf;
			copy.layer = original.layer;
			copy.IsPlaceholder = original.IsPlaceholder;
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.transform.SetParent(parent, false);
			foreach (Component c in original.m_Components)
				if (c && !(c is Transform))
				{
					Component made = (Component)Activator.CreateInstance(c.GetType(), true);
					copy.Attach(made);
					map[c] = made;
				}
			foreach (Transform child in original.transform.Children()) Make(child.gameObject, copy.transform, map);
			return copy;
		}

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized) continue;
					object value;
					if (TryCopy(f.GetValue(from), f.FieldType, map, depth, out value)) f.SetValue(to, value);
				}
		}

		static bool TryCopy(object value, Type declared, Dictionary<object, object> map, int depth, out object copy)
		{
			copy = value;
			if (value == null || value is string || value.GetType().IsValueType) return !typeof(Delegate).IsAssignableFrom(declared);
			if (value is Object)
			{
				object mapped;
				if (map.TryGetValue(value, out mapped)) copy = mapped;
				return true;
			}
			Type type = value.GetType();
			if (value is Array)
			{
				Array from = (Array)value, to = Array.CreateInstance(type.GetElementType(), from.Length);
				for (int i = 0; i < from.Length; i++)
				{
					object item;
					if (TryCopy(from.GetValue(i), type.GetElementType(), map, depth + 1, out item)) to.SetValue(item, i);
				}
				copy = to;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList to = (IList)Activator.CreateInstance(type);
				foreach (object element in (IList)value)
				{
					object item;
					to.Add(TryCopy(element, type.GetGenericArguments()[0], map, depth + 1, out item) ? item : element);
				}
				copy = to;
				return true;
			}
			if (type.IsSerializable && !(value is Delegate) && !(type.Namespace ?? "").StartsWith("System") && depth < 7)
			{
				copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : FormatterServices.GetUninitializedObject(type);
				CopyFields(value, copy, type, map, depth + 1);
				return true;
			}
			return false;
		}
	}
}
