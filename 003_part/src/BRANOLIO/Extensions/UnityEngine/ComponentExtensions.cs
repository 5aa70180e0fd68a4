using System;
using UnityEngine;

namespace BRANOLIO.Extensions.UnityEngine
{
	/// <summary>
	/// Component lookups on components and game objects.
	/// </summary>
	public static class ComponentExtensions
	{
		/// <summary>
		/// Gets the component of type T, adding it first when it is missing and addIfMissing is set.
		/// </summary>
		public static T GetComponent<T>(this Component component, bool addIfMissing) where T : Component
		{
			return component.gameObject.GetComponent<T>(addIfMissing);
		}

		/// <summary>
		/// Gets the component of type T, adding it first when it is missing and addIfMissing is set.
		/// </summary>
		public static T GetComponent<T>(this GameObject gameObject, bool addIfMissing) where T : Component
		{
			T result = gameObject.GetComponent<T>();
			if (result == null && addIfMissing)
			{
				result = gameObject.AddComponent<T>();
			}
			return result;
		}

		/// <summary>
		/// Gets the component of the given type on the first descendant with the given name.
		/// </summary>
		public static Component GetComponentInChildren(this GameObject gameObject, string name, Type type)
		{
			// A scene placeholder makes the missing child on FindChild.
			Transform child = FindDescendant(gameObject.transform, name) ?? gameObject.transform.FindChild(name);
			return child != null ? child.gameObject.GetComponent(type) : null;
		}

		/// <summary>
		/// Gets the component of the given type on the first descendant with the given name.
		/// </summary>
		public static Component GetComponentInChildren(this Component component, string name, Type type)
		{
			return component.gameObject.GetComponentInChildren(name, type);
		}

		/// <summary>
		/// Gets the component of type T on the first descendant with the given name.
		/// </summary>
		public static T GetComponentInChildren<T>(this Component component, string name) where T : Component
		{
			return component.gameObject.GetComponentInChildren(name, typeof(T)) as T;
		}

		private static Transform FindDescendant(Transform parent, string name)
		{
			foreach (Transform child in parent)
			{
				Transform found = child.name == name ? child : FindDescendant(child, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
