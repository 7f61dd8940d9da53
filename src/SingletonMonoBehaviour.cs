/*
 * Gives a component type T a static Instance that is found by scene search on first access and
 * cached.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;
	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				// When no object of type T exists the result is null, so the search runs again on
				// the next access.
				instance = (T)FindObjectOfType(typeof(T));
			}
			return instance;
		}
	}
}
