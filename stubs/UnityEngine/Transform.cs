// Stand-in for the Unity engine: Transform and RectTransform, the object hierarchy.
// Positions add up along the parents; rotation and scale are kept but do not move children
// (nothing is rendered).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentRef;
		[SerializeField] Vector3 localPositionField;
		[SerializeField] Quaternion localRotationField = Quaternion.identity;
		[SerializeField] Vector3 localScaleField = Vector3.one;

		public Transform parent
		{
			get { return parentRef; }
			set { SetParent(value); }
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		/// <summary>
		/// A root transform always reports 0 here; Unity gives its index among the scene's root
		/// objects.
		/// </summary>
		public int GetSiblingIndex() { return parentRef == null ? 0 : parentRef.children.IndexOf(this); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public void SetSiblingIndex(int index)
		{
			// Does nothing for a root transform, which Unity would move among the root objects.
			if (parentRef == null) return;
			parentRef.children.Remove(this);
			parentRef.children.Insert(Mathf.Clamp(index, 0, parentRef.children.Count), this);
		}

		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

		/// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				t = t.children.Find(c => c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			var world = position;
			bool wasActive = gameObject.activeInHierarchy;
			SetParentInternal(parent);
			if (worldPositionStays) position = world;
			if (!gameObject.inScene) return;
			if (wasActive && !gameObject.activeInHierarchy) FrameLoop.Deactivated(gameObject);
			else if (!wasActive && gameObject.activeInHierarchy) FrameLoop.Activated(gameObject);
		}

		internal void SetParentInternal(Transform parent)
		{
			if (parentRef != null) parentRef.children.Remove(this);
			parentRef = parent;
			if (parent != null) parent.children.Add(this);
		}

		public Vector3 localPosition { get { return localPositionField; } set { localPositionField = value; } }
		public Vector3 position
		{
			get { return parentRef == null ? localPositionField : parentRef.position + localPositionField; }
			set { localPositionField = parentRef == null ? value : value - parentRef.position; }
		}
		public Quaternion localRotation { get { return localRotationField; } set { localRotationField = value; } }
		public Quaternion rotation { get { return localRotationField; } set { localRotationField = value; } }
		public Vector3 localEulerAngles { get { return localRotationField.eulerAngles; } set { localRotationField = Quaternion.Euler(value); } }
		public Vector3 eulerAngles { get { return localEulerAngles; } set { localEulerAngles = value; } }
		public Vector3 localScale { get { return localScaleField; } set { localScaleField = value; } }

		public void LookAt(Vector3 worldPosition)
		{
			var d = worldPosition - position;
			float yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
			float pitch = -Mathf.Atan2(d.y, Mathf.Sqrt(d.x * d.x + d.z * d.z)) * Mathf.Rad2Deg;
			rotation = Quaternion.Euler(pitch, yaw, 0);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		/// <summary>
		/// anchorMin, anchorMax and pivot start at (0, 0) here, unlike Unity's (0.5, 0.5), and rect
		/// and GetWorldCorners ignore them.
		/// </summary>
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; }
		public Vector2 pivot { get; set; }
		[SerializeField] Vector2 sizeDeltaField = new Vector2(100, 100);
		public Vector2 sizeDelta { get { return sizeDeltaField; } set { sizeDeltaField = value; } }
		public Vector2 offsetMin { get; set; }
		/// <summary>
		/// Centred as if the pivot were (0.5, 0.5): a sizeDelta of (100, 100) gives x = y = -50,
		/// where Unity offsets the rect by the pivot.
		/// </summary>
		public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }

		public void GetWorldCorners(Vector3[] corners)
		{
			var p = position;
			float w = sizeDelta.x / 2, h = sizeDelta.y / 2;
			corners[0] = new Vector3(p.x - w, p.y - h, p.z);
			corners[1] = new Vector3(p.x - w, p.y + h, p.z);
			corners[2] = new Vector3(p.x + w, p.y + h, p.z);
			corners[3] = new Vector3(p.x + w, p.y - h, p.z);
		}
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return worldPoint; }

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = (Vector2)((Vector3)screenPoint - rect.position);
			return true;
		}
	}
}
