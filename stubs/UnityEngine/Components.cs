// Stand-in for the Unity engine: the built-in components. Nothing is drawn or heard: an Animator
// has every state, and a state entered by Play, SetTrigger or SetBool lasts a short fixed time while
// normalizedTime grows with the frames (one entered by a trigger or bool is not the state it left);
// particles and sounds play for a short fixed time.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string state;
		internal Animator animator;
		public float length { get; internal set; }
		public float normalizedTime { get; internal set; }

		/// <summary>
		/// A state entered by a trigger or a bool, or the entry state, answers to any name but those
		/// the state before it answered to (a transition leaves the state it was in).
		/// </summary>
		public bool IsName(string name)
		{
			if (state != null) return state == name;
			if (animator.left.Contains(name)) return false;
			animator.claimed.Add(name);
			return true;
		}
	}

	public class Animator : Behaviour
	{
		/// <summary>How long every state lasts, in seconds.</summary>
		public const float StateLength = 0.25f;

		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		internal HashSet<string> claimed = new HashSet<string>(), left = new HashSet<string>();
		string state;
		float stateTime;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;

		public static int StringToHash(string name) { return name.GetHashCode(); }
		public bool HasState(int layerIndex, int stateNameHash) { return true; }

		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			state = stateName;
			stateTime = normalizedTime * StateLength;
			claimed = new HashSet<string> { stateName };
		}

		public void SetTrigger(string name) { Enter(); }

		public void SetBool(string name, bool value)
		{
			bools[name] = value;
			Enter();
		}

		public bool GetBool(string name) { return bools.TryGetValue(name, out var v) && v; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { state = state, animator = this, length = StateLength, normalizedTime = stateTime / StateLength };
		}

		void Enter()
		{
			state = null;
			stateTime = 0;
			left = claimed;
			claimed = new HashSet<string>();
		}

		void Update() { stateTime += Time.deltaTime * speed; }
	}

	public class ParticleSystem : Component
	{
		public const float Duration = 0.5f;
		float endTime = -1;
		public bool isPlaying { get { return Time.time < endTime; } }
		public void Play(bool withChildren = true) { endTime = Time.time + Duration; }
		public void Pause(bool withChildren = true) { endTime = -1; }
		public void Stop() { endTime = -1; }
	}

	public class AudioSource : Behaviour
	{
		public const float Duration = 0.5f;
		float endTime = -1;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get { return loop ? endTime >= 0 : Time.time < endTime; } }
		public void Play() { endTime = Time.time + Duration; }
		public void Stop() { endTime = -1; }
	}

	public class Camera : Behaviour
	{
		/// <summary>The first active camera of the scene (the engine takes the one tagged MainCamera).</summary>
		public static Camera main
		{
			get { return System.Linq.Enumerable.FirstOrDefault(FrameLoop.SceneObjects(), g => g.activeInHierarchy && g.GetComponent<Camera>() != null)?.GetComponent<Camera>(); }
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField] bool interactableField = true;
		public bool interactable { get { return interactableField; } set { interactableField = value; } }
		public bool ignoreParentGroups { get; set; }
	}

	public class CanvasRenderer : Component
	{
		Color color = Color.white;
		public Color GetColor() { return color; }
		public void SetColor(Color c) { color = c; }
	}

	public class Renderer : Component
	{
		Material materialField;
		public bool enabled { get; set; } = true;
		public Material material { get { return materialField ?? (materialField = new Material()); } set { materialField = value; } }
		public Material[] materials { get { return new[] { material }; } }
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; } = new Mesh();
	}
}
