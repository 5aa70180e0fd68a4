using UnityEngine;

/// <summary>
/// One shared component of type T: the scene's own, or else a new one on a new GameObject named
/// after T. Init runs once, when the component wakes or is first taken, before its OnEnable.
/// </summary>
public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
{
	private static T _instance;
	private bool _initialised;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (T)FindObjectOfType(typeof(T));
				if (_instance == null)
				{
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				_instance.Initialise();
			}
			return _instance;
		}
	}

	protected virtual void Awake()
	{
		Initialise();
	}

	private void Initialise()
	{
		if (!_initialised)
		{
			_initialised = true;
			Init();
		}
	}

	protected virtual void Init()
	{
	}
}
