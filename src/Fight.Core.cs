using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The battle screen's start, input and exit.
/// </summary>
public partial class Fight : StateMachineBehaviour<Fight>, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public void OnPointerClick(PointerEventData eventData)
	{
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
	}

	public void OnDrag(PointerEventData eventData)
	{
	}

	public void OnEndDrag(PointerEventData eventData)
	{
	}
}
