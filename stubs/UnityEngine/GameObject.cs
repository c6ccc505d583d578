// Stand-in for the Unity engine: GameObject, the holder of components in the scene.
// A GameObject made with `new` is in the scene; prefabs from Resources.Load are assets, outside it,
// and only their copies (Instantiate) live and receive Awake, Start, Update and the rest.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene;
		bool active = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			// Every object starts with a RectTransform as its first component, which the transform
			// property casts from; Unity gives an object made with new a plain Transform.
			AddInternal(new RectTransform());
			this.inScene = inScene;
			if (inScene) FrameLoop.Register(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool wasActive = activeInHierarchy;
			active = value;
			if (!inScene) return;
			if (wasActive && !activeInHierarchy) FrameLoop.Deactivated(this);
			else if (!wasActive && activeInHierarchy) FrameLoop.Activated(this);
		}

		public static GameObject Find(string name)
		{
			// Matches the whole name only; Unity's GameObject.Find also reads a name containing
			// '/' as a path through the hierarchy.
			return FrameLoop.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
			var c = (Component)Activator.CreateInstance(type, true);
			AddInternal(c);
			if (inScene && activeInHierarchy) FrameLoop.Awaken(c);
			return c;
		}

		internal void AddInternal(Component c)
		{
			c.gameObjectRef = this;
			c.name = name;
			components.Add(c);
		}

		public T GetComponent<T>() { return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault(); }

		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }

		public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var result = new List<T>();
			Collect(this, includeInactive, result);
			return result.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			result.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
			foreach (var child in go.transform.children.ToArray()) Collect(child.gameObject, includeInactive, result);
		}

		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			for (var t = transform; t != null; t = t.parent)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		/// <summary>Copies this object, its components and children, outside the scene; map receives original to copy.</summary>
		internal GameObject CloneTree(Dictionary<Object, Object> map)
		{
			var copy = new GameObject(name, false);
			copy.active = active;
			map[this] = copy;
			map[transform] = copy.transform;
			foreach (var c in components.Skip(1).Where(c => !c.destroyed))
			{
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.AddInternal(cc);
				if (c is Behaviour b) ((Behaviour)cc).enabledField = b.enabledField;
				map[c] = cc;
			}
			foreach (var child in transform.children)
			{
				var childCopy = child.gameObject.CloneTree(map);
				childCopy.transform.SetParentInternal(copy.transform);
			}
			return copy;
		}

		/// <summary>Puts an object made outside the scene (a copy of a prefab) into it, running Awake and OnEnable.</summary>
		internal void EnterScene()
		{
			inScene = true;
			FrameLoop.Register(this);
			foreach (var child in transform.children.ToArray()) child.gameObject.EnterScene();
			if (transform.parent == null && activeInHierarchy) FrameLoop.Activated(this);
		}
	}
}
