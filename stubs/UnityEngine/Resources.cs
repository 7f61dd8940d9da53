// Stand-in for Unity's Resources: no prefab assets exist here, so Load builds one. A path names a
// GameObject carrying the game's MonoBehaviour of that name ("UI<Name>" carries State<Name>,
// otherwise the class named by the last segment, or the host's table EngineLoop.Prefabs), with
// every serialized field of a UnityEngine.Object type filled by a blank child object of that type
// (but those that the host's table EngineLoop.Parts says the prefab leaves empty).
// Music paths give blank AudioClips, "...Material" paths blank Materials, a path with no class an
// empty GameObject. A loaded asset is kept, so loading the same path twice gives the same asset.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

		public static Object Load(string path)
		{
			return Load(path, null);
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + systemTypeInstance;
			Object asset;
			if (!loaded.TryGetValue(key, out asset))
			{
				asset = Build(path, systemTypeInstance);
				loaded[key] = asset;
			}
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}

		internal static void Clear()
		{
			loaded.Clear();
		}

		static Object Build(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (type != null && typeof(Component).IsAssignableFrom(type))
				return Prefab(name, new[] { type }).GetComponent(type);
			if (type != null)
				return Blank(type, name);
			Type[] types;
			if (EngineLoop.Prefabs.TryGetValue(path, out types))
				return Prefab(name, types);
			Type own = (name.StartsWith("UI") ? FindComponentType("State" + name.Substring(2)) : null) ?? FindComponentType(name);
			if (own != null)
				return Prefab(name, new[] { own });
			if (path.StartsWith("Music/"))
				return Blank(typeof(AudioClip), name);
			if (name.EndsWith("Material"))
				return Blank(typeof(Material), name);
			return new GameObject(name, true);
		}

		static Object Blank(Type type, string name)
		{
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		static GameObject Prefab(string name, Type[] types)
		{
			var root = new GameObject(name, true);
			foreach (Type t in types)
				Fill(root.AddComponent(t));
			return root;
		}

		// Every serialized UnityEngine.Object field that is still empty gets a blank child object of its type
		// (or, by the host's EngineLoop.PartsOn, its component on the object of another field).
		internal static void Fill(Component component)
		{
			Fill(component, new HashSet<Type>());
		}

		static void Fill(Component component, HashSet<Type> path)
		{
			if (!path.Add(component.GetType())) return;
			foreach (FieldInfo f in EngineLoop.SerializedFields(component.GetType()))
			{
				Type t = f.FieldType;
				if (!typeof(Object).IsAssignableFrom(t) || t.IsAbstract || f.GetValue(component) as Object != null)
					continue;
				Type[] parts;
				bool listed = EngineLoop.Parts.TryGetValue(component.GetType().Name + "." + f.Name, out parts);
				if (listed && parts.Length == 0)
					continue;
				string on;
				if (typeof(Component).IsAssignableFrom(t) && EngineLoop.PartsOn.TryGetValue(component.GetType().Name + "." + f.Name, out on))
				{
					var host = (GameObject)EngineLoop.SerializedFields(component.GetType()).First(x => x.Name == on).GetValue(component);
					f.SetValue(component, host.GetComponent(t) ?? Carry(host, t, path));
				}
				else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
				{
					var child = new GameObject(f.Name, component.gameObject.isAsset);
					child.transform.SetParent(component.transform);
					if (t == typeof(GameObject))
						f.SetValue(component, child);
					else if (t == typeof(Transform))
						f.SetValue(component, child.transform);
					else
						f.SetValue(component, Carry(child, t, path));
					if (listed)
						foreach (Type part in parts)
							Carry(child, part, path);
				}
				else
					f.SetValue(component, Blank(t, f.Name));
			}
			path.Remove(component.GetType());
		}

		static Component Carry(GameObject go, Type type, HashSet<Type> path)
		{
			Component made = go.AddComponent(type);
			if (!path.Contains(type)) Fill(made, path);
			return made;
		}

		static Type FindComponentType(string name)
		{
			Type found;
			if (componentTypes.TryGetValue(name, out found)) return found;
			found = AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
				.FirstOrDefault(x => x.Name == name && typeof(MonoBehaviour).IsAssignableFrom(x) && !x.IsAbstract && !x.IsGenericType);
			if (found != null) componentTypes[name] = found;
			return found;
		}
	}
}
