// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (with coroutines).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Component forwards its lookups to its GameObject, and Behaviour's enabled setter reaches
	/// FrameLoop only once it has woken in an active scene object. Each Coroutine keeps a stack of
	/// nested enumerators and halts a step on WaitForSeconds, another unfinished Coroutine, or any
	/// other yielded value.
	/// </summary>
	public class Component : Object
	{
		internal GameObject gameObjectRef;

		public GameObject gameObject { get { return gameObjectRef; } }
		public Transform transform { get { return gameObjectRef.transform; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>(bool includeInactive = false) { return gameObject.GetComponentInParent<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		[SerializeField] internal bool enabledField = true;
		internal bool awoken, started, onEnableCalled;

		public bool enabled
		{
			get { return enabledField; }
			set
			{
				if (enabledField == value) return;
				enabledField = value;
				if (gameObject != null && gameObject.inScene && awoken && gameObject.activeInHierarchy)
				{
					if (value) FrameLoop.Enable(this);
					else FrameLoop.Disable(this);
				}
			}
		}

		public bool isActiveAndEnabled { get { return enabledField && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>Runs the routine to its first yield now, then one step a frame after Update.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine(routine);
			coroutines.Add(co);
			co.Step();
			if (co.done) coroutines.Remove(co);
			return co;
		}

		public void StopAllCoroutines() { coroutines.Clear(); }

		internal void StepCoroutines()
		{
			foreach (var co in coroutines.ToArray())
			{
				co.Step();
				if (co.done) coroutines.Remove(co);
			}
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		float waitUntil = -1;
		Coroutine waitFor;
		internal bool done;

		internal Coroutine(IEnumerator routine) { stack.Push(routine); }

		internal void Step()
		{
			if (waitUntil >= 0 && Time.time < waitUntil) return;
			waitUntil = -1;
			if (waitFor != null && !waitFor.done) return;
			waitFor = null;
			while (stack.Count > 0)
			{
				var top = stack.Peek();
				if (!top.MoveNext()) { stack.Pop(); continue; }
				switch (top.Current)
				{
					case IEnumerator nested: stack.Push(nested); continue;
					case WaitForSeconds w: waitUntil = Time.time + w.seconds; return;
					case Coroutine c: waitFor = c; return;
					default: return;
				}
			}
			done = true;
		}
	}
}
