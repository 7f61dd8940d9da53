// Stand-in for the engine's assets and built-in components that the game uses. They keep the
// values they are given and draw, play or collide with nothing (a ray meets only the collider the
// host puts under the finger). Animation records the clips it is asked to play and fires no
// animation events (the host delivers those, see DESIGN.md).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	public class Material : Object
	{
		public Texture mainTexture;
		public int renderQueue;
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		bool playing;

		public bool isPlaying { get { return playing; } }

		public void Play()
		{
			playing = clip != null;
		}

		public void Stop()
		{
			playing = false;
		}
	}

	public enum QueueMode
	{
		CompleteOthers,
		PlayNow,
	}

	public class AnimationState
	{
		public string name;
	}

	public class Animation : Behaviour
	{
		/// <summary>Every clip asked for, in order.</summary>
		public readonly List<string> Played = new List<string>();

		public bool isPlaying { get { return false; } }

		public bool Play()
		{
			Played.Add("(default)");
			return true;
		}

		public AnimationState PlayQueued(string animation)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers);
		}

		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			Played.Add(animation);
			return new AnimationState { name = animation };
		}

		public void Stop()
		{
		}
	}

	public class Camera : Behaviour
	{
		public Rect rect = new Rect(0, 0, 1, 1);
		public float orthographicSize = 1f;

		/// <summary>The first camera of the scene (Unity finds the one tagged MainCamera).</summary>
		public static Camera main
		{
			get { return (Camera)Object.FindObjectOfType(typeof(Camera)); }
		}

		// Screen and world coordinates are the same here.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return position;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return position;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray { origin = position, direction = new Vector3(0, 0, 1) };
		}
	}

	public class Renderer : Component
	{
		public Material material = new Material();
		public string sortingLayerName;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
	}

	public class Collider : Component
	{
	}

	public static class Physics
	{
		/// <summary>The collider under the host's touch: nothing is drawn here, so the host says what a
		/// ray from the finger meets; with none, a ray hits nothing.</summary>
		public static Collider UnderTouch;

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			bool hit = UnderTouch != null && UnderTouch.gameObject.activeInHierarchy;
			hitInfo = new RaycastHit { collider = hit ? UnderTouch : null };
			return hit;
		}
	}

	public class AsyncOperation
	{
		public bool isDone { get { return true; } }
	}

	public struct Hash128
	{
		public string value;
	}

	public class AssetBundleManifest : Object
	{
		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			return new Hash128 { value = assetBundleName };
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset;
	}

	/// <summary>A bundle gives a blank asset of the type asked for, named as asked.</summary>
	public class AssetBundle : Object
	{
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			Object asset;
			if (type == typeof(GameObject))
				asset = new GameObject(name, true);
			else if (typeof(Component).IsAssignableFrom(type))
				asset = new GameObject(name, true).AddComponent(type);
			else
			{
				asset = (Object)Activator.CreateInstance(type, true);
				asset.name = name;
			}
			return new AssetBundleRequest { asset = asset };
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
	}

	public sealed class Coroutine
	{
		internal bool done;
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	/// <summary>Java objects do not exist here: calls do nothing and return the default value.</summary>
	public class AndroidJavaObject
	{
		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return default(ReturnType);
		}

		public void Call(string methodName, params object[] args)
		{
		}
	}
}
