// Stand-in for the Unity engine's UI: the components hold their data; nothing is drawn. A Button's
// onClick is invoked by the host when a person presses it (see the host's `tap` and `click`), and a
// ScrollRect moves its content when the host drags it (`drag`).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class BaseEventData { }

	public class RaycastResult
	{
		public GameObject gameObject;
	}

	public class PointerEventData : BaseEventData
	{
		public RaycastResult pointerCurrentRaycast = new RaycastResult();
		public GameObject pointerPress;
		public Vector2 position;
		public Vector2 delta;
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		public abstract void RemoveAllListeners();
	}

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public override void RemoveAllListeners() { calls.Clear(); }
		public void Invoke() { foreach (var call in calls.ToArray()) call(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public override void RemoveAllListeners() { calls.Clear(); }
		public void Invoke(T0 arg) { foreach (var call in calls.ToArray()) call(arg); }
	}
}

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		public void Clear() { }
	}

	public class Graphic : UIBehaviour
	{
		[SerializeField] Color colorField = Color.white;
		public virtual Color color { get { return colorField; } set { colorField = value; } }
		public bool raycastTarget { get; set; } = true;
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		public virtual void SetMaterialDirty() { }
		public virtual void SetVerticesDirty() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) { }
	}

	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] string textField = "";
		public virtual string text { get { return textField; } set { textField = value; } }
		/// <summary>The string drawn on screen.</summary>
		internal string shownText { get { return textField; } }
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool interactableField = true;
		public bool interactable { get { return interactableField; } set { interactableField = value; } }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
		public Image image { get { return GetComponent<Image>(); } }
		/// <summary>The method the prefab wires to onClick, taking no argument, on the nearest component upward that has it.</summary>
		[SerializeField] internal string onClickMethod;

		internal MonoBehaviour onClickTarget
		{
			get
			{
				for (var t = transform; t != null && onClickMethod != null; t = t.parent)
					foreach (var c in t.GetComponents<MonoBehaviour>())
						if (c.GetType().GetMethod(onClickMethod, System.Type.EmptyTypes) != null) return c;
				return null;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!interactable || !isActiveAndEnabled) return;
			var target = onClickTarget;
			if (target != null) target.GetType().GetMethod(onClickMethod, System.Type.EmptyTypes).Invoke(target, null);
			onClick.Invoke();
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		[SerializeField] float valueField;
		public SliderEvent onValueChanged { get; } = new SliderEvent();
		public float value
		{
			get { return valueField; }
			set
			{
				if (valueField == value) return;
				// Stored without clamping or rounding; Unity's Slider clamps the value between
				// minValue and maxValue, 0 and 1 by default.
				valueField = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : UIBehaviour, IDragHandler
	{
		public RectTransform content;
		/// <summary>
		/// Just a stored number here; in Unity, reading it derives the value from the content's
		/// position, and setting it moves the content.
		/// </summary>
		public float horizontalNormalizedPosition { get; set; }
		public RectTransform viewport { get { return (RectTransform)transform; } }

		/// <summary>Moves the content with the pointer; without content the ScrollRect is inactive.</summary>
		public void OnDrag(PointerEventData eventData)
		{
			// Adds the raw pointer delta on both axes with no limits; Unity's ScrollRect applies
			// its horizontal and vertical flags and its movement type to the drag.
			if (content != null) content.anchoredPosition += eventData.delta;
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
		public ScaleMode uiScaleMode { get; set; }
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
		public ScreenMatchMode screenMatchMode { get; set; }
		public float matchWidthOrHeight { get; set; }
		protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit) { }
	}
}
