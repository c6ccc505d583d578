// Stand-in for the Unity engine's player loop. The host calls RunFrame; each frame runs Start for
// new components, then Update, coroutines, LateUpdate, and at its end the destroys that were asked
// for. Time.deltaTime is a fixed 1/30 s. The engine's messages (Awake, OnEnable, Start, Update,
// LateUpdate, OnDisable, OnDestroy, OnApplicationQuit) are found by name on the most derived class
// that declares them, public or not, as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class FrameLoop
	{
		public const float FrameTime = 1f / 30f;
		/// <summary>When set, an exception from a script stops the frame instead of being logged.</summary>
		public static bool throwExceptions;

		static readonly List<GameObject> sceneObjects = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal static void Register(GameObject go) { sceneObjects.Add(go); }

		/// <summary>The live objects of the scene, in the order they were made.</summary>
		public static IEnumerable<GameObject> SceneObjects() { return sceneObjects.Where(g => !g.destroyed).ToArray(); }

		/// <summary>Runs one frame of the player loop.</summary>
		public static void RunFrame()
		{
			Time.deltaTime = FrameTime;
			RunStarts();
			foreach (var b in LiveBehaviours()) if (b.started) Send(b, "Update");
			foreach (var b in LiveBehaviours()) if (b.started && b is MonoBehaviour m) m.StepCoroutines();
			RunStarts();
			foreach (var b in LiveBehaviours()) if (b.started) Send(b, "LateUpdate");
			ProcessDestroys();
			Time.Advance(FrameTime);
		}

		/// <summary>Runs frames until count have passed.</summary>
		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++) RunFrame();
		}

		/// <summary>Ends the program's scene: OnApplicationQuit, then every object is destroyed.</summary>
		public static void Quit()
		{
			foreach (var b in AllBehaviours()) Send(b, "OnApplicationQuit");
			foreach (var go in SceneObjects()) if (go.transform.parent == null) Object.Destroy(go);
			ProcessDestroys();
		}

		/// <summary>Clears the scene and the clock, so the next start begins afresh (used between tests).</summary>
		public static void Reset()
		{
			foreach (var go in SceneObjects()) if (go.transform.parent == null) Object.Destroy(go);
			ProcessDestroys();
			sceneObjects.Clear();
			destroyQueue.Clear();
			Time.Reset();
		}

		static IEnumerable<Behaviour> AllBehaviours()
		{
			return SceneObjects().SelectMany(g => g.components).OfType<Behaviour>().ToArray();
		}

		/// <summary>The behaviours that run this frame; what is destroyed in this frame runs no more.</summary>
		static IEnumerable<Behaviour> LiveBehaviours()
		{
			foreach (var b in AllBehaviours())
				if (!b.destroyed && b.enabledField && b.gameObject.activeInHierarchy && !Dying(b)) yield return b;
		}

		static bool Dying(Component c)
		{
			if (c.dying) return true;
			for (var t = c.transform; t != null; t = t.parent) if (t.gameObject.dying) return true;
			return false;
		}

		static void RunStarts()
		{
			for (bool any = true; any;)
			{
				any = false;
				foreach (var b in LiveBehaviours())
				{
					if (b.started || !b.awoken || DestroyRequested(b)) continue;
					b.started = true;
					any = true;
					Send(b, "Start");
				}
			}
		}

		internal static void Awaken(Component c)
		{
			if (c is Behaviour b)
			{
				if (b.awoken) return;
				b.awoken = true;
				Send(b, "Awake");
				if (b.enabledField && !b.destroyed && b.gameObject.activeInHierarchy) Enable(b);
			}
		}

		internal static void Enable(Behaviour b)
		{
			if (b.onEnableCalled) return;
			b.onEnableCalled = true;
			Send(b, "OnEnable");
		}

		internal static void Disable(Behaviour b)
		{
			if (!b.onEnableCalled) return;
			b.onEnableCalled = false;
			if (b is MonoBehaviour m) m.StopAllCoroutines();
			Send(b, "OnDisable");
		}

		/// <summary>An object became active in the hierarchy: Awake what never woke, OnEnable the rest.</summary>
		internal static void Activated(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (var c in go.components.ToArray())
			{
				if (c.destroyed) continue;
				if (c is Behaviour b && b.awoken) { if (b.enabledField) Enable(b); }
				else Awaken(c);
			}
			foreach (var child in go.transform.children.ToArray()) Activated(child.gameObject);
		}

		internal static void Deactivated(GameObject go)
		{
			foreach (var b in go.components.OfType<Behaviour>().ToArray()) Disable(b);
			foreach (var child in go.transform.children.ToArray()) Deactivated(child.gameObject);
		}

		/// <summary>A script destroyed in the frame it was made never starts.</summary>
		static bool DestroyRequested(Behaviour b)
		{
			return destroyQueue.Any(p => p.Key == b || p.Key == b.gameObject);
		}

		internal static void RequestDestroy(Object obj, float delay)
		{
			if (delay <= 0) obj.dying = true;
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void ProcessDestroys()
		{
			var due = destroyQueue.Where(p => p.Value <= Time.time + FrameTime / 2).ToArray();
			foreach (var p in due) destroyQueue.Remove(p);
			foreach (var p in due)
			{
				if (p.Key.destroyed) continue;
				if (p.Key is GameObject go) DestroyTree(go, true);
				else if (p.Key is Component c) DestroyComponent(c);
				else p.Key.destroyed = true;
			}
		}

		static void DestroyTree(GameObject go, bool root)
		{
			foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject, false);
			foreach (var c in go.components.ToArray()) DestroyComponent(c);
			if (root) go.transform.SetParentInternal(null);
			go.destroyed = true;
			sceneObjects.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is Behaviour b && b.gameObject.inScene)
			{
				Disable(b);
				if (b.awoken) Send(b, "OnDestroy");
			}
			c.destroyed = true;
		}

		static void Send(Behaviour b, string message)
		{
			var m = Find(b.GetType(), message);
			if (m == null) return;
			try
			{
				m.Invoke(b, null);
			}
			catch (TargetInvocationException e)
			{
				// The engine logs an exception thrown by a script and goes on; a test host may ask to see it thrown.
				if (throwExceptions) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				Debug.LogException(e.InnerException);
			}
		}

		static MethodInfo Find(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out var m)) return m;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			methods[(type, name)] = m;
			return m;
		}
	}
}
