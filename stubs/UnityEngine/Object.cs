// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform. It keeps objects, their hierarchy and active flags, and lets the
// player loop (EngineLoop.cs) call the game's messages; it draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal readonly int instanceId = ++nextId;
		internal bool destroyed;
		string objectName = "";

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public int GetInstanceID()
		{
			return instanceId;
		}

		// A destroyed object compares equal to null, as in Unity.
		internal static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return this == (other as Object);
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static void Destroy(Object obj)
		{
			EngineLoop.ScheduleDestroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			return EngineLoop.Clone(original);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)EngineLoop.Clone(original);
		}

		public static Object FindObjectOfType(Type type)
		{
			return EngineLoop.FindObjectsOfType(type).FirstOrDefault();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		internal bool keepOnLoad;
		bool active = true;
		readonly Transform ownTransform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			ownTransform = new Transform();
			ownTransform.go = this;
			components.Add(ownTransform);
			if (!asset) EngineLoop.Register(this);
		}

		public Transform transform { get { return ownTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!active || isAsset || destroyed) return false;
				Transform parent = ownTransform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			bool now = activeInHierarchy;
			if (!was && now) EngineLoop.Activated(this);
			if (was && !now) EngineLoop.Deactivated(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			EngineLoop.Added(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		}

		public Component GetComponent(string type)
		{
			return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		// Like Unity, only components of active objects are found.
		public T[] GetComponentsInChildren<T>()
		{
			var found = new List<T>();
			Collect(this, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found)
		{
			if (!go.active) return;
			foreach (Component c in go.components)
				if (!c.destroyed && c is T) found.Add((T)(object)c);
			foreach (Transform child in go.transform.children.ToArray())
				Collect(child.gameObject, found);
		}

		internal IEnumerable<GameObject> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform child in ownTransform.children.ToArray())
				foreach (GameObject go in child.gameObject.SelfAndDescendants())
					yield return go;
		}

		public static GameObject Find(string name)
		{
			// Unity also accepts a path such as "Parent/Child"; this stub only matches an active
			// object's whole name.
			return EngineLoop.SceneObjects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }

		public override string name
		{
			get { return go.name; }
			set { go.name = value; }
		}

		public T GetComponent<T>()
		{
			return go.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return go.GetComponent(type);
		}

		public T GetComponentInChildren<T>()
		{
			return go.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return go.GetComponentsInChildren<T>();
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// In Unity, setting enabled calls OnEnable or OnDisable; here it is a plain field, so no
		/// message is sent and only the player loop's checks see the change.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineLoop.StartCoroutine(this, routine);
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		internal Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}

		/// <summary>
		/// Unity's SetParent(parent), like its parent setter, keeps the world position by changing
		/// the local values; this one leaves localPosition as is, so the world position moves with
		/// the new parent.
		/// </summary>
		public void SetParent(Transform newParent)
		{
			bool was = gameObject.activeInHierarchy;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
			bool now = gameObject.activeInHierarchy;
			if (!was && now) EngineLoop.Activated(gameObject);
			if (was && !now) EngineLoop.Deactivated(gameObject);
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		// World values add the parents' positions; scale and rotation of parents are not applied.
		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Quaternion rotation
		{
			// Unity's rotation combines the parents' rotations; here the world rotation is just
			// localRotation.
			get { return localRotation; }
			set { localRotation = value; }
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}
	}
}
