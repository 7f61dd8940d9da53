// Stand-in for the Unity engine's player loop, the part the host program drives: it calls the
// game's messages (Awake, OnEnable, Start, Update, LateUpdate, OnDestroy), resumes coroutines,
// destroys objects at the end of the frame, clones objects for Instantiate and loads a scene
// again through the host. Time advances by a fixed step, so runs repeat. No engine API of Unity
// has this class; the game's code never names it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public const float DeltaTime = 1f / 30f;

		static readonly List<GameObject> sceneObjects = new List<GameObject>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<Routine> routines = new List<Routine>();
		static readonly HashSet<Component> awoken = new HashSet<Component>();
		static readonly HashSet<Component> started = new HashSet<Component>();
		static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
		static string pendingScene;
		static int deferAwake;
		static readonly List<Component> deferred = new List<Component>();

		/// <summary>Game time in seconds since the last Reset.</summary>
		public static float Time { get; private set; }
		public static int FrameCount { get; private set; }

		/// <summary>Builds a scene by name; the host sets it (SceneManager.LoadScene calls it).</summary>
		public static Action<string> SceneBuilder;

		/// <summary>Prefabs that carry several of the game's components, or whose name does not give
		/// their class: path -> component types (set by the host).</summary>
		public static readonly Dictionary<string, Type[]> Prefabs = new Dictionary<string, Type[]>();

		/// <summary>What the blank child object of a prefab's field carries besides its own type, when
		/// the code reaches more on it: "Class.field" -> component types (set by the host); none: the
		/// prefab leaves that field empty.</summary>
		public static readonly Dictionary<string, Type[]> Parts = new Dictionary<string, Type[]>();

		/// <summary>Raised by Reset, the app starting anew: plug-in stand-ins drop what a new process
		/// would not have (the handlers added to their static events).</summary>
		public static event Action Restarting;

		/// <summary>A prefab's component field whose component sits on the object of another of its
		/// fields: "Class.field" -> that GameObject field's name (set by the host).</summary>
		public static readonly Dictionary<string, string> PartsOn = new Dictionary<string, string>();

		/// <summary>Exceptions thrown by the game's messages and coroutines; Unity logs them and goes on.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();

		internal static IEnumerable<GameObject> SceneObjects
		{
			get { return sceneObjects.Where(go => !go.destroyed).ToList(); }
		}

		/// <summary>Every live component of the scene of the given type, in creation order.</summary>
		public static IEnumerable<Object> FindObjectsOfType(Type type)
		{
			return SceneObjects.Where(go => go.activeInHierarchy)
				.SelectMany(go => go.components)
				.Where(c => !c.destroyed && type.IsInstanceOfType(c))
				.Cast<Object>().ToList();
		}

		/// <summary>Fills every empty serialized UnityEngine.Object field of a scene component with a
		/// blank child object of its type, as Resources.Load does for prefabs.</summary>
		public static void FillBlank(Component component)
		{
			Resources.Fill(component);
		}

		/// <summary>Empties the scene and the engine's state (time, input, loaded resources).</summary>
		public static void Reset()
		{
			if (Restarting != null) Restarting();
			foreach (GameObject go in sceneObjects.ToList())
				DestroyNow(go, false);
			sceneObjects.Clear();
			pendingDestroy.Clear();
			routines.Clear();
			awoken.Clear();
			started.Clear();
			deferred.Clear();
			Errors.Clear();
			Prefabs.Clear();
			Parts.Clear();
			PartsOn.Clear();
			pendingScene = null;
			deferAwake = 0;
			Time = 0;
			FrameCount = 0;
			Resources.Clear();
			Input.Reset();
			Physics.UnderTouch = null;
			PlayerPrefs.Reload();
			Random.InitState(0);
		}

		/// <summary>While a scene is built, Awake and OnEnable wait until every object exists.</summary>
		public static void BeginSceneBuild()
		{
			deferAwake++;
		}

		public static void EndSceneBuild()
		{
			if (--deferAwake > 0) return;
			foreach (Component c in deferred.ToList())
				if (!c.destroyed && c.gameObject.activeInHierarchy) Awaken(c);
			deferred.Clear();
		}

		/// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, end of frame, destroys.</summary>
		public static void Frame()
		{
			FrameCount++;
			Time += DeltaTime;
			foreach (MonoBehaviour b in LiveBehaviours())
			{
				if (started.Contains(b) || !IsRunning(b)) continue;
				started.Add(b);
				Send(b, "Start");
			}
			foreach (MonoBehaviour b in LiveBehaviours())
				if (started.Contains(b) && IsRunning(b)) Send(b, "Update");
			ResumeRoutines(false);
			foreach (MonoBehaviour b in LiveBehaviours())
				if (started.Contains(b) && IsRunning(b)) Send(b, "LateUpdate");
			ResumeRoutines(true);
			FlushDestroys();
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				LoadSceneNow(scene);
			}
		}

		/// <summary>Runs frames for that much game time.</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Ceiling(seconds / DeltaTime - 0.0001));
			for (int i = 0; i < frames; i++) Frame();
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			return SceneObjects.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
		}

		static bool IsRunning(Behaviour b)
		{
			return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy && awoken.Contains(b);
		}

		internal static void Register(GameObject go)
		{
			sceneObjects.Add(go);
		}

		internal static void Added(Component c)
		{
			if (c.gameObject.isAsset) return;
			if (deferAwake > 0)
				deferred.Add(c);
			else if (c.gameObject.activeInHierarchy)
				Awaken(c);
		}

		internal static void Activated(GameObject go)
		{
			foreach (GameObject g in go.SelfAndDescendants().ToList())
			{
				if (!g.activeInHierarchy) continue;
				foreach (Component c in g.components.ToList())
				{
					if (c.destroyed) continue;
					if (!awoken.Contains(c))
					{
						if (deferAwake == 0) Awaken(c);
						else if (!deferred.Contains(c)) deferred.Add(c);
					}
					else if (c is MonoBehaviour)
						Send(c, "OnEnable");
				}
			}
		}

		internal static void Deactivated(GameObject go)
		{
			// Unity stops the coroutines of an object that goes inactive.
			routines.RemoveAll(r => !r.owner.gameObject.activeInHierarchy);
			foreach (GameObject g in go.SelfAndDescendants())
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>())
					if (awoken.Contains(b)) Send(b, "OnDisable");
		}

		static void Awaken(Component c)
		{
			if (!awoken.Add(c) || !(c is MonoBehaviour)) return;
			Send(c, "Awake");
			if (!c.destroyed && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
		}

		/// <summary>Calls a message of the game's component by name, whatever its visibility, as
		/// Unity does; returns false when the component has no such method.</summary>
		public static bool Send(Component c, string method, params object[] args)
		{
			MethodInfo m = FindMessage(c.GetType(), method, args.Length);
			if (m == null) return false;
			try
			{
				object result = m.Invoke(c, args);
				if (result is IEnumerator) StartCoroutine((MonoBehaviour)c, (IEnumerator)result);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
			}
			return true;
		}

		internal static MethodInfo FindMessage(Type type, string method, int argCount)
		{
			string key = type.FullName + "." + method + "/" + argCount;
			MethodInfo found;
			if (messages.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == method && mi.GetParameters().Length == argCount);
				if (found != null) break;
			}
			messages[key] = found;
			return found;
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Debug.LogError(e.ToString());
		}

		// ---- destroying ----

		internal static void ScheduleDestroy(Object obj)
		{
			if (!Object.IsNull(obj) && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
		}

		static void FlushDestroys()
		{
			while (pendingDestroy.Count > 0)
			{
				List<Object> batch = pendingDestroy.ToList();
				pendingDestroy.Clear();
				foreach (Object obj in batch)
				{
					if (obj.destroyed) continue;
					GameObject go = obj as GameObject;
					if (go != null)
						DestroyNow(go, true);
					else if (obj is Component)
						DestroyComponent((Component)obj, true);
					else
						obj.destroyed = true;
				}
			}
		}

		static void DestroyNow(GameObject go, bool notify)
		{
			foreach (GameObject g in go.SelfAndDescendants().Reverse().ToList())
			{
				foreach (Component c in g.components.ToList())
					DestroyComponent(c, notify);
				g.destroyed = true;
				sceneObjects.Remove(g);
			}
			Transform parent = go.transform.parent;
			if (parent != null) parent.children.Remove(go.transform);
		}

		static void DestroyComponent(Component c, bool notify)
		{
			if (c.destroyed) return;
			if (notify && awoken.Contains(c) && c is MonoBehaviour) Send(c, "OnDestroy");
			c.destroyed = true;
			awoken.Remove(c);
			started.Remove(c);
			routines.RemoveAll(r => r.owner == (object)c);
			if (!(c is Transform)) c.gameObject.components.Remove(c);
		}

		// ---- scenes ----

		internal static void RequestScene(string name)
		{
			pendingScene = name;
		}

		static void LoadSceneNow(string name)
		{
			foreach (GameObject go in SceneObjects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList())
				DestroyNow(go, true);
			if (SceneBuilder != null) SceneBuilder(name);
		}

		// ---- coroutines ----

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public object wait;
			public float resumeAt;
			public int steppedFrame;
			public Coroutine handle;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
		{
			// Unity's player refuses a coroutine on a destroyed component with this exception.
			if (owner.destroyed) throw new NullReferenceException();
			var r = new Routine { owner = owner, body = body, handle = new Coroutine() };
			routines.Add(r);
			Step(r);
			return r.handle;
		}

		static void Step(Routine r)
		{
			r.steppedFrame = FrameCount;
			bool more;
			try
			{
				more = r.body.MoveNext();
			}
			catch (Exception e)
			{
				Report(e);
				more = false;
			}
			if (!more)
			{
				routines.Remove(r);
				r.handle.done = true;
				return;
			}
			r.wait = r.body.Current;
			WaitForSeconds seconds = r.wait as WaitForSeconds;
			if (seconds != null) r.resumeAt = Time + seconds.seconds;
		}

		static void ResumeRoutines(bool endOfFrame)
		{
			foreach (Routine r in routines.ToList())
			{
				if (!routines.Contains(r) || r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) continue;
				if ((r.wait is WaitForEndOfFrame) != endOfFrame) continue;
				if (!endOfFrame && r.steppedFrame == FrameCount) continue;
				if (Ready(r)) Step(r);
			}
		}

		static bool Ready(Routine r)
		{
			if (r.wait is WaitForSeconds) return Time >= r.resumeAt - 0.0001f;
			if (r.wait is WWW) return ((WWW)r.wait).isDone;
			if (r.wait is AsyncOperation) return ((AsyncOperation)r.wait).isDone;
			if (r.wait is Coroutine) return ((Coroutine)r.wait).done;
			return true;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original)
		{
			GameObject go = original as GameObject;
			Component component = original as Component;
			if (go == null && component == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = go ?? component.gameObject;
			var map = new Dictionary<Object, Object>();
			BeginSceneBuild();
			GameObject clone = CopyHierarchy(source, null, map);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
			EndSceneBuild();
			return go != null ? clone : map[component];
		}

		static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localScale = source.transform.localScale;
			copy.transform.localRotation = source.transform.localRotation;
			copy.SetActive(source.activeSelf);
			if (parent != null) copy.transform.SetParent(parent);
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component made = (Component)Activator.CreateInstance(c.GetType(), true);
				made.go = copy;
				copy.components.Add(made);
				map[c] = made;
				Added(made);
			}
			foreach (Transform child in source.transform.children.ToList())
				CopyHierarchy(child.gameObject, copy.transform, map);
			return copy;
		}

		// Serialized fields (public, or marked [SerializeField]) are copied, as Unity does; references
		// into the copied hierarchy point at the copies; lists and arrays are copied, not shared.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour) ((Behaviour)to).enabled = ((Behaviour)from).enabled;
			foreach (FieldInfo f in SerializedFields(from.GetType()))
				f.SetValue(to, CopyValue(f.GetValue(from), map));
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			Object obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			IList list = value as IList;
			if (list != null)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			return value;
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						yield return f;
		}
	}
}
