// Stand-in for Unity's UnityEngine.Object (base of every engine object), the script attributes and
// the delivery of messages by name (life-cycle calls, SendMessage).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable 660, 661 // == compares like Unity (destroyed counts as null); Equals stays by reference
	public class Object
	{
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] string m_Name = "";

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		/// <summary>
		/// Uses the short type name in this stub, where Unity gives the full one, as in "Cube
		/// (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		/// <summary>Destroys at the end of the frame (or t seconds later), as Unity does.</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj) PlayerLoop.s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!obj) return;
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null) go.DestroyNow();
			else if (c != null) c.DestroyNow();
			else obj.m_Destroyed = true;
		}

		/// <summary>
		/// Empty in this stub, unlike Unity, which keeps the target alive through scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static T Instantiate<T>(T original) where T : Object
		{
			GameObject go = original as GameObject;
			Component c = original as Component;
			if (go == null && c == null)
			{
				// A shallow MemberwiseClone in this stub, so arrays and other reference fields are
				// shared with the original, unlike Unity, which copies the object's serialized
				// data.
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return (T)copy;
			}
			Dictionary<object, object> map = Cloner.Clone((go ?? c.gameObject));
			return (T)map[original];
		}

		/// <summary>An active object's component (or an active GameObject) of the type.</summary>
		public static Object FindObjectOfType(Type type)
		{
			return Resources.FindAll(type).Find(o => o is GameObject ? ((GameObject)o).activeInHierarchy : ((Component)o).gameObject.activeInHierarchy);
		}
	}
#pragma warning restore 660, 661

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type;
		public RequireComponent(Type requiredComponent) { m_Type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	/// <summary>Finds and calls script methods by name, of any visibility, with 0 or 1 parameter.</summary>
	internal static class Messages
	{
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_Cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		/// <summary>The most derived script methods of that name: [0] without a parameter, [1] with one.</summary>
		static MethodInfo[] Find(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo[] found;
			if (s_Cache.TryGetValue(key, out found)) return found;
			found = new MethodInfo[2];
			for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int n = m.GetParameters().Length;
					if (m.Name == name && n < 2 && !m.ContainsGenericParameters && found[n] == null) found[n] = m;
				}
			return s_Cache[key] = found;
		}

		/// <summary>Calls the method when the target has one; exceptions are logged, as Unity does.</summary>
		internal static bool Call(Component target, string name, object value = null, bool hasValue = false)
		{
			MethodInfo[] found = Find(target.GetType(), name);
			MethodInfo m = hasValue ? found[1] ?? found[0] : found[0] ?? found[1];
			if (m == null) return false;
			object[] args = new object[0];
			if (m.GetParameters().Length == 1)
			{
				Type p = m.GetParameters()[0].ParameterType;
				args = new[] { value ?? (p.IsValueType ? Activator.CreateInstance(p) : null) };
			}
			try
			{
				IEnumerator routine = m.Invoke(target, args) as IEnumerator;
				MonoBehaviour behaviour = target as MonoBehaviour;
				if (routine != null && behaviour != null && name == "Start") behaviour.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
				if (c && Call(c, name, value, hasValue)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}
	}
}
